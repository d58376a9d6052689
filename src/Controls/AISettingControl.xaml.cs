/*
 * PasswordBox.Password cannot be data-bound, so the key is copied from AISettingViewModel into the
 * box on Loaded and back on each change. OK sets DialogResult to true, which closes the window.
 */
using System.Windows;
using ZenveRo.Function;
using ZenveRo.ViewModels;

namespace ZenveRo.Controls
{
    /// <summary>
    /// The AI settings, shown by AISettingViewModel.RunAISetting in a BaseView window.
    /// </summary>
    internal partial class AISettingControl : BaseControl
    {
        public AISettingControl()
        {
            InitializeComponent();
            Feature = RibbonHelper.RibbonFeature.BtnAIConfiguration;
            ConfigControls = false;
            this.Loaded += (sender, e) => AIKeyBox.Password = (DataContext as AISettingViewModel)?.AIKey ?? string.Empty;
        }

        private void AIKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is AISettingViewModel viewModel)
            {
                viewModel.AIKey = AIKeyBox.Password;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only on a window shown as a dialog; setting it closes that
            // window.
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
