/*
 * Ties the add-in into Outlook. OnConnection stores the Application in GlobalHelper.CurrentOutlook
 * and hooks mail sending and the active explorer's selection changes; OnDisconnection unhooks
 * them. CTPFactoryAvailable creates the one task pane, a TaskPaneHost showing an AIMailActionView,
 * and registers it in TaskPaneList under the toggle's control id so GetPressed and OnToggleAction
 * can find it. Ribbon callbacks get their texts from GlobalHelper.CurrentLang keyed by control id.
 * The Outlook event handlers and the connection and task-pane callbacks swallow exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ZenveRo.Controls;
using ZenveRo.Function;
using ZenveRo.ViewModels;
using static ZenveRo.Function.RibbonHelper;

namespace ZenveRo
{
    /// <summary>
    /// The add-in's start: Outlook loads it as a COM add-in, and it hands Outlook's ribbon,
    /// task pane and events on to the add-in's code.
    /// </summary>
    [ComVisible(true)]
    [Guid("3C8B1D52-6F0A-4E6B-9B0E-0A5D2E7C4F11")]
    [ProgId(ProgId)]
    public class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Used by the ProgId attribute, and by any host that loads the add-in by this name.
        /// </summary>
        public const string ProgId = "ZenveRo.Connect";

        /// <summary>
        /// Kept so that OnDisconnection can remove the SelectionChange handler from the same
        /// explorer.
        /// </summary>
        private Explorer CurrentExplorer;
        private CustomTaskPane MailActionTaskPane;
        private TaskPaneHost MailActionHost;

        #region IDTExtensibility2
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            try
            {
                // Fully qualified because the Windows Forms and Outlook interop namespaces both
                // define Application, and the parameter itself is named Application.
                var application = (Microsoft.Office.Interop.Outlook.Application)Application;
                GlobalHelper.CurrentOutlook.OutlookApplication = application;
                application.ItemSend += Application_ItemSend;
                // Only the explorer active at connection time is hooked; selections in other
                // explorer windows are not forwarded.
                CurrentExplorer = application.ActiveExplorer();
                CurrentExplorer.SelectionChange += Explorer_SelectionChange;
            }
            catch
            {
            }
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            try
            {
                // A separate try block lets the pane still be released when unhooking throws, for
                // example when CurrentExplorer was never set.
                GlobalHelper.CurrentOutlook.OutlookApplication.ItemSend -= Application_ItemSend;
                CurrentExplorer.SelectionChange -= Explorer_SelectionChange;
            }
            catch
            {
            }
            try
            {
                ReleaseMailActionTaskPane();
            }
            catch
            {
            }
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }
        #endregion

        #region Outlook events
        private void Explorer_SelectionChange()
        {
            try
            {
                ItemSelectionChange(GlobalHelper.CurrentOutlook.GetCurrentMailItem());
            }
            catch
            {
            }
        }

        private void ItemSelectionChange(MailItem aMailItem)
        {
            // Does nothing until CTPFactoryAvailable has created the host.
            MailActionHost?.View.ItemSelectionChange(aMailItem);
        }

        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            try
            {
                // Only MailItem sends are uploaded. Cancel is never set, so sending always goes
                // ahead.
                if (Item is MailItem mailItem)
                {
                    GlobalHelper.CurrentKnowledge.UploadWithPython(mailItem);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Task pane
        public void CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            try
            {
                CreateMailActionTaskPane(CTPFactoryInst);
            }
            catch
            {
            }
        }

        private void CreateMailActionTaskPane(ICTPFactory aFactory)
        {
            // WPF finds its pack:// resources through an application object, which Outlook has none of.
            if (System.Windows.Application.Current == null)
            {
                // The constructor registers the object as Application.Current, so it needs no
                // variable. OnExplicitShutdown stops closing WPF windows from shutting it down.
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
            string feature = RibbonFeature.tbtnAIMailAction.ToString();
            // Outlook creates the content by ProgId, so TaskPaneHost must be COM-visible; the pane
            // title is the toggle's language text.
            MailActionTaskPane = aFactory.CreateCTP(TaskPaneHost.ProgId, GlobalHelper.CurrentLang.GetXMLText(feature, true));
            // The cast holds because the ProgId passed above is TaskPaneHost's.
            MailActionHost = (TaskPaneHost)MailActionTaskPane.ContentControl;
            MailActionHost.ShowView(new AIMailActionView());
            // Set after ShowView, because the width is computed from the view.
            MailActionTaskPane.Width = GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(MailActionHost.View);
            // Keyed by the toggle's control id, which GetPressed and OnToggleAction look up
            // through aControl.Id.
            GlobalHelper.CurrentOutlook.TaskPaneList[feature] = MailActionTaskPane;
        }

        private void ReleaseMailActionTaskPane()
        {
            // The view is released before its pane is deleted.
            MailActionHost?.View.Release();
            MailActionTaskPane?.Delete();
        }
        #endregion

        #region Ribbon
        public string GetCustomUI(string RibbonID)
        {
            // Each callback name in this XML must match a public method of this class.
            // idMso="TabMail" places the group on Outlook's built-in mail tab.
            return @"<customUI xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" onLoad=""Ribbon_Load"">
  <ribbon>
    <tabs>
      <tab idMso=""TabMail"">
        <group id=""JalbetorAITitle"" getLabel=""GetLabel"">
          <toggleButton id=""tbtnAIMailAction"" size=""large"" getLabel=""GetLabel"" getScreentip=""GetScreentip"" getSupertip=""GetSupertip"" getPressed=""GetPressed"" onAction=""OnToggleAction"" />
          <button id=""BtnKnowledgeUpload"" size=""large"" getLabel=""GetLabel"" getScreentip=""GetScreentip"" getSupertip=""GetSupertip"" onAction=""OnAction"" />
          <button id=""BtnKnowledge"" getLabel=""GetLabel"" getScreentip=""GetScreentip"" getSupertip=""GetSupertip"" onAction=""OnAction"" />
          <button id=""BtnAIConfiguration"" getLabel=""GetLabel"" getScreentip=""GetScreentip"" getSupertip=""GetSupertip"" onAction=""OnAction"" />
        </group>
      </tab>
    </tabs>
  </ribbon>
</customUI>";
        }

        public void Ribbon_Load(IRibbonUI aRibbonUI)
        {
            // Stored so that later UpdateRibbonUI calls can refresh controls.
            GlobalHelper.CurrentRibbon.Ribbon = aRibbonUI;
        }

        public string GetLabel(IRibbonControl aControl)
        {
            return GlobalHelper.CurrentLang.GetXMLText(aControl.Id, true);
        }

        public string GetScreentip(IRibbonControl aControl)
        {
            // The text key is the control id followed by a suffix from CurrentLang.
            return GlobalHelper.CurrentLang.GetXMLText(aControl.Id + GlobalHelper.CurrentLang.Screentip);
        }

        public string GetSupertip(IRibbonControl aControl)
        {
            return GlobalHelper.CurrentLang.GetXMLText(aControl.Id + GlobalHelper.CurrentLang.SuperTip);
        }

        public bool GetPressed(IRibbonControl aControl)
        {
            // The pressed state mirrors the pane's visibility and is false when no pane is
            // registered.
            return GlobalHelper.CurrentOutlook.GetTaskPane(aControl.Id)?.Visible == true;
        }

        public void OnToggleAction(IRibbonControl aControl, bool aPressed)
        {
            try
            {
                // A missing pane throws here and is swallowed. The ribbon is still refreshed, so
                // GetPressed is asked again and the toggle shows the pane's real state.
                GlobalHelper.CurrentOutlook.GetTaskPane(aControl.Id).Visible = aPressed;
            }
            catch
            {
            }
            GlobalHelper.CurrentRibbon.UpdateRibbonUI(aControl.Id);
        }

        /// <summary>
        /// Ribbon callbacks return void, so this is async void, and the try keeps exceptions from
        /// escaping it.
        /// </summary>
        public async void OnAction(IRibbonControl aControl)
        {
            try
            {
                // Every button except configuration needs the configuration check to pass;
                // configuration always opens, so settings can be fixed.
                if (aControl.Id != RibbonFeature.BtnAIConfiguration.ToString() && !await AISettingViewModel.CheckAIConfigurationInitialize())
                {
                    return;
                }
                if (aControl.Id == RibbonFeature.BtnKnowledgeUpload.ToString())
                {
                    await GlobalHelper.CurrentKnowledge.UploadSelectMailList(aControl.Id);
                }
                else
                {
                    // BtnKnowledge passes 2; the only other id routed here, BtnAIConfiguration,
                    // passes 0.
                    AISettingViewModel.RunAISetting(aControl.Id == RibbonFeature.BtnKnowledge.ToString() ? 2 : 0);
                }
            }
            catch
            {
            }
        }
        #endregion
    }

    /// <summary>
    /// The task pane's content, created by Outlook from its ProgId: a Windows Forms control hosting the WPF view.
    /// </summary>
    [ComVisible(true)]
    [Guid("8F2D6A41-0B7C-4D3E-A5F9-6C1E2B3D4A52")]
    [ProgId(ProgId)]
    public class TaskPaneHost : UserControl
    {
        public const string ProgId = "ZenveRo.TaskPaneHost";

        /// <summary>
        /// ElementHost carries the WPF view inside this Windows Forms control.
        /// </summary>
        private readonly ElementHost ViewHost = new ElementHost { Dock = DockStyle.Fill };
        internal AIMailActionView View;

        /// <summary>
        /// A public parameterless constructor lets COM create the control from its ProgId.
        /// </summary>
        public TaskPaneHost()
        {
            Controls.Add(ViewHost);
        }

        internal void ShowView(AIMailActionView aView)
        {
            View = aView;
            ViewHost.Child = aView;
            // Pane resizes reach the view; the handler stays attached for the host's lifetime.
            SizeChanged += aView.FeatureTaskPaneSizeChanged;
        }
    }
}
