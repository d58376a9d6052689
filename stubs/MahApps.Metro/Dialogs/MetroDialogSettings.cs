// Stand-in for the outside library MahApps.Metro: dialog settings and results.
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
    }

    public enum MessageDialogResult
    {
        Canceled,
        Negative,
        Affirmative,
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        /// <summary>Kept for the callers; the stand-in's dialogs are not animated.</summary>
        public bool AnimateShow { get; set; } = true;
        /// <summary>Kept for the callers; the stand-in's dialogs are not animated.</summary>
        public bool AnimateHide { get; set; } = true;
        public MessageDialogResult DefaultButtonFocus { get; set; } = MessageDialogResult.Affirmative;
    }
}
