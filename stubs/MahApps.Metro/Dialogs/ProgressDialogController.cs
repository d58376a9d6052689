// Stand-in for the outside library MahApps.Metro: ProgressDialogController, driving a progress window.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Drives the progress window DialogManager.ShowProgressAsync opened: message, progress, cancel.
    /// The window closes only through CloseAsync (or with its owner); the user's cancel raises Canceled.
    /// May be called from any thread.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly Window _window;
        private readonly Window _owner;
        private readonly bool _ownerWasEnabled;
        private readonly bool _isCancelable;
        private readonly TextBlock _message;
        private readonly ProgressBar _progress;
        private readonly Button _cancel;
        private bool _closeAllowed;
        private bool _closed;

        /// <summary>
        /// Unlike MahApps, where the progress dialog is an overlay inside the owning MetroWindow,
        /// this shows a separate window and disables the owner while it is open.
        /// </summary>
        internal ProgressDialogController(Window window, Window owner, string message, bool isCancelable, string cancelText)
        {
            _window = window;
            _owner = window.Owner != null ? owner : null;
            _isCancelable = isCancelable;

            _message = new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap };
            _progress = new ProgressBar { Height = 10, Minimum = 0, Maximum = 100, Margin = new Thickness(0, 12, 0, 0) };
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(_message);
            panel.Children.Add(_progress);
            if (isCancelable)
            {
                _cancel = DialogManager.CreateButton(cancelText);
                _cancel.HorizontalAlignment = HorizontalAlignment.Right;
                _cancel.Margin = new Thickness(0, 16, 0, 0);
                _cancel.Click += (s, e) => Cancel();
                panel.Children.Add(_cancel);
            }
            _window.Content = panel;
            _window.Closing += Window_Closing;
            _window.Closed += (s, e) => _closed = true;

            if (_owner != null)
            {
                _ownerWasEnabled = _owner.IsEnabled;
                _owner.IsEnabled = false;
                _owner.Closing += Owner_Closing;
            }
            _window.Show();
        }

        public event EventHandler Canceled;

        public double Minimum
        {
            get { return _window.Dispatcher.Invoke(() => _progress.Minimum); }
            set { _window.Dispatcher.Invoke(() => _progress.Minimum = value); }
        }

        public double Maximum
        {
            get { return _window.Dispatcher.Invoke(() => _progress.Maximum); }
            set { _window.Dispatcher.Invoke(() => _progress.Maximum = value); }
        }

        public void SetMessage(string message)
        {
            _window.Dispatcher.Invoke(() => _message.Text = message ?? string.Empty);
        }

        public void SetProgress(double value)
        {
            _window.Dispatcher.Invoke(() =>
            {
                _progress.IsIndeterminate = false;
                _progress.Value = value;
            });
        }

        public void SetIndeterminate()
        {
            _window.Dispatcher.Invoke(() => _progress.IsIndeterminate = true);
        }

        /// <summary>
        /// The window is closed synchronously on its dispatcher and a finished task is returned,
        /// whereas MahApps returns a task that completes once the dialog has been hidden.
        /// </summary>
        public Task CloseAsync()
        {
            _window.Dispatcher.Invoke(() =>
            {
                if (_closed)
                {
                    return;
                }
                _closeAllowed = true;
                if (_owner != null)
                {
                    _owner.Closing -= Owner_Closing;
                    _owner.IsEnabled = _ownerWasEnabled;
                }
                _window.Close();
                if (_owner != null && _owner.IsVisible)
                {
                    _owner.Activate();
                }
            });
            return Task.FromResult(0);
        }

        private void Cancel()
        {
            if (_cancel != null)
            {
                _cancel.IsEnabled = false;
            }
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_closeAllowed)
            {
                return;
            }
            // The user tried to close the window: that is a cancel when cancelable, otherwise refused.
            e.Cancel = true;
            if (_isCancelable && _cancel.IsEnabled)
            {
                Cancel();
            }
        }

        private void Owner_Closing(object sender, CancelEventArgs e)
        {
            // Closing the owner takes this window with it.
            _closeAllowed = true;
        }
    }
}
