using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace APO3GUI
{
    public sealed class AutoClosingMessageBox
    {
        #region const
        const int WM_CLOSE = 0x0010;
        #endregion

        #region DLL
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region public member functions
        /// <summary>
        /// The timer starts before Show, which blocks this thread until the box closes. The timeout
        /// therefore counts from just before the box appears, and the callback runs on a pool
        /// thread. The timer is disposed once the box has closed.
        /// </summary>
        AutoClosingMessageBox(string text, string caption, int timeout)
        {
            _caption = caption;
            _timeoutTimer = new System.Threading.Timer(OnTimerElapsed,
                null, timeout, System.Threading.Timeout.Infinite);
            MessageBox.Show(text, caption);
            _timeoutTimer.Dispose();
        }

        public static void Show(string text, string caption, int timeout)
        {
            new AutoClosingMessageBox(text, caption, timeout);
        }
        #endregion

        private void OnTimerElapsed(object state)
        {
            // The box is found by its caption. If the user has already closed it, the timer is
            // disposed and this does not run.
            IntPtr mbWnd = FindWindow(null, _caption);
            if (mbWnd != IntPtr.Zero)
                SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            _timeoutTimer.Dispose();
        }

        #region private member variables
        private System.Threading.Timer _timeoutTimer;
        private string _caption;
        #endregion
    }
}
