/*
 * Code-behind for the main window. It restores the window position saved on the previous close
 * through the Win32 placement calls, stores the current placement back into the view model when
 * closing, and forwards key presses to the view model. When the view model enables ShowFPS, it
 * counts rendered frames and, once a second, publishes the count and the measured interval as the
 * Fps and FpsTimer dependency properties. The remaining handlers minimize the window, shut down
 * the application, and set the border for the maximized state.
 */
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

namespace Dyno.UI;

public partial class MainWindow : Window
{
    /// <summary>
    /// Frames counted since the last timer tick; incremented on the UI thread by each rendering
    /// callback and reset on the same thread when the tick is marshalled through the Dispatcher.
    /// </summary>
    public int _counter = 0;
    public MainWindow()
    {
        this.InitializeComponent();

        this.Loaded += MainWindow_Loaded;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        
        try
        {
            // If DataContext is not a MainWindowViewModel, the next line throws and the empty
            // catch leaves the window in its default state, neither restored nor maximized.
            var mainWindowViewModel = DataContext as MainWindowViewModel;
            WindowPlacement previousPlacement = mainWindowViewModel.WindowPlacement;

            // A flags value of 1 is what OnClosing writes, so it marks a placement saved on a
            // previous close; any other value, such as a default struct, maximizes the window
            // instead.
            if (previousPlacement.flags == 1)
            {
                // Follow the previous
                previousPlacement.length = Marshal.SizeOf(typeof(WindowPlacement));
                // flags is reset to zero before the call because 1 is only the saved marker;
                // length was set just above to the struct size, as SetWindowPlacement expects.
                previousPlacement.flags = 0;
                // A placement saved while minimized (2) is restored as normal (1) so the window
                // does not reopen minimized; other show states are kept.
                previousPlacement.showCmd = previousPlacement.showCmd == SwShowminimized ? SwShownormal : previousPlacement.showCmd;
                SetWindowPlacement(new WindowInteropHelper(this).Handle, ref previousPlacement);
            }
            else
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
        }
        catch { }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        base.OnClosing(e);
        // Reads the placement while the window handle is still valid and marks it with flags 1 so
        // the next OnSourceInitialized restores it.
        GetWindowPlacement(new WindowInteropHelper(this).Handle, out WindowPlacement newPlacement);
        newPlacement.flags = 1;
        var mainWindowViewModel = DataContext as MainWindowViewModel;
        mainWindowViewModel.WindowPlacement = newPlacement;
        mainWindowViewModel.StoreWindowPlacement();
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var mainWindowViewModel = DataContext as MainWindowViewModel;

        if (mainWindowViewModel == null)
        {
            return;
        }

        // The timer is created only when ShowFPS is set, so Fps and FpsTimer stay at 0 otherwise.
        if (mainWindowViewModel.ShowFPS)
        {
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            System.Timers.Timer timer = new System.Timers.Timer(1000);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }
    }

    private void CompositionTarget_Rendering(object sender, EventArgs e)
    {
        _counter += 1;
    }

    DateTime _previousDateTime = System.DateTime.Now;
    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the dependency
            // properties must be set through the Dispatcher. The count is reset there too, on the
            // UI thread that counts the frames.
            Dispatcher.Invoke(new System.Action(() =>
            {
                Fps = _counter;
                _counter = 0;
                DateTime now = DateTime.Now;

                // Example: 58 frames rendered and 1004 ms since the last tick give Fps 58 and
                // FpsTimer 1004; FpsTimer shows the actual interval because timer ticks are not
                // exactly 1000 ms apart.
                FpsTimer = (int)((now - _previousDateTime).TotalMilliseconds);
                
                _previousDateTime = now;
            }));
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Default 0; within this class only the timer callback writes it.
    /// </summary>
    public static readonly DependencyProperty FpsProperty =
                    DependencyProperty.Register("Fps", typeof(int), typeof(MainWindow), new PropertyMetadata(0));

    public int Fps
    {
        get { return (int)GetValue(FpsProperty); }
        set { SetValue(FpsProperty, value); }
    }

    public static readonly DependencyProperty FpsTimerProperty =
                       DependencyProperty.Register("FpsTimer", typeof(int), typeof(MainWindow), new PropertyMetadata(0));

    public int FpsTimer
    {
        get { return (int)GetValue(FpsTimerProperty); }
        set { SetValue(FpsTimerProperty, value); }
    }
    private void minimizeButton_Click(object sender, RoutedEventArgs e)
    {
        WindowState = System.Windows.WindowState.Minimized;
    }
    private void closeButton_Click(object sender, RoutedEventArgs e)
    {
        // Shuts down the whole application rather than closing only this window.
        App.Current.Shutdown();
    }
    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // MaxHeight is reset to the primary screen's maximized height on every size change; when
        // maximized the window gets an 8-unit border, otherwise none.
        MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        if (WindowState == WindowState.Maximized)
        {
            BorderThickness = new Thickness(8);
        }
        else
        {
            BorderThickness = new Thickness(0);
        }
    }

    private void mainWindow_KeyDown(object sender, KeyEventArgs e)
    {
        var mainWindowViewModel = DataContext as MainWindowViewModel;

        if (mainWindowViewModel == null)
        {
            return;
        }

        // Modifiers are compared with ==, so each flag is true only when that single modifier is
        // held; Ctrl+Shift, for example, leaves all three false.
        PressedKeys pressedKeys = new PressedKeys
        {
            CtrlActive = Keyboard.Modifiers == ModifierKeys.Control,
            AltActive = Keyboard.Modifiers == ModifierKeys.Alt,
            ShiftActive = Keyboard.Modifiers == ModifierKeys.Shift,
            Key = e.Key.ToString()
        };

        mainWindowViewModel.OnKeyPressed(pressedKeys);
    }

    //WindowPlacement
    [DllImport("user32.dll")]
    private static extern bool SetWindowPlacement(IntPtr hWnd,
      [In] ref WindowPlacement lpwndpl);

    [DllImport("user32.dll")]
    private static extern bool GetWindowPlacement(IntPtr hWnd,
     out WindowPlacement lpwndpl);
    /// <summary>
    /// Win32 show-command values used to map a minimized saved state to normal.
    /// </summary>
    private const int SwShownormal = 1;
    private const int SwShowminimized = 2;
}
