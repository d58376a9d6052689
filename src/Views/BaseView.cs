/*
 * Provides a MetroWindow base for feature dialogs that, once loaded, applies the theme and
 * restores window size and control settings from a registry path built from Feature. It also
 * localizes control text and builds the title-bar commands. On close it writes control settings
 * and size back to that same path and brings the host window to the foreground. While open it
 * routes the AppViewModel DataContext's progress and message events to a MahApps progress dialog,
 * whose state is held in ProgressController and ProgressArgsData, and to
 * GlobalHelper.CurrentDialog. Feature must be set before Loaded fires, because every path, help
 * URL and text lookup is keyed by Feature.ToString().
 */
using AIService;
using AIService.Service;
using ZenveRo.Function;
using static ZenveRo.Function.RibbonHelper;
using ZenveRo.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Window = System.Windows.Window;

namespace ZenveRo.Views
{
    class BaseView : MetroWindow
    {
        public Button AppTitleButton;
        public Button HelpButton;
        public Label TitleLabel;
        public string TitleText = "";
        /// <summary>
        /// Key for all per-window lookups: registry subpath, help URL, title text and control text
        /// are all derived from its ToString().
        /// </summary>
        public RibbonFeature Feature;
        public string HelpURL;
        public bool ShowAppTitle;
        /// <summary>
        /// Built in BaseWindow_Loaded as RegistryWindowPath plus the Feature name, so each feature
        /// keeps its own size and control settings.
        /// </summary>
        public string RegConfigPath;
        /// <summary>
        /// Set from the registry path on load; when true, FitWindowDimensions keeps the designed
        /// size instead of reading a stored one.
        /// </summary>
        public bool FirstInitialize;
        /// <summary>
        /// Gates the whole close routine: settings are saved only while this is true, and it is
        /// reset to false afterwards so a second Closed does nothing.
        /// </summary>
        public bool ShowWindow;
        //Binding path name
        public string DataContextPropertyPath;
        public Control LastControl = null;
        //Control list to be modified
        public List<Control> ContentControlList;
        /// <summary>
        /// Filled by TraverseChildControls on load and used by both InitializeControlConfig and
        /// SaveControlConfig, so load and save cover the same controls.
        /// </summary>
        public List<Control> ConfigControlList;
        public List<Control> ConfigControlSkipList;
        /// <summary>
        /// Some controls enable such as split button.
        /// Because it causes layout problems when loading page in other controls.
        /// </summary>
        public List<string> AutoExtractList;
        /// <summary>
        /// When false, Loaded stops before traversing child controls, so neither control text nor
        /// control config is applied.
        /// </summary>
        public bool TextAndConfigControls = true;
        /// <summary>
        /// When false, text is still localized but stored control config is not applied.
        /// </summary>
        public bool ConfigControls = true;

        /// <summary>
        /// Stays set after the dialog closes; ProgressArgsData.ShowProgress is what marks whether
        /// the dialog is still live.
        /// </summary>
        public ProgressDialogController ProgressController;
        public ProgressArgs ProgressArgsData;
        public MetroDialogSettings ProgressSettings;


       /// <summary>
       /// Every step is wrapped in an empty catch, so a failure here leaves the window usable but
       /// possibly unstyled or unowned.
       /// </summary>
       public BaseView()
        {
            try
            {
                ConfigControlSkipList = new List<Control>();
                AutoExtractList = new List<string>();
                InitializeWindowProperties();
                SetWindowHelper();
                GlobalHelper.CurrentWindow.SetAppropriateDpiAwarenessContext();
            }
            catch { }
        }

