/*
 * Collects the add-in's view of the host Outlook process: the Application object set at startup,
 * the MAPI namespace, paths, the UI language, the dark theme check and the current mail. Task
 * panes are kept by feature name in TaskPaneList and fetched with GetTaskPane. Their sizes come
 * from fixed device-independent values scaled to a control's DPI through WindowHelper. The members
 * that call Outlook, the process or the registry catch every failure and return a neutral value: a
 * zero handle, English, a light theme, no mail or an empty address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace ZenveRo.Function
{
    /// <summary>
    /// Outlook as the add-in sees it: the application the start hands in, its folders, windows and task panes.
    /// </summary>
    internal class OutlookHelper
    {
        public readonly int MinTaskPaneWidth = 45;
        /// <summary>
        /// Sizes in device-independent pixels; the task pane size methods turn them into whole
        /// device pixels.
        /// </summary>
        public readonly double CollapsedWidth = 50;
        public readonly double ExpandedWidth = 360;
        public readonly double ExpandedHeight = 600;

        public Microsoft.Office.Interop.Outlook.Application OutlookApplication { get; set; }

        public Dictionary<string, CustomTaskPane> TaskPaneList = new Dictionary<string, CustomTaskPane>();

        /// <summary>
        /// Asked of Outlook on every read; null until OutlookApplication is set.
        /// </summary>
        public NameSpace OutlookNamespace => OutlookApplication?.GetNamespace("MAPI");

        public string AppPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public string ApplicationDataPath
        {
            get
            {
                // For example, an AppNamePath of \A\B\ becomes A\B under the roaming AppData
                // folder, with a trailing separator added.
                var appNamePath = GlobalHelper.CurrentRegistry.AppNamePath.Trim('\\').Replace('\\', Path.DirectorySeparatorChar);
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appNamePath) + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// The add-in runs inside Outlook, whose main window is this process's.
        /// </summary>
        public IntPtr Hwnd
        {
            get
            {
                try
                {
                    return Process.GetCurrentProcess().MainWindowHandle;
                }
                catch
                {
                }
                return IntPtr.Zero;
            }
        }

        public int LangID
        {
            get
            {
                try
                {
                    // On any failure, including OutlookApplication not yet being set, English is
                    // reported.
                    return OutlookApplication.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
                }
                catch
                {
                }
                return (int)ERegistryEntry.EN;
            }
        }

        /// <summary>
        /// Office's theme: 4 is Black, 6 follows the Windows apps theme.
        /// </summary>
        public bool IsOutlookDarkTheme()
        {
            try
            {
                // Read from the current user's Office 16.0 settings; a missing value gives 0,
                // which counts as not dark.
                var officeTheme = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(@"Software\Microsoft\Office\16.0\Common", "UI Theme", 0);
                if (officeTheme == 6)
                {
                    // A missing AppsUseLightTheme value defaults to 1, which counts as light.
                    return GlobalHelper.CurrentRegistry.ReadValueFromRegistry(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", 1) == 0;
                }
                return officeTheme == 4;
            }
            catch
            {
            }
            return false;
        }

        public CustomTaskPane GetTaskPane(string aFeature)
        {
            // An unknown feature gives null rather than throwing.
            TaskPaneList.TryGetValue(aFeature, out CustomTaskPane taskPane);
            return taskPane;
        }

        public int ExpandedTaskPaneWidth(FrameworkElement aControl)
        {
            // The DPI-scaled value is truncated toward zero by the int cast.
            return (int)GlobalHelper.CurrentWindow.AdjustValueByDPI(ExpandedWidth, aControl);
        }

        public int CollapsedTaskPaneWidth(FrameworkElement aControl)
        {
            return (int)GlobalHelper.CurrentWindow.AdjustValueByDPI(CollapsedWidth, aControl);
        }

        public int ExpandedTaskPaneHeight(FrameworkElement aControl)
        {
            return (int)GlobalHelper.CurrentWindow.AdjustValueByDPI(ExpandedHeight, aControl);
        }

        /// <summary>
        /// The mail open in the active inspector, else the first mail selected in the explorer.
        /// </summary>
        public MailItem GetCurrentMailItem()
        {
            try
            {
                object activeWindow = OutlookApplication.ActiveWindow();
                if (activeWindow is Inspector inspector)
                {
                    // An inspector showing a non-mail item gives null; the explorer selection is
                    // not consulted then.
                    return inspector.CurrentItem as MailItem;
                }
                if (activeWindow is Explorer explorer && explorer.Selection.Count > 0)
                {
                    // Outlook collections are 1-based, so index 1 is the first selected item. A
                    // first selection that is not mail gives null even if later ones are.
                    return explorer.Selection[1] as MailItem;
                }
            }
            catch
            {
            }
            return null;
        }

        public string GetSenderSmtpAddress(MailItem aMailItem)
        {
            try
            {
                // The sending account's SMTP address comes first; with no account, the item's
                // sender address is returned as it is.
                return aMailItem.SendUsingAccount?.SmtpAddress ?? aMailItem.SenderEmailAddress;
            }
            catch
            {
            }
            return string.Empty;
        }
    }
}
