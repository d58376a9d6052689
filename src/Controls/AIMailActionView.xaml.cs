/*
 * Backs an Outlook custom task pane that hosts a tabbed AI mail action panel bound to an
 * AIMailActionViewModel. The constructor creates the view model and styles the tab headers. The
 * Loaded handler then finds the Outlook task pane by feature name, subscribes to its visibility
 * and dock events, and applies both once for the pane's current state. ToggleTaskPane collapses
 * the pane to a minimum width while storing the previous width in LastTaskPaneWidth, and restores
 * that width on expand. FeatureTaskPaneSizeChanged calls it when the pane width crosses the
 * collapsed threshold, and the arrow image and expander visibility follow the dock side.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Office.Core;
using ZenveRo.Function;
using ZenveRo.ViewModels;
using Microsoft.Office.Interop.Outlook;
using MahApps.Metro.Controls;
using System.Windows.Navigation;
using Newtonsoft.Json;
using ZenveRo.Views;
using System.Windows.Shell;

namespace ZenveRo.Controls
{
    /// <summary>
    /// AIMailActionView.xaml 的交互逻辑
    /// </summary>
    internal partial class AIMailActionView : BaseControl
    {
        /// <summary>
        /// Resolved in the Loaded handler and null until then. UnbindEvent, ToggleTaskPane and
        /// FeatureTaskPaneSizeChanged return early while it is null, and BindEvent is only reached
        /// after that check.
        /// </summary>
        private CustomTaskPane AIMailActionTaskPane = null;
        /// <summary>
        /// Width the pane had before its last collapse, or -1 when none is stored. ToggleTaskPane
        /// resets it to -1 after restoring, so an expand with no collapse before it falls back to
        /// the expanded width.
        /// </summary>
        public int LastTaskPaneWidth = -1;

        public AIMailActionViewModel DataContextViewModel;
        public AIMailActionView()
        {
            InitializeComponent();
            try
            {
                // The feature name is the key for the task pane lookup, the localized text and the
                // ribbon refresh.
                Feature = RibbonHelper.RibbonFeature.tbtnAIMailAction;
                DataContextViewModel = new AIMailActionViewModel();
                ConfigControlSkipList.Add(Answer);
                ReferenceMail.Text = GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "ReferenceMail");
                // Must follow the view model's creation, because tab tooltips and tags are read
                // from its TitleList.
                SetTabItemProperties(ActionTabControl);
                this.DataContext = DataContextViewModel;
                this.Loaded += AIMailAction_Loaded;
            }
            catch { }
        }

        /// <summary>
        /// Removes the pane event handlers before the base release, so the pane stops calling back
        /// into this control.
        /// </summary>
        public override void Release()
        {
            UnbindEvent();
            base.Release();
        }

        public void UpdateControlText()
        {
            try
            {
                GlobalHelper.CurrentWindow.UpdateControlText(Feature.ToString(), ContentControlList, AutoExtractList);
                DataContextViewModel.UpdateText();
            }
            catch { }
        }

        public void LoadCurrentTheme()
        {
            try
            {
                GlobalHelper.CurrentTheme.LoadCurrentTheme(this);
            }
            catch { }
        }

        public void SetNavigatorEnable(bool aEnable)
        {
        }

        /// <summary>
        /// Gives each tab header a 42 by 42 size and a small side margin, then sets its tooltip and
        /// Tag from TitleList at the same index. TitleList needs at least as many entries as there
        /// are tab items; otherwise the indexer throws and the catch skips the remaining tabs.
        /// </summary>
        private void SetTabItemProperties(MetroTabControl tabControl)
        {
            try
            {
                double tabItemHeight = 42;
                double tabItemWidth = 42;
                var tabItemMargin = new Thickness(3, 0, 3, 0);

                ObservableCollection<string> titleList = DataContextViewModel.TitleList;
                for (int i = 0; i < tabControl.Items.Count; i++)
                {
                    if (tabControl.Items[i] is MetroTabItem tabItem)
                    {
                        // 获取TabItem的Header元素
                        if (tabItem.Header is ContentControl headerElement)
                        {
                            headerElement.Height = tabItemHeight;
                            headerElement.Width = tabItemWidth;
                            headerElement.Margin = tabItemMargin;
                            // 添加Tooltip和Tag
                            GlobalHelper.CurrentWindow.AddToolTipText(headerElement, titleList[i]);
                            tabItem.Tag = titleList[i];
                            // Lets a click on any tab expand a collapsed pane, not only select the
                            // tab.
                            tabItem.PreviewMouseLeftButtonUp += MetroTabItem_MouseLeftButtonUp;

                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Does nothing to the pane when no task pane is registered under the feature name, but
        /// still adds the settings button tooltip.
        /// </summary>
        private void AIMailAction_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AIMailActionTaskPane = GlobalHelper.CurrentOutlook.GetTaskPane(Feature.ToString());
                if (AIMailActionTaskPane != null)
                {
                    BindEvent();
                    // The handlers are called once directly, so the ribbon and arrow state match
                    // the pane's current state before any event fires.
                    FeatureTaskPane_VisibleStateChange(AIMailActionTaskPane);
                    FeatureTaskPane_DockPositionStateChange(AIMailActionTaskPane);
                }
                GlobalHelper.CurrentWindow.AddToolTip(BtnSetting, RibbonHelper.RibbonFeature.BtnAIConfiguration.ToString());
            }
            catch { }
        }
        private void BindEvent()
        {
            // Removing first keeps a repeated Loaded event from subscribing each handler twice.
            UnbindEvent();
            AIMailActionTaskPane.VisibleStateChange += FeatureTaskPane_VisibleStateChange;
            AIMailActionTaskPane.DockPositionStateChange += FeatureTaskPane_DockPositionStateChange;
        }

        private void UnbindEvent()
        {
            if (AIMailActionTaskPane == null) return;
            AIMailActionTaskPane.VisibleStateChange -= FeatureTaskPane_VisibleStateChange;
            AIMailActionTaskPane.DockPositionStateChange -= FeatureTaskPane_DockPositionStateChange;
        }

        public int GetExpandedTaskPaneWidth()
        {
            return GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(this);
        }

        public int GetExpandedTaskPaneHeight()
        {
            return GlobalHelper.CurrentOutlook.ExpandedTaskPaneHeight(this);
        }

        private void FeatureTaskPane_VisibleStateChange(CustomTaskPane CustomTaskPaneInst)
        {
            GlobalHelper.CurrentRibbon.UpdateRibbonUI(Feature.ToString());
        }

        /// <summary>
        /// Docked right and expanded gives RightArrow, and collapsed gives LeftArrow; a left dock
        /// mirrors this. Floating hides the expander and leaves the arrow unchanged, and top or
        /// bottom docking changes nothing.
        /// </summary>
        private void FeatureTaskPane_DockPositionStateChange(CustomTaskPane CustomTaskPaneInst)
        {
            switch (CustomTaskPaneInst.DockPosition)
            {
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    DataContextViewModel.ArrowImageName = DataContextViewModel.IsExpanded ? "RightArrow" : "LeftArrow";
                    DataContextViewModel.ExpanderVisibility = Visibility.Visible;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                    DataContextViewModel.ArrowImageName = DataContextViewModel.IsExpanded ? "LeftArrow" : "RightArrow";
                    DataContextViewModel.ExpanderVisibility = Visibility.Visible;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionFloating:
                    DataContextViewModel.ExpanderVisibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// 窗口改变大小后，检查任务窗格折叠按钮是否仍可使用。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FeatureTaskPaneSizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (AIMailActionTaskPane == null) return;
                // For example, if CollapsedTaskPaneWidth returns 40 and the user drags an expanded
                // pane to 35, it collapses. Dragging a collapsed pane out to 300 expands it.
                if (AIMailActionTaskPane.Width <= GlobalHelper.CurrentOutlook.CollapsedTaskPaneWidth(this))
                {
                    // Collapses only when the pane is expanded and IsExpanderVisibility is true.
                    if (DataContextViewModel.IsExpanded == true && DataContextViewModel.IsExpanderVisibility == true)
                    {
                        // 如果任务窗格宽度小于等于折叠宽度，折叠任务窗格
                        ToggleTaskPane(false, true);
                        GlobalHelper.CurrentWindow.SendEscapeKey();
                    }
                }
                else
                {
                    // Passes aExpandedSize as false so the width the user dragged to is kept,
                    // rather than replaced by LastTaskPaneWidth.
                    if (DataContextViewModel.IsExpanded == false)
                    {
                        // 如果任务窗格宽度大于折叠宽度，展开任务窗格但不改变宽度
                        ToggleTaskPane(true, false);
                    }
                }
            }
            catch { }
        }

        #region Event
        public void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var helpWindow = new AIMailGuideView();
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// 切换邮件
        /// </summary>
        /// <param name="aMailItem"></param>
        public void ItemSelectionChange(MailItem aMailItem)
        {
            // The view model fills its fields from the newly selected mail.
            DataContextViewModel.AutoFillEmailBody(aMailItem);
        }

        /// <summary>
        /// Returns the screen coordinates of the control's top-left corner, or (0,0) when
        /// PointToScreen throws, as it does for an element not connected to a presentation source.
        /// </summary>
        private Point GetControlScreenPosition(UIElement aControl)
        {
            try
            {
                return aControl.PointToScreen(new Point(0, 0));
            }
            catch { }
            return new Point(0, 0);
        }

        async private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (DataContextViewModel.EmbeddedMailList != null)
            {
                // Trim removes every leading and trailing bracket character. The renaming Replace
                // calls act on the whole text, so they change matching words in values as well as
                // keys.
                string message = JsonConvert.SerializeObject(DataContextViewModel.EmbeddedMailList, Formatting.Indented);
                message = message.Trim(new char[] { '[', ']' }).Replace("Prompt", "提问").Replace("Completion", "答案").Replace("Similarity", "匹配度");
                await GlobalHelper.CurrentDialog.ShowMessageText(message, null, GlobalHelper.CurrentLang.GetXMLText(Feature.ToString(), true) + "(内部测试用)");
            }
        }

        private void MetroTabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is MetroTabItem tabItem)
            {
                // Selects the clicked tab, then expands a collapsed pane to its remembered width.
                tabItem.IsSelected = true;
                if (!DataContextViewModel.IsExpanded)
                {
                    ToggleTaskPane(true, true);
                }
            }
        }

        async private void BtnExpander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips the pane between collapsed and expanded, always applying the stored or
                // expanded width on expand.
                if (DataContextViewModel.IsExpanded)
                {
                    ToggleTaskPane(false, true);
                }
                else
                {
                    ToggleTaskPane(true, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// 切换任务窗格显示大小,可展开窗格，可收缩窗格
        /// </summary>
        /// <param name="aExpanded"></param>
        public void ToggleTaskPane(bool aExpanded, bool aExpandedSize = true)
        {
            try
            {
                if (AIMailActionTaskPane == null) return;
                // 展开指令窗格为设计时大小，收缩指令窗格为折叠尺寸
                if (aExpanded == true)
                {
                    // 更改折叠箭头的方向
                    DataContextViewModel.ArrowImageName = AIMailActionTaskPane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? "LeftArrow" : "RightArrow";
                    // 显示侧边栏
                    DataContextViewModel.ControlVisibility = Visibility.Visible;
                    // 调整宽度
                    if (aExpandedSize)
                    {
                        // A value of -1 means the pane was never collapsed. It is at or below any
                        // collapsed width, so ExpandedTaskPaneWidth is used; after a collapse from
                        // 400, the pane returns to 400.
                        if (LastTaskPaneWidth <= GlobalHelper.CurrentOutlook.CollapsedTaskPaneWidth(this))
                        {
                            LastTaskPaneWidth = GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(this);
                        }
                        AIMailActionTaskPane.Width = LastTaskPaneWidth;
                        // Cleared so the next expand without a collapse uses the expanded width
                        // again.
                        LastTaskPaneWidth = -1;  // Reset the last known width
                    }
                }
                else
                {
                    // 更改折叠箭头的方向
                    DataContextViewModel.ArrowImageName = AIMailActionTaskPane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? "RightArrow" : "LeftArrow";
                    // 隐藏侧边栏
                    DataContextViewModel.ControlVisibility = Visibility.Collapsed;
                    // 调整宽度
                    LastTaskPaneWidth = AIMailActionTaskPane.Width;
                    // The width is saved above before shrinking, so a later expand can restore it.
                    AIMailActionTaskPane.Width = GlobalHelper.CurrentOutlook.MinTaskPaneWidth;
                }
            }
            catch { }
        }
        #endregion
    }
}