        /// <summary>
        /// Order matters: RegConfigPath must exist before FirstInitialize is read, and both must be
        /// set before FitWindowDimensions and InitializeControlConfig use them.
        /// </summary>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GlobalHelper.CurrentTheme.LoadCurrentTheme(this);
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature.ToString();
                FirstInitialize = GlobalHelper.CurrentWindow.WindowIsFirstInitialize(RegConfigPath);
                HelpURL = GlobalHelper.CurrentWindow.GetHelpURL(Feature.ToString());
                FitWindowDimensions();
                InitializeWindowCommands();
                BindEvent();
                if (!TextAndConfigControls) return;
                // Fills ContentControlList and ConfigControlList by ref from the visual content,
                // leaving out controls in ConfigControlSkipList.
                GlobalHelper.CurrentWindow.TraverseChildControls(this.Content as DependencyObject, ConfigControlSkipList, ref ContentControlList, ref ConfigControlList);
                GlobalHelper.CurrentWindow.UpdateControlText(Feature.ToString(), ContentControlList, AutoExtractList);
                if (!ConfigControls) return;
                GlobalHelper.CurrentWindow.InitializeControlConfig(FirstInitialize, RegConfigPath, ConfigControlList);
            }
            catch { }
        }

        private void BaseWindowView_Closed(object sender, EventArgs e)
        {
            try
            {
                if(ShowWindow)
                {
                    GlobalHelper.CurrentWindow.SaveControlConfig(RegConfigPath, ConfigControlList);
                    UnbindEvent();
                    // Size is stored only for resizable windows, which matches FitWindowDimensions
                    // reading it back only in that case.
                    if (this.ResizeMode != ResizeMode.NoResize)
                    {
                        GlobalHelper.CurrentRegistry.WriteValueToRegistry<double>(RegConfigPath, GlobalHelper.CurrentRegistry.RegistryWindowWidth, this.Width);
                        GlobalHelper.CurrentRegistry.WriteValueToRegistry<double>(RegConfigPath, GlobalHelper.CurrentRegistry.RegistryWindowHeight, this.Height);
                    }
                    WinAPI.SetForegroundWindow(GlobalHelper.CurrentOutlook.Hwnd);
                    ShowWindow = false;
                }    
            }
            catch { }
        }

        private void BindEvent()
        { 
            try
            {
                // If DataContext is not an AppViewModel, the cast throws and the empty catch skips
                // binding entirely.
                AppViewModel viewModel = (AppViewModel)this.DataContext;
                if (viewModel != null)
                {
                    // Handlers return Task, so the view model can await the dialog work; these
                    // subscriptions are removed in UnbindEvent on close so the view model holds no
                    // references to a closed window.
                    viewModel.ShowProgressEvent += ShowProgressHandler;
                    viewModel.UpdateProgressEvent += UpdateProgressHandler;
                    viewModel.CloseProgressEvent += CloseProgressHandler;
                    viewModel.ShowMessageEvent += ShowMessageHandler;
                    viewModel.ShowAgreeMessageEvent += ShowAgreeMessageHandler;
                }
            }
            catch { }
        }

        private void UnbindEvent()
        {
            try
            {
                AppViewModel viewModel = (AppViewModel)this.DataContext;
                if (viewModel != null)
                {
                    viewModel.ShowProgressEvent -= ShowProgressHandler;
                    viewModel.UpdateProgressEvent -= UpdateProgressHandler;
                    viewModel.CloseProgressEvent -= CloseProgressHandler;
                    viewModel.ShowMessageEvent -= ShowMessageHandler;
                    viewModel.ShowAgreeMessageEvent -= ShowAgreeMessageHandler;
                }
            }
            catch { } 
        }

        /// <summary>
        /// All window styles
        /// </summary>
        private void InitializeWindowProperties()
        {
            this.FontFamily = AppStyle.DefaultFontFamily;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            // The window stays out of the taskbar; SetWindowHelper makes it owned by the host
            // window.
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowMaxRestoreButton = false;
            this.ShowMinButton = false;
            // Loaded and Closed drive the whole setup and persistence cycle of the window.
            this.Loaded += BaseWindow_Loaded;
            this.Closed += BaseWindowView_Closed;
        }

        /// <summary>
        /// title bar button and text initialization
        /// </summary>
        private void InitializeWindowCommands()
        {
            // Right side holds an optional app-title button followed by the always-present help
            // button.
            var rightWindowCommands = new WindowCommands { ShowLastSeparator = false, };
            if (ShowAppTitle)
            {
                AppTitleButton = new Button()
                {
                    Content = GlobalHelper.CurrentLang.JalbetorAITitle,
                    Foreground = GlobalHelper.CurrentTheme.White,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                AppTitleButton.Click += AppTitleButton_Click;
                rightWindowCommands.Items.Add(AppTitleButton);
            }

            HelpButton = new Button()
            {
                Content = GlobalHelper.CurrentLang.BtnHelp,
                Foreground = GlobalHelper.CurrentTheme.White,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            HelpButton.Click += HelpButton_Click;
            rightWindowCommands.Items.Add(HelpButton);
            this.RightWindowCommands = rightWindowCommands;

            // An empty TitleText means the caller gave no title, so the localized text for the
            // Feature name is used.
            if (TitleText == "")
                TitleText = GlobalHelper.CurrentLang.GetXMLText(this.Feature.ToString(), true);
            var leftWindowCommands = new WindowCommands { ShowLastSeparator = false, };
            TitleLabel = new Label()
            {
                Content = TitleText,
                Foreground = GlobalHelper.CurrentTheme.White,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            leftWindowCommands.Items.Add(TitleLabel);
            this.LeftWindowCommands = leftWindowCommands;

            // The window's own Title is cleared; the visible title is TitleLabel in the left
            // commands.
            this.Title = "";

        }

        /// <summary>
        /// Call only after Loaded, since TitleLabel is created in InitializeWindowCommands and is
        /// null before then.
        /// </summary>
        public void ChangeWindowTitle(string aTitle)
        {
            TitleText = aTitle;
            TitleLabel.Content = TitleText;
        }

        private void AppTitleButton_Click(object sender, RoutedEventArgs e)
        {
            GlobalHelper.CurrentDialog.ShowMessage("JalbetorAITitleSummarized", this, GlobalHelper.CurrentLang.JalbetorAITitle, true);
        }

        private async void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // HelpURL is resolved from the Feature name during Loaded.
            GlobalHelper.CurrentWindow.OpenURL(HelpURL);
        }

        /// <summary>
        /// First initialization window is the default window size.
        /// Otherwise, set the window size configuration from the registry.
        /// </summary>
        public void FitWindowDimensions()
        {
            try
            {
                this.MinWidth = this.Width;
                this.MinHeight = this.Height;
                if (!FirstInitialize && this.ResizeMode != ResizeMode.NoResize)
                {
                    double width = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<double>(RegConfigPath, GlobalHelper.CurrentRegistry.RegistryWindowWidth, this.Width);
                    double height = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<double>(RegConfigPath, GlobalHelper.CurrentRegistry.RegistryWindowHeight, this.Height);
                    // Differences under one unit are ignored, so rounding in the stored value does
                    // not move the window.
                    if (Math.Abs(width - this.Width) >= 1 || Math.Abs(height - this.Height) >= 1)
                    {
                        // Half the growth is subtracted from Left and Top to keep the centre
                        // still: designed width 800 and stored 900 give deltaWidth 50, so Left
                        // moves 50 left.
                        double deltaWidth = (width - this.Width) / 2;
                        double deltaHeight = (height - this.Height) / 2;
                        this.Width = width;
                        this.Height = height;
                        this.Left -= deltaWidth;
                        this.Top -= deltaHeight;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Setting the owner to the host window handle keeps this window above the host and tied to
        /// it.
        /// </summary>
        public void SetWindowHelper()
        {
            try
            {
                new WindowInteropHelper(this).Owner = GlobalHelper.CurrentOutlook.Hwnd;
            }
            catch { }
        }

        // 方法示例
        public static void SomeMethod()
        {
            try
            {
                // 可能会引发异常的代码
                throw new Exception("An error occurred 123!");
            }
            catch (Exception ex)
            {
                // 调用 LogError 方法记录异常信息
                LoggerService.LogError(ex.Message);

            }
        }

        /// <summary>
        /// According to the configuration of the progress dialog,
        /// Create the corresponding progress dialog.
        /// </summary>
        /// <param name="aProgressArgs"></param>
        /// <returns></returns>
        public async Task ShowProgressHandler(ProgressArgs aProgressArgs)
        {
            try
            {
                if (GlobalHelper.CurrentWindow.NeedShowProgress(ref aProgressArgs))
                {
                    ProgressArgsData = aProgressArgs;
                    ProgressSettings = new MetroDialogSettings()
                    {
                        NegativeButtonText = GlobalHelper.CurrentLang.GetXMLText("ProgressCancel", false),
                        AnimateShow = ProgressArgsData.HasAnimate,
                        AnimateHide = ProgressArgsData.HasAnimate,
                    };
                    // The dialog opens with an empty title and the preparing tip; the cancel
                    // button appears only when CanCancel is set.
                    ProgressController = await DialogManager.ShowProgressAsync(this,"", ProgressArgsData.TipProgressPreparing, ProgressArgsData.CanCancel, ProgressSettings);
                    //The default click No is not to close the window
                    ProgressController.Canceled += ProgressController_Canceled;
                    // Marquee mode shows an indeterminate bar; otherwise the range is taken from
                    // the args for later SetProgress calls.
                    if (ProgressArgsData.IsMarquee) ProgressController.SetIndeterminate();
                    else
                    {
                        ProgressController.Minimum = ProgressArgsData.Minimum;
                        ProgressController.Maximum = ProgressArgsData.Maximum;
                    }
                }
                   
            }
            catch { }
          
           
        }
        /// <summary>
        /// Returns true when the user has cancelled, so the caller can stop its work; otherwise it
        /// returns the result of SetProgressValue. It returns false when there is no live dialog.
        /// </summary>
        public async Task<bool> UpdateProgressHandler()
        {
            bool result = false;
            try
            {
                if (ProgressController != null && ProgressArgsData.ShowProgress)
                {
                    //Progress dialog is canceled
                    if (ProgressArgsData.AlreadyCancel)
                    {
                        result = true;
                        return result;
                    }
                    if (ProgressArgsData.ShowProgress)
                       result = await SetProgressValue();
                }
                
            }
            catch { }

            return result;
        }

        public async Task<bool> SetProgressValue()
        {
            // Delegates value and text updates to the window helper using the stored args and
            // controller.
            return await GlobalHelper.CurrentWindow.SetProgress(ProgressArgsData, ProgressController);
        }

        private void ProgressController_Canceled(object sender, EventArgs e)
        {
            // Only records the cancel; the running work sees it on its next UpdateProgressHandler
            // call.
            ProgressArgsData.AlreadyCancel = true;
        }

        public async Task CloseProgressHandler()
        {
            if (ProgressController != null && ProgressArgsData.ShowProgress)
            {
                // ShowProgress is cleared before closing, so updates arriving afterwards return
                // false and a repeated close does nothing.
                ProgressArgsData.ShowProgress = false;
                ProgressController.Canceled -= ProgressController_Canceled;
                await ProgressController.CloseAsync();
            }
        }

        /// <summary>
        /// show messagebox
        /// </summary>
        /// <param name="aTipID"></param>
        /// <param name="aHasAnimate"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task ShowMessageHandler(string aTipID, bool aHasAnimate = false, params object[] args)
        {
            // The message is looked up by tip ID with an empty title, and args are passed on for
            // the text.
            await GlobalHelper.CurrentDialog.ShowMessage(aTipID, this, string.Empty, aHasAnimate, args);
        }

        /// <summary>
        /// show agree messagebox
        /// </summary>
        /// <param name="aTipID"></param>
        /// <param name="aHasAnimate"></param>
        /// <param name="aShowButtons"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public Task<bool> ShowAgreeMessageHandler(string aTipID, bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo, params object[] args)
        {
            // The returned Task carries the dialog helper's boolean answer back to the view model,
            // which awaits it.
            return GlobalHelper.CurrentDialog.ShowAgreeMessage(aTipID, this, string.Empty, aHasAnimate, aShowButtons, args);
        }
    }
}
