/*
 * Draws a custom title bar whose buttons act on the window that hosts it. Close, drag and minimize
 * act on whichever window is active, while maximize always acts on the WndMain taken from the
 * service provider. The minimize and maximize buttons show only when the host is WndMain: the
 * constructor checks the active window, and the Loaded handler checks again against the real host.
 * Maximize is done by sizing the window to the monitor's working area, and isMaximized records
 * which state the next click restores.
 */
using SmartText.Common;
using SmartText.Views;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
namespace SmartText.User_Controls
{
    public partial class ucTitle : UserControl
    {
        /// <summary>
        /// Changed only by the maximize button. It starts false, so the first click fills the
        /// working area.
        /// </summary>
        private bool isMaximized = false;
        private double width, height, left, top;
        public bool IsMinimizeVisible { get; set; }
        public bool IsMaximizeVisible { get; set; }
        public Brush BackgroundColor { get; set; }
        /// <summary>
        /// These are plain properties that raise no change notice. Bindings see a new value only if
        /// it is set before binding or refreshed by hand, as the Loaded handler does.
        /// </summary>
        public bool IsCrossVisible { get; set; } = true;
        public ucTitle()
        {
            InitializeComponent();
            DataContext = this;
            Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            if (window is not null && window.GetType() == typeof(WndMain))
            {
                IsMinimizeVisible = IsMaximizeVisible = true;
                top = window.Top;
                left = window.Left;
                width = 1024;
                height = 640;
            }
            // Built inside WndMain's InitializeComponent, before it is active: test the host once loaded.
            Loaded += (s, e) =>
            {
                if (Window.GetWindow(this)?.GetType() != typeof(WndMain)) return;
                IsMinimizeVisible = IsMaximizeVisible = true;
                // Refreshed by hand because IsMinimizeVisible and IsMaximizeVisible raise no
                // change notice.
                btnMinimize.GetBindingExpression(VisibilityProperty)?.UpdateTarget();
                btnMaxamize.GetBindingExpression(VisibilityProperty)?.UpdateTarget();
            };
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Only the main window asks before closing, and answering Yes ends the whole
            // application. Any other active window simply closes.
            Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (window is not null)
            {
                if (window.GetType() == typeof(WndMain))
                {
                    string msg = "Are you sure you want to exit the application?";
                    var res = WpfMessageBox.Show("", msg, MessageBoxButton.YesNo, false);
                    if (res == MessageBoxResult.Yes)
                        System.Windows.Application.Current.Shutdown();
                }
                else
                    window.Close();
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    Window window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                    // DragMove throws when the button is no longer down, and window is null when
                    // no window is active. Both cases are caught, so the click is ignored.
                    window.DragMove();
                }
                catch (Exception) { }
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
                // Keeps a taskbar button so the minimized window can be restored from it.
                window.ShowInTaskbar = true;
            }
        }

        private void btnMaxamize_Click(object sender, RoutedEventArgs e)
        {
            var window = (WndMain)AppCommon.ServiceProvider.GetService(typeof(WndMain));
            if (window != null)
            {
                // Screen.FromHandle picks the monitor that holds most of the main window, so
                // maximizing follows the window across screens.
                var activeScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
                // Screen sizes are in pixels; the window's are in device-independent units.
                var dpi = VisualTreeHelper.GetDpi(window);

                if (isMaximized)
                {
                    // Restore to original size
                    window.WindowState = WindowState.Normal;
                    window.Width = 1024;
                    window.Height = 640;
                    window.WindowStartupLocation = WindowStartupLocation.Manual;

                    // Calculate center position
                    double screenWidth = activeScreen.Bounds.Width / dpi.DpiScaleX;
                    double screenHeight = activeScreen.Bounds.Height / dpi.DpiScaleY;
                    double windowWidth = window.Width;
                    double windowHeight = window.Height;

                    // Centers the window on the full screen bounds, not on the working area. For
                    // example, a 1920x1080 screen at the origin gives Left = (1920 - 1024) / 2 =
                    // 448 and Top = (1080 - 640) / 2 = 220.
                    window.Left = ((screenWidth - windowWidth) / 2) + activeScreen.Bounds.Left / dpi.DpiScaleX;
                    window.Top = ((screenHeight - windowHeight) / 2) + activeScreen.Bounds.Top / dpi.DpiScaleY;

                    isMaximized = false;
                }
                else
                {
                    // Set window to fit within screen bounds
                    var screenBounds = activeScreen.WorkingArea;
                    // Uses the working area rather than the full bounds, so the taskbar stays
                    // uncovered.
                    window.Left = screenBounds.Left / dpi.DpiScaleX;
                    window.Top = screenBounds.Top / dpi.DpiScaleY;
                    window.Width = screenBounds.Width / dpi.DpiScaleX;
                    window.Height = screenBounds.Height / dpi.DpiScaleY;

                    // Ensure it doesnt go over the screen
                    window.MaxWidth = screenBounds.Width / dpi.DpiScaleX;
                    // MaxWidth and MaxHeight stay set after a restore, so they keep limiting
                    // manual resizes to this screen's working area.
                    window.MaxHeight = screenBounds.Height / dpi.DpiScaleY;
                    isMaximized = true;
                }
            }
        }
    }
}
