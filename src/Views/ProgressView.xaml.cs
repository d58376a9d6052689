/*
 * Shows a progress window driven by a ProgressArgs object. The Loaded handler sets up the cancel
 * button and either a ranged or an indeterminate bar. Callers then push updates through SetMessage
 * and SetProgress.
 */
using System.Windows;
using System.Windows.Controls;
using ZenveRo.Function;
using ZenveRo.ViewModels;

namespace ZenveRo.Views
{
    /// <summary>
    /// ProgressView.xaml 的交互逻辑
    /// </summary>
    partial class ProgressView : BaseView
    {
        public ProgressView(ProgressArgs aProgressArgs)
        {
            InitializeComponent();
            ProgressArgsData = aProgressArgs;
            this.ResizeMode = ResizeMode.NoResize;
            TitleText = aProgressArgs.Title;
            ShowAppTitle = false;
            this.Loaded += ProgressView_Loaded;
            ShowWindow = true;
        }

        private void ProgressView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsCloseButtonEnabled = false;
                Lbl_MessageText.Text = ProgressArgsData.TipProgressPreparing;
                BtnCancel.Visibility = ProgressArgsData.CanCancel?Visibility.Visible:Visibility.Hidden;
                // Marquee mode skips the range and only makes the bar indeterminate.
                if (!ProgressArgsData.IsMarquee)
                {
                    Prb_Progress.Minimum = ProgressArgsData.Minimum;
                    Prb_Progress.Maximum = ProgressArgsData.Maximum;
                }
                else Prb_Progress.IsIndeterminate = true;
            }
            catch { }

        }

        public void SetMessage(string aMessage)
        {
            Lbl_MessageText.Text = aMessage;
        }
        public void SetProgress(double aValue)
        {
            // WPF coerces the value into the Minimum to Maximum range set on load. While the bar
            // is indeterminate the value is not shown.
            Prb_Progress.Value = aValue;
        }

       

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // This only sets the flag on the shared ProgressArgs. Nothing here stops the work or
            // closes the window.
            this.ProgressArgsData.AlreadyCancel = true;
        }
    }
}
