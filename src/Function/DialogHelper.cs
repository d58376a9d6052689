/*
 * Shows a modal message or a yes/no question in one of two ways. When a parent window is given, a
 * MahApps Metro dialog opens inside that window, using button captions from the current language.
 * When no parent is given, a standalone MessageDialogView opens, with the language's default title
 * if none was passed. The ID-based methods first turn a tip ID plus arguments into text through
 * the current language, then pass that text to the matching Text method.
 */
using ZenveRo.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Threading.Tasks;
using System.Windows;

namespace ZenveRo.Function
{
    internal class DialogHelper
    {
        /// <summary>
        /// Formats aTipID with args through the current language, then shows the result. It calls
        /// ShowMessageText on GlobalHelper.CurrentDialog rather than on this instance.
        /// </summary>
        public async Task ShowMessage(string aTipID, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false, params object[] args)
        {
            aTipID = GlobalHelper.CurrentLang.FormatText(aTipID, args);
            await GlobalHelper.CurrentDialog.ShowMessageText(aTipID, aParentWindow, aTitleText, aHasAnimate);
        }

        public async Task ShowMessageText(string aTipText, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false)
        {
            // Trailing ASCII and full-width colons are stripped from the title, so a label such as
            // "Name:" reads as "Name". An empty title is left untouched.
            if (!string.IsNullOrEmpty(aTitleText))
            {
                aTitleText = aTitleText.TrimEnd(':', '：');
            }
            if (aParentWindow != null)
            {
                // The `as` cast gives null when the parent is not a MetroWindow. The Metro dialog
                // shows a single button, captioned with the language's OK text, and animates only
                // when aHasAnimate is set.
                MetroWindow metroWindow = aParentWindow as MetroWindow;
                MetroDialogSettings metroDialogSettings = new MetroDialogSettings();
                metroDialogSettings.AffirmativeButtonText = GlobalHelper.CurrentLang.BtnOK;
                metroDialogSettings.AnimateShow = aHasAnimate;
                metroDialogSettings.AnimateHide = aHasAnimate;
                await DialogManager.ShowMessageAsync(metroWindow, aTitleText, aTipText, MessageDialogStyle.Affirmative, metroDialogSettings);
            }
            else
            {
                // Only this fallback path replaces an empty title with the language's default
                // title. On the Metro path an empty title stays empty. ShowDialog blocks until the
                // window closes.
                aTitleText = (string.IsNullOrEmpty(aTitleText) ? GlobalHelper.CurrentLang.JalbetorAITitle : aTitleText);
                MessageDialogView messageDialogView = new MessageDialogView(aTipText, aTitleText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                messageDialogView.ShowDialog();
            }
        }

        /// <summary>
        /// Formats the tip ID like ShowMessage does and returns the inner task directly without
        /// awaiting it. The answer is true when the user accepts.
        /// </summary>
        public Task<bool> ShowAgreeMessage(string aTipID, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo, params object[] args)
        {
            aTipID = GlobalHelper.CurrentLang.FormatText(aTipID, args);
            return this.ShowAgreeMessageText(aTipID, aParentWindow, aTitleText, aHasAnimate, aShowButtons);
        }

        public async Task<bool> ShowAgreeMessageText(string aTipText, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo)
        {
            if (!string.IsNullOrEmpty(aTitleText))
            {
                aTitleText = aTitleText.TrimEnd(':', '：');
            }
            if (aParentWindow != null)
            {
                MetroWindow metroWindow = aParentWindow as MetroWindow;
                MetroDialogSettings metroDialogSettings = new MetroDialogSettings();
                // OKCancel gives OK/Cancel captions, and every other button value gives Yes/No.
                // The Metro dialog always has exactly two buttons, whatever aShowButtons asks for.
                metroDialogSettings.AffirmativeButtonText = ((aShowButtons == MessageBoxButton.OKCancel) ? GlobalHelper.CurrentLang.BtnOK : GlobalHelper.CurrentLang.BtnYes);
                metroDialogSettings.NegativeButtonText = ((aShowButtons == MessageBoxButton.OKCancel) ? GlobalHelper.CurrentLang.BtnCancel : GlobalHelper.CurrentLang.BtnNo);
                metroDialogSettings.DefaultButtonFocus = MessageDialogResult.Affirmative;
                metroDialogSettings.AnimateShow = aHasAnimate;
                metroDialogSettings.AnimateHide = aHasAnimate;
                // Any result other than Affirmative counts as a refusal.
                return await DialogManager.ShowMessageAsync(metroWindow, aTitleText, aTipText, MessageDialogStyle.AffirmativeAndNegative, metroDialogSettings) == MessageDialogResult.Affirmative;
            }
            aTitleText = (string.IsNullOrEmpty(aTitleText) ? GlobalHelper.CurrentLang.JalbetorAITitle : aTitleText);
            MessageDialogView messageDialogView = new MessageDialogView(aTipText, aTitleText, aShowButtons, MessageBoxImage.Question);
            messageDialogView.ShowDialog();
            // In the standalone view, OK and Yes both count as agreement. No, Cancel and None all
            // give false.
            return messageDialogView.Result == MessageBoxResult.OK || messageDialogView.Result == MessageBoxResult.Yes;
        }
    }
}
