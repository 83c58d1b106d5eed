using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Bluetooth;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Places dialogs next to the cell that opened them and fits windows to the monitor they are
    /// on.
    /// </summary>
    public static class MonitorHelper
    {
        public class MonitorPositionResult
        {
            public bool Success { get; set; }
            /// <summary>
            /// Monitor rectangle in device pixels.
            /// </summary>
            public ScreenBounds TargetResolution { get; set; } = new ScreenBounds();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        /// <summary>
        /// Opens the dialog just below the element, moved up or left when it would leave the
        /// work area.
        /// </summary>
        public static void PositionDialogSmart(FrameworkElement anchor, Window dialog)
        {
            try
            {
                var source = PresentationSource.FromVisual(anchor);
                if (source?.CompositionTarget == null)
                {
                    return;
                }
                Matrix toDip = source.CompositionTarget.TransformFromDevice;
                Point below = toDip.Transform(anchor.PointToScreen(new Point(0, anchor.ActualHeight)));
                Point above = toDip.Transform(anchor.PointToScreen(new Point(0, 0)));

                dialog.WindowStartupLocation = WindowStartupLocation.Manual;
                dialog.Left = below.X;
                dialog.Top = below.Y;
                // The dialog's size is known only once it is laid out, so it is kept inside the
                // work area then.
                dialog.Loaded += (s, e) =>
                {
                    Rect area = SystemParameters.WorkArea;
                    if (dialog.Top + dialog.ActualHeight > area.Bottom)
                    {
                        dialog.Top = Math.Max(area.Top, above.Y - dialog.ActualHeight);
                    }
                    if (dialog.Left + dialog.ActualWidth > area.Right)
                    {
                        dialog.Left = Math.Max(area.Left, area.Right - dialog.ActualWidth);
                    }
                };
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Height of the window's caption bar plus its top frame, in device-independent units.
        /// </summary>
        public static double DetectTitleBarHeight(Window window)
        {
            return SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight;
        }

        /// <summary>
        /// Moves the window to the work area of the monitor it is on, shifted by the offsets, and
        /// sizes it to fill that work area.
        /// </summary>
        public static async Task<MonitorPositionResult> PositionWindowOnMonitorAsync(Window window, double offsetX, double offsetY)
        {
            var result = new MonitorPositionResult();
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
                var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                if (!GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref info))
                {
                    return result;
                }
                result.TargetResolution = new ScreenBounds
                {
                    X = info.rcMonitor.Left,
                    Y = info.rcMonitor.Top,
                    Width = info.rcMonitor.Right - info.rcMonitor.Left,
                    Height = info.rcMonitor.Bottom - info.rcMonitor.Top
                };

                var source = PresentationSource.FromVisual(window);
                Matrix toDip = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
                Point topLeft = toDip.Transform(new Point(info.rcWork.Left, info.rcWork.Top));
                Point bottomRight = toDip.Transform(new Point(info.rcWork.Right, info.rcWork.Bottom));

                window.WindowState = WindowState.Normal;
                window.Left = topLeft.X + offsetX;
                window.Top = topLeft.Y + offsetY;
                window.Width = bottomRight.X - topLeft.X - offsetX;
                window.Height = bottomRight.Y - topLeft.Y - offsetY;

                // Lets the new size go through layout before the caller measures the window.
                await window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Loaded);
                result.Success = true;
            }
            catch (Exception)
            {
                result.Success = false;
            }
            return result;
        }
    }
}
