/*
 * A secondary window that restores and saves its position through the Win32 window-placement API,
 * with a SecondWindowViewModel as its DataContext. At startup it applies a saved placement when
 * that placement carries the marker flag, and otherwise it opens maximized. On closing it reads
 * the current placement, sets the marker and hands it to the view model to store.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Dyno.UI.Helpers;
using Dyno.UI.Models;

namespace Dyno.UI
{
    public partial class SecondWindow : Window
    {
        /// <summary>
        /// These are Win32 showCmd values, used to turn a saved minimized state into a normal one.
        /// </summary>
        private const int SwShownormal = 1;
        private const int SwShowminimized = 2;

        public SecondWindow()
        {
            InitializeComponent();
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WindowPlacement lpwndpl);
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WindowPlacement lpwndpl);

        /// <summary>
        /// The native handle exists by this point, which SetWindowPlacement needs.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                var previousPlacement = (DataContext as SecondWindowViewModel).WindowPlacement;
                // OnClosing writes flags = 1, so any other value, including a default placement,
                // opens the window maximized. Any exception here is swallowed and the window keeps
                // its default state.
                if (previousPlacement.flags == 1)
                {
                    // Win32 requires length to hold the struct size. flags is cleared so the
                    // marker is not passed into the call.
                    previousPlacement.length = Marshal.SizeOf(typeof(WindowPlacement));
                    previousPlacement.flags = 0;
                    // Example: a window closed while minimized has showCmd 2, which becomes 1, so
                    // it reopens normal. Any other value is kept.
                    previousPlacement.showCmd = (previousPlacement.showCmd == SwShowminimized ? SwShownormal : previousPlacement.showCmd);
                    SetWindowPlacement(new WindowInteropHelper(this).Handle, ref previousPlacement);
                }
                else
                    WindowState = WindowState.Maximized;
            }
            catch (Exception)
            {
            }
        }

        public void RequestClose()
        {
            Dispatcher.Invoke(() => 
            {
                Close();
            });
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            WindowPlacement winPlacement;
            GetWindowPlacement(new WindowInteropHelper(this).Handle, out winPlacement);
            // This marker is what OnSourceInitialized checks before restoring the placement.
            winPlacement.flags = 1;
            var vm = DataContext as SecondWindowViewModel;
            vm.WindowPlacement = winPlacement;
            vm.StoreWindowPlacement();

        }

        private void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The hosted view is marked inactive before the window closes.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as SecondWindowViewModel).ActiveView as ViewModelBase).Active = false;
            Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Here to fix a problem with the window being shown behind the taskbar when maximized

            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

            // A maximized window gets an 8-unit border, and any other state gets none.
            if (WindowState == WindowState.Maximized)
            {
                BorderThickness = new Thickness(8);
            }
            else
            {
                BorderThickness = new Thickness(0);
            }
        }
    }
}
