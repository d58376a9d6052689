using System;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using ZenveRo.Function;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// The base of the view models: the feature they belong to, and the progress and messages
    /// they ask for, shown by the window bound to them (BaseView) or, with none, by GlobalHelper.CurrentDialog.
    /// </summary>
    internal class AppViewModel : ViewModelBase
    {
        public RibbonHelper.RibbonFeature Feature { get; set; }

        /// <summary>
        /// Each event is raised only when a handler is attached. With none, the progress calls do
        /// nothing, OnUpdateProgressAsync reports "not canceled", and the messages go to
        /// GlobalHelper.CurrentDialog.
        /// </summary>
        public event Func<ProgressArgs, Task> ShowProgressEvent;
        public event Func<Task<bool>> UpdateProgressEvent;
        public event Func<Task> CloseProgressEvent;
        public event Func<string, bool, object[], Task> ShowMessageEvent;
        // A delegate of its own rather than Func<..., MessageBoxButton, ...>, so the class loads where WPF is missing (tests under Mono).
        public delegate Task<bool> AgreeMessageHandler(string aTipID, bool aHasAnimate, MessageBoxButton aShowButtons, object[] args);

        public event AgreeMessageHandler ShowAgreeMessageEvent;

        public async Task OnShowProgressAsync(ProgressArgs aProgressArgs)
        {
            if (ShowProgressEvent != null)
            {
                await ShowProgressEvent(aProgressArgs);
            }
        }

        /// <summary>
        /// Moves the progress on; true when the user has canceled it.
        /// </summary>
        public async Task<bool> OnUpdateProgressAsync()
        {
            if (UpdateProgressEvent != null)
            {
                // True means the user canceled, and callers stop their loop on it.
                return await UpdateProgressEvent();
            }
            return false;
        }

        public async Task OnCloseProgress()
        {
            if (CloseProgressEvent != null)
            {
                await CloseProgressEvent();
            }
        }

        /// <summary>
        /// With no window handler, the tip is sent to GlobalHelper.CurrentDialog with null and an
        /// empty string in the places the dialog call takes before the animation flag.
        /// </summary>
        public async Task ShowMessageAsync(string aTipID, bool aHasAnimate = false, params object[] args)
        {
            if (ShowMessageEvent != null)
            {
                await ShowMessageEvent(aTipID, aHasAnimate, args);
                return;
            }
            await GlobalHelper.CurrentDialog.ShowMessage(aTipID, null, string.Empty, aHasAnimate, args);
        }

        /// <summary>
        /// Same fallback as ShowMessageAsync. YesNo is the default button set.
        /// </summary>
        public async Task<bool> ShowAgreeMessageAsync(string aTipID, bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo, params object[] args)
        {
            if (ShowAgreeMessageEvent != null)
            {
                return await ShowAgreeMessageEvent(aTipID, aHasAnimate, aShowButtons, args);
            }
            return await GlobalHelper.CurrentDialog.ShowAgreeMessage(aTipID, null, string.Empty, aHasAnimate, aShowButtons, args);
        }
    }

    internal class FeatureViewModel : AppViewModel
    {
    }
}
