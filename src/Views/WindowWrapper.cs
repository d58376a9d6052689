/*
 * Wraps a raw window handle as a Windows Forms IWin32Window so it can be passed to Windows Forms
 * APIs.
 */
using System;
using System.Windows;

namespace ZenveRo.Views
{
    internal class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private readonly IntPtr handle;

        public WindowWrapper(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }
    }
}
