/*
 * Wraps a raw window handle as IWin32Window, so WinForms calls needing an owner window can take
 * it; the handle is stored and returned unchanged.
 */
using System;
using System.Windows.Forms;

namespace SFB {
    public class WindowWrapper : IWin32Window {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle) {
            _hwnd = handle;
        }

        public IntPtr Handle
            => _hwnd;
    }
}
