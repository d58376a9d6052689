/*
 * Displays a message with OK/Cancel or Yes/No buttons and an optional icon, and records which
 * button was pressed in Result. The constructor only stores the options. The text, button captions
 * and icon are applied when the window's Loaded event fires. Each click maps to a MessageBoxResult
 * chosen by ShowButtons and then closes the window, so callers read Result after it closes.
 */
using System.Windows;
using System.Windows.Controls;
using ZenveRo.Function;

namespace ZenveRo.Views
{
    /// <summary>
    /// MessageDialogView.xaml 的交互逻辑
    /// </summary>
    partial class MessageDialogView : BaseView
    {
        /// <summary>
        /// Chooses both the button captions and which MessageBoxResult each click produces.
        /// </summary>
        public MessageBoxButton ShowButtons;
        public MessageBoxImage ShowIcon;
        /// <summary>
        /// Keeps its default, MessageBoxResult.None, if the window closes without either button
        /// being clicked.
        /// </summary>
        public MessageBoxResult Result;
        public string MessageText;

        public MessageDialogView(string aMessageText, string aTitle, MessageBoxButton aShowButtons, MessageBoxImage aShowIcon)
        {
            InitializeComponent();
            MessageText = aMessageText;
            ShowButtons = aShowButtons;
            ShowIcon = aShowIcon;
            this.ResizeMode = ResizeMode.NoResize;
            TitleText = aTitle;
            ShowAppTitle = false;
            
            TextAndConfigControls = false;
            // Message text and captions are set in this handler; the constructor never touches the
            // named elements.
            this.Loaded += MessageDialogView_Loaded;
            ShowWindow = true;
        }

        private void InitializeUIBasedOnOptions()
        {
            // For YesNo the same two buttons are relabelled, so BtnOK stands for Yes and BtnCancel
            // for No in the click handlers. Any other value, such as YesNoCancel, leaves the
            // buttons as declared in XAML.
            switch (ShowButtons)
            {
                case MessageBoxButton.OK:
                    BtnOK.Content = GlobalHelper.CurrentLang.BtnOK;
                    // Hidden keeps the button's layout space, unlike Collapsed.
                    BtnCancel.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.OKCancel:
                    BtnOK.Content = GlobalHelper.CurrentLang.BtnOK;
                    BtnCancel.Content = GlobalHelper.CurrentLang.BtnCancel;
                    break;
                case MessageBoxButton.YesNo:
                    BtnOK.Content = GlobalHelper.CurrentLang.BtnYes;
                    BtnCancel.Content = GlobalHelper.CurrentLang.BtnNo;
                    break;
                default:
                    break;
            }
            // Only None, Question and Asterisk are handled; every other icon value leaves Img_Tip
            // unchanged.
            switch (ShowIcon)
            {
                case MessageBoxImage.None:
                    Img_Tip.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxImage.Question:
                    Img_Tip.ContentTemplate = GlobalHelper.CurrentTheme.GetImageTemplate("Warn32");
                    break;
                case MessageBoxImage.Asterisk:
                    Img_Tip.ContentTemplate = GlobalHelper.CurrentTheme.GetImageTemplate("Warn32");
                    break;
                default:
                    break;
            }
        }

        private void MessageDialogView_Loaded(object sender, RoutedEventArgs e)
        {
           Lbl_MessageText.Text = MessageText;
           InitializeUIBasedOnOptions();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Example: with YesNo this yields Yes, while with OK or OKCancel it yields OK.
            Result = ShowButtons == MessageBoxButton.YesNo?MessageBoxResult.Yes:MessageBoxResult.OK;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // With OK alone this handler cannot be reached, because the button is hidden.
            Result = ShowButtons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            this.Close();
        }
    }
}
