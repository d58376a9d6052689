/*
 * Gathers a WPF window's controls from its visual tree, fills in their localized text and tool
 * tips, saves and restores their state in the registry, and drives a progress window during long
 * loops. A window typically calls TraverseChildControls to split its controls into a content list
 * and a config list, then UpdateControlText on the content list and InitializeControlConfig on the
 * config list. InitializeControlConfig is passed the result of WindowIsFirstInitialize so it skips
 * reading when nothing has been saved yet; SaveControlConfig later writes the same keys back.
 * Progress runs as ShowProgress, then one UpdateProgress per processed item until it reports
 * cancellation, then CloseProgressHandler, with the Progress field carrying the open view between
 * these calls. Many members catch and discard exceptions, so failures show up as empty text, zero
 * widths or untouched controls rather than as errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using ZenveRo.Models;
using ZenveRo.ViewModels;
using Input = System.Windows.Input;
using Forms = System.Windows.Forms;
using MetroControls = MahApps.Metro.Controls;
using MetroDialogs = MahApps.Metro.Controls.Dialogs;

namespace ZenveRo.Function
{
    class WindowHelper
    {
        public readonly string DataContext;

        /// <summary>
        /// The progress window opened by ShowProgress and read by UpdateProgress and
        /// CloseProgressHandler; it is null when no window is open, and CloseProgressHandler sets
        /// it back to null.
        /// </summary>
        public Views.ProgressView Progress;
        public static List<string> OnlyConfigList = new List<string>();

        public readonly string JalbetorAITitle;
        public readonly string JalbetorAITitleSummarized;
        public readonly string JalbetorAIFeatureStatus;
        public readonly string JalbetorAIPreview;
        public readonly string ProgressCancel;
        public readonly string ProgressPreparing;
        public readonly string ProgressPreparingLoadMail;
        public readonly string ProgressMarquee;
        public readonly string ProgressContinuous;
        public readonly string ProgressHandle;
        public readonly string ProgressCheck;
        public readonly string ProgressChange;
        public readonly string ProgressRemove;
        public readonly string ProgressReverse;
        public readonly string ProgressAdd;
        public readonly string ProgressUndo;
        public readonly string ProgressLoadMail;
        public readonly string ProgressUploadMail;
        public readonly string ProgressSelectMail;
        public readonly string Direction;
        public readonly string ToolTip;
        public readonly string IconToolTip;
        public readonly string HelpUrl;
        public readonly string BtnNext;
        public readonly string BtnBack;
        public readonly string Recommend;
        public readonly string Free;
        public readonly string BtnClear;
        /// <summary>
        /// Template for one auto-extract entry, filled by SetAutoExtractList: {0} is the language
        /// ID and {1} the escaped control text. For example, ID "MainBtnOk" with text "OK" gives
        /// &lt;context name="MainBtnOk"&gt;OK&lt;/context&gt;.
        /// </summary>
        public readonly string LangNode = "<context name=\"{0}\">{1}</context>";
        public readonly string AutoExtractFile = "AutoExtract.txt";
        public readonly string MainAppHelpURL = "https://www.vendor.example/product/jalbetor-for-outlook.html";
        /// <summary>
        /// Decides whether ToggleTimer shows the elapsed time in a message when the timer stops.
        /// </summary>
        private bool ShowTip;
        /// <summary>
        /// Elapsed time adds up over every Start until ToggleTimer(false) stops it, optionally
        /// reports it, and resets it to zero.
        /// </summary>
        private Stopwatch CurrentStopwatch = new Stopwatch();
        public readonly int RunProgressLevel0 = 10;
        public readonly int RunProgressLevel1 = 100;
        public readonly int RunProgressLevel2 = 1000;
        public readonly int RunProgressLevel3 = 10000;
        public readonly int RunProgressLevel4 = 100000;
        public readonly int RunProgressLevel5 = 500000;

        /// <summary>
        /// Returns true when the window's registry path does not exist, meaning no settings were
        /// ever saved; InitializeControlConfig returns at once on true, so the controls keep their
        /// XAML defaults.
        /// </summary>
        public bool WindowIsFirstInitialize(string aRegConfigPath)
        {
            return !GlobalHelper.CurrentRegistry.DoesRegistryPathExist(aRegConfigPath);
        }

        /// <summary>
        /// Both lists are replaced with new lists rather than added to. CheckBox, RadioButton and
        /// Expander land in both lists, because they have text to localize and state to persist.
        /// The skip list filters only the config list, so a skipped control is still localized.
        /// Only controls that FindVisualChildren reaches are included.
        /// </summary>
        public void TraverseChildControls(DependencyObject aParent, List<Control> aConfigControlSkipList, ref List<Control> aContentControlList, ref List<Control> aConfigControlList)
        {
            var allControls = FindVisualChildren<Control>(aParent).ToList();

            aContentControlList = allControls.Where(c => c is Label || c is CheckBox || c is Button || 
            c is RadioButton || c is Expander).ToList();

            aConfigControlList = allControls.Where(c => (c is TextBox || c is CheckBox || c is RichTextBox || 
                c is RadioButton || c is TabControl || c is PasswordBox || c is ComboBox || c is MetroControls.NumericUpDown || c is Expander)
                && !aConfigControlSkipList.Contains(c)).ToList();
        }

        /// <summary>
        /// Lazy depth-first search that yields every descendant of type T but descends only into
        /// Grid, StackPanel, TabControl, TabItem, ScrollViewer and ScrollContentPresenter children.
        /// A control nested inside any other element, such as a Border or a DockPanel, is not
        /// found. The parent itself is never yielded, and a null parent yields nothing. Because it
        /// walks the visual tree, elements that are not yet in that tree are not seen.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject aReference) where T : DependencyObject
        {
            if (aReference != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(aReference); i++)
                {
                    var child = VisualTreeHelper.GetChild(aReference, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // A container can both match T and be descended into, so a matching Grid or
                    // TabControl is yielded first and then followed by its own matches.
                    if (child is Grid || child is StackPanel || child is TabControl || child is TabItem ||
                        child is ScrollViewer || child is ScrollContentPresenter)
                    {
                        foreach (T childOfChild in FindVisualChildren<T>(child))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the control's visible text for the five supported types and "" for any other
        /// type. A null Content or Header makes ToString throw; the catch turns that into "".
        /// Buttons go through GetButtonText, which can return null when the content is null.
        /// </summary>
        public string GetControlContent(Control aControl)
        {
            string tContent = "";

            try
            {
                switch (aControl)
                {
                    case Button button:
                        tContent = this.GetButtonText(button);
                        break;
                    case CheckBox checkBox:
                        tContent = checkBox.Content.ToString();
                        break;
                    case RadioButton radioButton:
                        tContent = radioButton.Content.ToString();
                        break;
                    case Label label:
                        tContent = label.Content.ToString();
                        break;
                    case Expander expander:
                        tContent = expander.Header.ToString();
                        break;
                    default:
                        break;
                }
            }
            catch { }

            return tContent;
        }

        /// <summary>
        /// For each control, GetControlText looks up a localized text and records the current text
        /// into aAutoExtractList. The visible text is replaced only when the lookup returns a
        /// non-empty value, so controls without an entry keep their design-time text. After that,
        /// at most one tool tip is attached, taken from the first source in the priority chain
        /// below that gives a value. A null list makes the call do nothing.
        /// </summary>
        public void UpdateControlText(string aFeature, List<Control> aContentControlList, List<string> aAutoExtractList)
        {
            if (aContentControlList == null)
            {
                return;
            }

            foreach (var tControl in aContentControlList)
            {
                var tContent = this.GetControlText(tControl, aFeature, aAutoExtractList);
                if (string.IsNullOrEmpty(tContent) == false)
                {
                    switch (tControl)
                    {
                        case Button button:
                            this.SetButtonText(button, tContent);
                            break;
                        case CheckBox checkBox:
                            checkBox.Content = tContent;
                            break;
                        case RadioButton radioButton:
                            radioButton.Content = tContent;
                            break;
                        case Label label:
                            label.Content = tContent;
                            break;
                        case Expander expander:
                            expander.Header = tContent;
                            break;
                        default:
                            break;
                    }
                }

                // If Tag exists Title, if not use the configuration option ToolTip, otherwise use the default Name+ToolTip.
                if (tControl.Tag != null)
                {
                    // A Tag on the control is passed to AddToolTipIcon with the image flag set, so
                    // the Tag is used as an image resource name and an icon with an image tool tip
                    // is added.
                    GlobalHelper.CurrentWindow.AddToolTipIcon(tControl, tControl.Tag.ToString(), true);
                }
                else if (string.IsNullOrEmpty(GlobalHelper.CurrentLang.GetXMLText(aFeature + tControl.Name + "ToolTip", false)) == false)
                {
                    // For example, with feature "Export" and control "ChkAll", the keys tried in
                    // order are "ExportChkAllToolTip", "ChkAllToolTip", "ExportChkAllIconToolTip"
                    // and "ChkAllIconToolTip"; the first non-empty one wins.
                    GlobalHelper.CurrentWindow.AddToolTipText(tControl, GlobalHelper.CurrentLang.GetXMLText(aFeature + tControl.Name + "ToolTip", false));
                }
                else if (string.IsNullOrEmpty(GlobalHelper.CurrentLang.GetXMLText(tControl.Name + "ToolTip", false)) == false)
                {
                    GlobalHelper.CurrentWindow.AddToolTipText(tControl, GlobalHelper.CurrentLang.GetXMLText(tControl.Name + "ToolTip", false));
                }
                else if (string.IsNullOrEmpty(GlobalHelper.CurrentLang.GetXMLText(aFeature + tControl.Name + "IconToolTip", false)) == false)
                {
                    // The IconToolTip variants add an information icon next to the control instead
                    // of setting the control's own tool tip. The control's newly set text becomes
                    // the title of the message shown when that icon is clicked.
                    GlobalHelper.CurrentWindow.AddToolTipIcon(tControl, GlobalHelper.CurrentLang.GetXMLText(aFeature + tControl.Name + "IconToolTip", false), false, tContent);
                }
                else if (string.IsNullOrEmpty(GlobalHelper.CurrentLang.GetXMLText(tControl.Name + "IconToolTip", false)) == false)
                {
                    GlobalHelper.CurrentWindow.AddToolTipIcon(tControl, GlobalHelper.CurrentLang.GetXMLText(tControl.Name + "IconToolTip", false), false, tContent);
                }
            }
        }

        /// <summary>
        /// Reads each control's saved state using the key of its Name plus the registry helper's
        /// suffix for that kind of state. Each control sits inside its own try, so one failing read
        /// leaves that control as it was and the loop continues. The key suffixes match those in
        /// SaveControlConfig, which is what makes a save and a restore round-trip.
        /// </summary>
        public void InitializeControlConfig(bool aFirstInitialize, string aRegConfigPath, List<Control> aConfigControlList)
        {
            if (aFirstInitialize == true)
            {
                return;
            }

            if (aConfigControlList == null)
            {
                return;
            }

            foreach (var tControl in aConfigControlList)
            {
                try
                {
                    switch (tControl)
                    {
                        case CheckBox checkBox:
                            checkBox.IsChecked = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, checkBox.Name + GlobalHelper.CurrentRegistry.RegistrySelectedKey,
                                GlobalHelper.CurrentRegistry.DefaultBoolFalse);
                            break;
                        case RadioButton radioButton:
                            radioButton.IsChecked = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, radioButton.Name + GlobalHelper.CurrentRegistry.RegistrySelectedKey,
                                GlobalHelper.CurrentRegistry.DefaultBoolFalse);
                            break;
                        case Expander expander:
                            expander.IsExpanded = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, expander.Name + GlobalHelper.CurrentRegistry.RegistrySelectedKey,
                                GlobalHelper.CurrentRegistry.DefaultBoolFalse);
                            break;
                        case TabControl tabControl:
                            // A tab control item Visibility that cannot currently be closed cannot be saved
                            if (tabControl is MetroControls.MetroTabControl metroTabControl)
                            {
                                // The saved list holds one flag per tab position. The loop stops
                                // at the shorter of the tab count and the saved list, so a window
                                // with more or fewer tabs than when it was saved stays in range.
                                // For example, with three tabs and a saved list of [true, false],
                                // the third tab is left untouched. Only tabs with an enabled close
                                // button are changed.
                                var visibilityList = GlobalHelper.CurrentRegistry.ReadListFromRegistry<bool>(aRegConfigPath, metroTabControl.Name + GlobalHelper.CurrentRegistry.RegistryVisibilityKey);
                                for (int tIndex = 0; tIndex < metroTabControl.Items.Count && tIndex < visibilityList.Count; tIndex++)
                                {
                                    if (metroTabControl.Items[tIndex] is MetroControls.MetroTabItem tTab && tTab.CloseButtonEnabled)
                                    {
                                        tTab.Visibility = visibilityList[tIndex] ? Visibility.Visible : Visibility.Collapsed;
                                    }
                                }
                            }
                            int selectedIndex = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, tabControl.Name + GlobalHelper.CurrentRegistry.RegistryIndex, GlobalHelper.CurrentRegistry.DefaultIndex);
                            // An index outside 0..Count-1, such as one saved when the control had
                            // more tabs, leaves the current selection as it is.
                            if (selectedIndex >= 0 && selectedIndex < tabControl.Items.Count)
                            {
                                tabControl.SelectedIndex = selectedIndex;
                            }
                            break;
                        case MetroControls.NumericUpDown numericUpDown:
                            numericUpDown.Value = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, numericUpDown.Name + GlobalHelper.CurrentRegistry.RegistryValueKey,
                                GlobalHelper.CurrentRegistry.DefaultInteger);
                            break;
                        case TextBox textBox:
                            textBox.Text = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, textBox.Name + GlobalHelper.CurrentRegistry.RegistryValueKey,
                                GlobalHelper.CurrentRegistry.DefaultString);
                            break;
                        case PasswordBox passwordBox:
                            passwordBox.Password = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, passwordBox.Name + GlobalHelper.CurrentRegistry.RegistryValueKey,
                                GlobalHelper.CurrentRegistry.DefaultString);
                            break;
                        case RichTextBox richTextBox:
                            var text = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, richTextBox.Name + GlobalHelper.CurrentRegistry.RegistryValueKey,
                                GlobalHelper.CurrentRegistry.DefaultString);
                            // The document is cleared first so that it ends up holding exactly one
                            // paragraph with the saved text. Only plain text is restored, not
                            // formatting.
                            richTextBox.Document.Blocks.Clear();
                            richTextBox.Document.Blocks.Add(new Paragraph(new Run(text)));
                            break;
                        case ComboBox comboBox:
                            // An editable combo box restores its whole history into the bound
                            // ObservableCollection in place, so the existing binding keeps
                            // working, and then shows the first entry. Nothing happens when the
                            // saved list is empty or ItemsSource is some other collection type. A
                            // non-editable combo box restores only its selected index, and only
                            // when that index is in range.
                            if (comboBox.IsEditable)
                            {
                                var tList = GlobalHelper.CurrentRegistry.ReadListFromRegistry<string>(aRegConfigPath, comboBox.Name + GlobalHelper.CurrentRegistry.RegistryParts);
                                if (comboBox.ItemsSource is ObservableCollection<string> tObservableCollection && tList.Count > 0)
                                {
                                    if (tObservableCollection.Count > 0)
                                    {
                                        tObservableCollection.Clear();
                                    }
                                    foreach (var tValue in tList)
                                    {
                                        tObservableCollection.Add(tValue);
                                    }
                                    comboBox.Text = tObservableCollection[0];
                                }
                            }
                            else
                            {
                                int tSelectIndex = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, comboBox.Name + GlobalHelper.CurrentRegistry.RegistryIndex,
                                     GlobalHelper.CurrentRegistry.DefaultIndex);
                                if (tSelectIndex >= 0 && tSelectIndex < comboBox.Items.Count)
                                {
                                    comboBox.SelectedIndex = tSelectIndex;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Mirrors InitializeControlConfig with the same key names and suffixes. Every listed
        /// control is written whether or not it changed, and each write sits in its own try, so one
        /// failure does not stop the rest.
        /// </summary>
        public void SaveControlConfig(string aRegConfigPath, List<Control> aConfigControlList)
        {
            if (aConfigControlList == null)
            {
                return;
            }

            foreach (var tControl in aConfigControlList)
            {
                try
                {
                    switch (tControl)
                    {
                        case CheckBox checkBox:
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry<bool?>(aRegConfigPath, checkBox.Name + GlobalHelper.CurrentRegistry.RegistrySelectedKey, checkBox.IsChecked);
                            break;
                        case RadioButton radioButton:
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, radioButton.Name + GlobalHelper.CurrentRegistry.RegistrySelectedKey, radioButton.IsChecked);
                            break;
                        case Expander expander:
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, expander.Name + GlobalHelper.CurrentRegistry.RegistrySelectedKey, expander.IsExpanded);
                            break;
                        case TabControl tabControl:
                            if (tabControl is MetroControls.MetroTabControl metroTabControl)
                            {
                                var visibilityList = new List<bool>();
                                foreach (var tItem in metroTabControl.Items)
                                {
                                    // Items that are not MetroTabItem are recorded as visible, so
                                    // that each list position still matches its tab's index when
                                    // the list is read back.
                                    visibilityList.Add(!(tItem is MetroControls.MetroTabItem tTab) || tTab.Visibility == Visibility.Visible);
                                }
                                GlobalHelper.CurrentRegistry.WriteListToRegistry(aRegConfigPath, metroTabControl.Name + GlobalHelper.CurrentRegistry.RegistryVisibilityKey, visibilityList);
                            }
                            // The selected index is stored in its string form; SelectedIndex is -1
                            // when no tab is selected.
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, tabControl.Name + GlobalHelper.CurrentRegistry.RegistryIndex,
                                tabControl.SelectedIndex.ToString());
                            break;
                        case MetroControls.NumericUpDown numericUpDown:
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry<double?>(aRegConfigPath, numericUpDown.Name + GlobalHelper.CurrentRegistry.RegistryValueKey, numericUpDown.Value);
                            break;
                        case TextBox textBox:
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, textBox.Name + GlobalHelper.CurrentRegistry.RegistryValueKey, textBox.Text);
                            break;
                        case PasswordBox passwordBox:
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, passwordBox.Name + GlobalHelper.CurrentRegistry.RegistryValueKey, passwordBox.Password);
                            break;
                        case RichTextBox richTextBox:
                            var text = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd).Text;
                            GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, richTextBox.Name + GlobalHelper.CurrentRegistry.RegistryValueKey, text);
                            break;
                        case ComboBox comboBox:
                            if (comboBox.IsEditable)
                            {
                                // An empty history is not written, which leaves any list saved
                                // earlier in place in the registry.
                                if (comboBox.ItemsSource is ObservableCollection<string> tObservableCollection && tObservableCollection.Count > 0)
                                {
                                    List<string> tList = new List<string>(tObservableCollection);
                                    GlobalHelper.CurrentRegistry.WriteListToRegistry(aRegConfigPath, comboBox.Name + GlobalHelper.CurrentRegistry.RegistryParts, tList);
                                }
                            }
                            else
                            {
                                GlobalHelper.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, comboBox.Name + GlobalHelper.CurrentRegistry.RegistryIndex, comboBox.SelectedIndex.ToString());
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Unnamed controls return "" and are not recorded. The lookup first tries the
        /// feature-prefixed ID and then the bare name. For example, title ID "Main" with control
        /// "BtnOk" tries "MainBtnOk" and then "BtnOk". The control's current text is recorded
        /// before UpdateControlText replaces it, so the extract list receives the text the control
        /// had at that point.
        /// </summary>
        public string GetControlText(Control aControl, string aTitleID, List<string> aAutoExtractList)
        {
            string tContent = "";

            var tControlName = aControl.Name;
            if (tControlName == "")
            {
                return tContent;
            }

            var tID = aTitleID + tControlName;

            this.SetAutoExtractList(aControl, tID, aAutoExtractList);

            tContent = GlobalHelper.CurrentLang.GetXMLText(tID, false);
            if (tContent == "")
            {
                tContent = GlobalHelper.CurrentLang.GetXMLText(tControlName, false);
            }

            return tContent;
        }

        private void SetAutoExtractList(Control aControl, string aID, List<string> aAutoExtractList)
        {
            try
            {
                var tContent = this.GetControlContent(aControl);
                if (string.IsNullOrEmpty(tContent) == false)
                {
                    // SecurityElement.Escape replaces the XML special characters, so a text such
                    // as "Save & Close" is stored as "Save &amp; Close" inside the node.
                    aAutoExtractList.Add(string.Format(LangNode, aID, System.Security.SecurityElement.Escape(tContent)));
                }
            }
            catch { }
        }

        public void FitButtonWidth(Button aButton)
        {
            this.FitControlToTextWidth(aButton, 32);
        }

        /// <summary>
        /// Can only widen the control: Width is set only when the measured width exceeds
        /// ActualWidth, so text that is shorter than the current width never shrinks it. Before
        /// layout, ActualWidth is 0, so any non-empty text sets Width. Once set, that Width fixes
        /// the control's size from then on.
        /// </summary>
        public void FitControlToTextWidth(Control aControl, double aExtraPadding)
        {
            try
            {
                var tControlText = this.GetControlContent(aControl);
                if (string.IsNullOrEmpty(tControlText) == false)
                {
                    var tTextBasedWidth = GetControlWidthBasedOnText(aControl, tControlText, aExtraPadding);
                    if (tTextBasedWidth > aControl.ActualWidth)
                    {
                        aControl.Width = tTextBasedWidth;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Measures the text with the control's font family, style, weight, stretch and size, then
        /// adds padding scaled by the horizontal DPI factor. For example, text measuring 50 with
        /// padding 32 at a scale of 1.5 gives 50 + 48 = 98. Any failure, such as a Foreground that
        /// is not a Brush, returns 0.
        /// </summary>
        public double GetControlWidthBasedOnText(Control aControl, string aControlText, double aExtraPadding)
        {
            double tControlWidth = 0;
            try
            {
                var tTypeface = new Typeface(aControl.FontFamily, aControl.FontStyle, aControl.FontWeight, aControl.FontStretch);
                var tFormattedText = new FormattedText(aControlText,
                                                               System.Globalization.CultureInfo.CurrentCulture,
                                                               FlowDirection.LeftToRight,
                                                               tTypeface,
                                                               aControl.FontSize,
                                                               (Brush)aControl.GetValue(Control.ForegroundProperty));

                tControlWidth = tFormattedText.Width + AdjustValueByDPI(aExtraPadding, aControl);
            }
            catch
            {

            }
            return tControlWidth;
        }

        /// <summary>
        /// Each text is measured on a new Label, so the Label's default font applies rather than
        /// the font of any control on screen. The widest result is returned, and 0 when no texts
        /// are given.
        /// </summary>
        public double CalculateMaxLabelWidth(double aExtraPadding, params string[] aTextList)
        {
            double tMaxWidth = 0;
            foreach (var tText in aTextList)
            {
                var tLabel = new Label();
                double tLabelWidth = GetControlWidthBasedOnText(tLabel, tText, aExtraPadding);
                if (tLabelWidth > tMaxWidth)
                {
                    tMaxWidth = tLabelWidth;
                }
            }
            return tMaxWidth;
        }

        /// <summary>
        /// Get the content of a Button
        /// The Content property in Buttons may be an icon or it may be string
        /// </summary>
        public string GetButtonText(Button aButton)
        {
            if (aButton.Content is ContentControl)
            {
                return "";
            }

            // When the content is a StackPanel, the text of its first TextBlock is returned. A
            // panel without a TextBlock falls through to ToString on the panel itself.
            if (aButton.Content is StackPanel tStackPanel)
            {
                foreach (var child in tStackPanel.Children)
                {
                    if (child is TextBlock tTextBlock)
                    {
                        return tTextBlock.Text;
                    }
                }
            }

            return aButton.Content?.ToString();
        }

        /// <summary>
        /// Set the content of a Button
        /// The Content property in Buttons may be an icon or it may be string
        /// </summary>
        public bool SetButtonText(Button aButton, string aNewText)
        {
            if (aButton.Content is ContentControl)
            {
                return false;
            }

            // Every TextBlock in the panel gets the new text, whereas GetButtonText reads only the
            // first one. The method returns true only in this StackPanel case; plain content is
            // replaced and false is returned, and icon content is left alone with false.
            if (aButton.Content is StackPanel tStackPanel)
            {
                foreach (var child in tStackPanel.Children)
                {
                    if (child is TextBlock tTextBlock)
                    {
                        tTextBlock.Text = aNewText;
                    }
                }
                return true;
            }

            aButton.Content = aNewText;
            return false;
        }

        /// <summary>
        /// Add a ComboBox item and return the TOP item
        /// </summary>
        public string AddComboBoxItems(string aValue, ExtendedObservableCollection<string> aList)
        {
            string tResult = aValue;
            try
            {
                if (string.IsNullOrEmpty(aValue))
                {
                    return tResult;
                }
                if (aList.Contains(aValue))
                {
                    if (aList.IndexOf(aValue) == 0)
                    {
                        return tResult;
                    }

                    aList.Remove(aValue);
                }
                aList.Insert(0, aValue);

                while (aList.Count > 10)
                {
                    aList.RemoveAt(aList.Count - 1);
                }

                tResult = aList[0];
            }
            catch
            {
            }
            return tResult;
        }

        /// <summary>
        /// Builds a themed information button and draws it over the control through an adorner. In
        /// image mode, aToolTip is used as an image resource name for the button's tool tip.
        /// Otherwise it becomes a text tool tip, and a click shows the same text in a message owned
        /// by the control's window, titled aTitleText. Nothing appears when the control has no
        /// adorner layer above it, and an empty aToolTip adds nothing.
        /// </summary>
        public void AddToolTipIcon(FrameworkElement aControl, string aToolTip, bool aImageToolTip = false, string aTitleText = "")
        {
            try
            {
                if (aToolTip == "")
                {
                    return;
                }

                var tIconButton = new Button()
                {
                    Style = GlobalHelper.CurrentTheme.GetGenericStyle("IconButtonStyle"),
                    ContentTemplate = GlobalHelper.CurrentTheme.GetImageTemplate("Information")
                };

                if (aImageToolTip)
                {
                    GlobalHelper.CurrentWindow.AddImageToolTip(tIconButton, aToolTip);
                }
                else
                {
                    this.AddToolTipText(tIconButton, aToolTip);
                    tIconButton.Click += (sender, e) =>
                    {
                        GlobalHelper.CurrentDialog.ShowMessageText(aToolTip, Window.GetWindow(aControl), aTitleText);
                    };
                }

                var tAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(aControl);
                if (tAdornerLayer != null)
                {
                    tAdornerLayer.Add(new ToolTipAdorner(aControl, tIconButton));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces any existing tool tip with a ToolTip holding the theme's image control for the
        /// named resource; an empty name leaves the control unchanged.
        /// </summary>
        public void AddImageToolTip(FrameworkElement aControl, string aResourceName)
        {
            try
            {
                if (aResourceName == "")
                {
                    return;
                }
                var tToolTip = new ToolTip();
                tToolTip.Content = GlobalHelper.CurrentTheme.GetViewImageControl(aResourceName);
                aControl.ToolTip = tToolTip;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Formats the localized text for aContentID with the given arguments and applies it as a
        /// plain tool tip; an empty result leaves the existing tool tip in place.
        /// </summary>
        public void AddToolTip(FrameworkElement aControl, string aContentID, params object[] args)
        {
            try
            {
                var tText = GlobalHelper.CurrentLang.FormatText(aContentID, args);
                this.AddToolTipText(aControl, tText);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces the control's tool tip; an empty string leaves any existing tool tip untouched.
        /// </summary>
        public void AddToolTipText(FrameworkElement aControl, string aContent)
        {
            try
            {
                if (aContent == "")
                {
                    return;
                }

                var tToolTip = new ToolTip();
                tToolTip.Content = aContent;
                aControl.ToolTip = tToolTip;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a context menu from the language list keyed by the feature name plus the control
        /// name. Separator entries become Separator items; every other entry becomes a MenuItem
        /// that shares the one click handler. Each MenuItem's Tag holds a running index that counts
        /// only real items, so ["Copy", separator, "Paste"] gives Tags 0 and 1. The icon callback
        /// receives the MenuItem with its Header and Tag already set. An empty list leaves the
        /// control's existing menu as it is.
        /// </summary>
        public void AddContextMenu(RibbonHelper.RibbonFeature aFeature, Control aControl, RoutedEventHandler aClickedHandler, Func<object, Control> aGetIconFunc = null)
        {
            try
            {

                var tValueList = GlobalHelper.CurrentLang.GetXMLTextList(aFeature.ToString() + aControl.Name);
                if (tValueList.Count == 0)
                {
                    return;
                }

                ContextMenu tContextMenu = new ContextMenu();
                int tIndex = 0;
                foreach (var tValue in tValueList)
                {
                    if (tValue == GlobalHelper.CurrentLang.SeparatorChar)
                    {
                        tContextMenu.Items.Add(new Separator());
                    }
                    else
                    {
                        var tMenuItem = new MenuItem();
                        tMenuItem.Header = tValue;
                        tMenuItem.Click += aClickedHandler;
                        tMenuItem.Tag = tIndex++;

                        if (aGetIconFunc != null)
                        {
                            tMenuItem.Icon = aGetIconFunc(tMenuItem);
                        }

                        tContextMenu.Items.Add(tMenuItem);
                    }
                }
                aControl.ContextMenu = tContextMenu;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens a new progress window only when NeedShowProgress agrees. Because aProgressArgs is
        /// passed to ShowProgress by value, a null from the caller is replaced only for the view,
        /// not for the caller.
        /// </summary>
        public void ShowProgress(ProgressArgs aProgressArgs)
        {
            if (this.NeedShowProgress(ref aProgressArgs))
            {
                this.Progress = new Views.ProgressView(aProgressArgs);
                this.Progress.Show();
            }
        }

        /// <summary>
        /// Fills in a marquee ProgressArgs when null is passed, and decides whether a window is
        /// needed. When one is, the empty key fields are defaulted and then every key field is
        /// overwritten in place with its looked-up text. Because the keys are replaced by text, a
        /// second pass over the same object would look up that text as a key.
        /// </summary>
        public bool NeedShowProgress(ref ProgressArgs aProgressArgs)
        {
            bool tResult = false;
            try
            {
                if (aProgressArgs == null)
                {
                    aProgressArgs = new ProgressArgs();
                    aProgressArgs.IsMarquee = true;
                }

                // The window is shown only when the number of items to process reaches RunCount.
                // For example, RunCount 100 with DealCount 50 returns false and leaves the fields
                // as they were.
                if (aProgressArgs.DealCount >= aProgressArgs.RunCount)
                {
                    aProgressArgs.ShowProgress = true;
                    if (aProgressArgs.TipProgress == "")
                    {
                        // The default tip keys differ because SetProgress formats them with
                        // different arguments: continuous mode passes action, percent and elapsed
                        // time, while marquee mode passes only action and elapsed time.
                        aProgressArgs.TipProgress = aProgressArgs.IsMarquee ? "ProgressMarquee" : "ProgressContinuous";
                    }
                    if (aProgressArgs.Title == "")
                    {
                        aProgressArgs.Title = "JalbetorAITitle";
                    }

                    aProgressArgs.TipProgressPreparing = GlobalHelper.CurrentLang.GetXMLText(aProgressArgs.TipProgressPreparing, false);
                    aProgressArgs.TipProgress = GlobalHelper.CurrentLang.GetXMLText(aProgressArgs.TipProgress, false);
                    aProgressArgs.TipProgressAction = GlobalHelper.CurrentLang.GetXMLText(aProgressArgs.TipProgressAction, false);
                    aProgressArgs.Title = GlobalHelper.CurrentLang.GetXMLText(aProgressArgs.Title, true);

                    tResult = true;
                }
            }
            catch
            {

            }
            return tResult;
        }

        /// <summary>
        /// Meant to be called once per processed item; a true result means the user cancelled and
        /// the loop should stop. It returns false when no window is open, when the progress is
        /// hidden, or when an exception occurs.
        /// </summary>
        public async Task<bool> UpdateProgress()
        {
            bool bolRes = false;

            try
            {
                if (this.Progress != null)
                {
                    if (this.Progress.ProgressArgsData.AlreadyCancel)
                    {
                        bolRes = true;
                    }
                    else if (this.Progress.ProgressArgsData.ShowProgress)
                    {
                        bolRes = await this.SetProgress(this.Progress.ProgressArgsData, this.Progress);
                    }
                }
            }
            catch
            {
            }

            return bolRes;
        }

        /// <summary>
        /// Generic so that one routine can drive either a MahApps ProgressDialogController or a
        /// ProgressView; for any other type it only pumps messages. The return value is
        /// AlreadyCancel, including after an exception.
        /// </summary>
        public async Task<bool> SetProgress<T>(ProgressArgs aProgressArgsData, T aProgress)
        {
            try
            {
                bool bolRun = false;
                // A refresh is forced when at least one second has passed since the last one,
                // which keeps the elapsed time moving even when the percentage stays the same.
                if ((DateTime.Now - aProgressArgsData.LastRefreshTime).TotalSeconds >= 1)
                {
                    bolRun = true;
                }

                if (!aProgressArgsData.IsMarquee)
                {
                    // Percent is Maximum * CurrentProgress / DealCount. For example, Maximum 100,
                    // CurrentProgress 50 and DealCount 200 give 25.
                    int nValue = Convert.ToInt32((aProgressArgsData.Maximum * aProgressArgsData.CurrentProgress) / aProgressArgsData.DealCount);
                    TimeSpan tsTime = DateTime.Now - aProgressArgsData.StartTime;
                    int nSeconds = Convert.ToInt32(tsTime.TotalSeconds);
                    // The display is redrawn when a second has passed, on the first call
                    // (CurrentProgress 0), or when the percentage has risen without exceeding
                    // Maximum. This limits redraws to about one per percentage step, plus one per
                    // second.
                    if (bolRun || aProgressArgsData.CurrentProgress == 0 || (nValue <= aProgressArgsData.Maximum && nValue > aProgressArgsData.LastValue))
                    {
                        string strTip = string.Format(aProgressArgsData.TipProgress, aProgressArgsData.TipProgressAction, Convert.ToString(nValue) + "%", GlobalHelper.CurrentWindow.FormatElapsedTime(nSeconds));
                        if (aProgress is MetroDialogs.ProgressDialogController tDialog)
                        {
                            tDialog.SetProgress(nValue);
                            tDialog.SetMessage(strTip);
                        }
                        else
                        {
                            var tControl = aProgress as Views.ProgressView;
                            if (tControl != null)
                            {
                                tControl.SetProgress(nValue);
                                tControl.SetMessage(strTip);
                            }
                        }

                        aProgressArgsData.LastValue = nValue;
                        aProgressArgsData.LastRefreshTime = DateTime.Now;

                        this.ProcessWindowsMessages();
                    }
                    else
                    {
                        // During the first second after the start, messages are pumped even on
                        // calls that skip the redraw, so the freshly opened window keeps
                        // responding.
                        if (nSeconds < 1)
                        {
                            this.ProcessWindowsMessages();
                        }
                    }
                    // Counts calls, and is incremented after the computation, so the first call
                    // computes with 0.
                    aProgressArgsData.CurrentProgress++;
                }
                else
                {
                    if (bolRun)
                    {
                        TimeSpan tsTime = DateTime.Now - aProgressArgsData.StartTime;
                        int nSeconds = Convert.ToInt32(tsTime.TotalSeconds);
                        string strTip = string.Format(aProgressArgsData.TipProgress, aProgressArgsData.TipProgressAction, GlobalHelper.CurrentWindow.FormatElapsedTime(nSeconds));

                        if (aProgress is MetroDialogs.ProgressDialogController tDialog)
                        {
                            tDialog.SetMessage(strTip);
                        }
                        else
                        {
                            var tControl = aProgress as Views.ProgressView;
                            if (tControl != null)
                            {
                                tControl.SetMessage(strTip);
                            }
                        }

                        aProgressArgsData.LastRefreshTime = DateTime.Now;
                    }
                    // In marquee mode there is no percentage; the text changes at most once per
                    // second, but messages are pumped on every call.
                    this.ProcessWindowsMessages();
                }
            }
            catch
            {
            }

            return aProgressArgsData.AlreadyCancel;
        }

        /// <summary>
        /// Acts only when progress is shown. It clears the ShowProgress flag, closes the view and
        /// drops the reference, so later UpdateProgress calls return false.
        /// </summary>
        public void CloseProgressHandler()
        {
            if (this.Progress != null && this.Progress.ProgressArgsData.ShowProgress)
            {
                this.Progress.ProgressArgsData.ShowProgress = false;
                this.Progress.Close();
                this.Progress = null;
            }
        }

        /// <summary>
        /// DoEvents dispatches the messages waiting for the current thread. This lets clicks and
        /// repaints, including those on the progress window, be handled while a long loop runs on
        /// the UI thread.
        /// </summary>
        public void ProcessWindowsMessages()
        {
            // Equivalent to Application.DoEvents (C#) and DoEvents (VB)
            Forms.Application.DoEvents();
        }

        /// <summary>
        /// Binds to a property of an ancestor of type aType; aLevel picks which matching ancestor
        /// to use, with 1 meaning the nearest.
        /// </summary>
        public Binding CreateBinding(string aBindingPath, Type aType, BindingMode mode = BindingMode.Default, int aLevel = 1)
        {
            return new Binding(aBindingPath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, aType, aLevel),
                Mode = mode
            };
        }

        /// <summary>
        /// Uses only the horizontal scale. For example, 32 at 150% scaling gives 48.
        /// </summary>
        public double AdjustValueByDPI(double aValue, Visual aVisual)
        {
            var dpiScale = VisualTreeHelper.GetDpi(aVisual);
            double tDpi = dpiScale.DpiScaleX;

            return aValue * tDpi;
        }

        /// <summary>
        /// Inverse of AdjustValueByDPI: 48 at a scale of 1.5 gives 32.
        /// </summary>
        public double RecoverValueByDPI(double aValue, Visual aVisual)
        {
            double tResult = aValue;

            var dpiScale = VisualTreeHelper.GetDpi(aVisual);
            double tDpi = dpiScale.DpiScaleX;

            try
            {
                tResult = aValue / tDpi;
            }
            catch
            {

            }
            return tResult;
        }

        public void SetAppropriateDpiAwarenessContext()
        {
        }

        /// <summary>
        /// Starting resumes the stopwatch without clearing it. Stopping halts it, shows the
        /// formatted elapsed time when ShowTip is set, and then resets it, so the next start counts
        /// from zero.
        /// </summary>
        public void ToggleTimer(bool aStart, Window aParentWindow = null)
        {
            if (aStart)
            {
                this.CurrentStopwatch.Start();
            }
            else
            {
                this.CurrentStopwatch.Stop();
                if (this.ShowTip)
                {
                    string tText = this.FormatElapsedTime((int)this.CurrentStopwatch.Elapsed.TotalSeconds);
                    GlobalHelper.CurrentDialog.ShowMessageText(tText, aParentWindow, "");
                }
                this.CurrentStopwatch.Reset();
            }
        }

        /// <summary>
        /// Hours hide seconds and minutes hide nothing. For example, 3725 gives "1 hours-unit 2
        /// minutes-unit", 125 gives "2 minutes-unit 5 seconds-unit", and 42 gives "42
        /// seconds-unit", using the current language's unit words.
        /// </summary>
        public string FormatElapsedTime(int aSeconds)
        {
            // Calculate hours, minutes, and remaining seconds
            int hours = aSeconds / 3600;
            int minutes = (aSeconds % 3600) / 60;
            aSeconds %= 60;

            if (hours > 0)
            {
                return $"{hours} {GlobalHelper.CurrentLang.Hours} {minutes} {GlobalHelper.CurrentLang.Minutes}";
            }
            else if (minutes > 0)
            {
                return $"{minutes} {GlobalHelper.CurrentLang.Minutes} {aSeconds} {GlobalHelper.CurrentLang.Seconds}";
            }
            else
            {
                return $"{aSeconds} {GlobalHelper.CurrentLang.Seconds}";
            }
        }

        /// <summary>
        /// Looks up "&lt;feature&gt;HelpUrl" and falls back to MainAppHelpURL when that entry is
        /// missing or empty.
        /// </summary>
        public string GetHelpURL(string aFeature)
        {
            string tHelpURL = GlobalHelper.CurrentLang.GetXMLText(aFeature + "HelpUrl", false);
            if (string.IsNullOrEmpty(tHelpURL))
            {
                tHelpURL = this.MainAppHelpURL;
            }
            return tHelpURL;
        }

        /// <summary>
        /// First tries to launch the URL through a specific browser executable. If that start
        /// throws, the URL is passed to Process.Start on its own, and an exception from that second
        /// attempt is not caught here.
        /// </summary>
        public void OpenURL(string aUrl)
        {
            try
            {
                Process.Start("chrome.exe", aUrl);
            }
            catch
            {
                Process.Start(aUrl);
            }
        }

        /// <summary>
        /// Passes the path to Explorer as its argument; a failure to start is ignored.
        /// </summary>
        public void OpenFolder(string folderPath)
        {
            try
            {
                Process.Start("explorer.exe", folderPath);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts the file by its path; a failure, such as a missing file, is ignored.
        /// </summary>
        public void OpenTextFile(string filePath)
        {
            try
            {
                Process.Start(filePath);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Synthesizes a press followed by a release of Escape for the window that has focus;
        /// sending the release keeps the key from staying down.
        /// </summary>
        public void SendEscapeKey()
        {
            WinAPI.keybd_event(WinAPI.VK_ESCAPE, 0, 0, 0);
            WinAPI.keybd_event(WinAPI.VK_ESCAPE, 0, WinAPI.KEYEVENTF_KEYUP, 0);
        }

        /// <summary>
        /// True when Ctrl or Shift is held, even together with other modifiers; Alt or Windows
        /// alone gives false.
        /// </summary>
        public bool IsModifierKeyPressed()
        {
            return ((Input.Keyboard.Modifiers & Input.ModifierKeys.Control) == Input.ModifierKeys.Control ||
                (Input.Keyboard.Modifiers & Input.ModifierKeys.Shift) == Input.ModifierKeys.Shift );
        }

        /// <summary>
        /// The second round collects objects that became unreachable only after their finalizers
        /// ran in the first round.
        /// </summary>
        public void ForceGarbageCollection()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
