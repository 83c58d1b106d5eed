using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalveTec
{
    /// <summary>
    /// Start-light toast that SemaphoreManager shows over each race window. Its view is not in
    /// the project: it is the plainest working window, four lights that SetStep lights up
    /// (steps 1 to 3 red, step 4 green for the start).
    /// </summary>
    public class ToastSemaforoWindow : Window
    {
        private readonly Ellipse[] luces = new Ellipse[4];
        private readonly Border marco;

        public ToastSemaforoWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            Background = Brushes.Black;

            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
            for (int i = 0; i < luces.Length; i++)
            {
                luces[i] = new Ellipse { Width = 60, Height = 60, Margin = new Thickness(8), Stroke = Brushes.Gray, StrokeThickness = 2 };
                panel.Children.Add(luces[i]);
            }
            marco = new Border { BorderThickness = new Thickness(3), BorderBrush = Brushes.Black, Child = panel };
            Content = marco;
            SetStep(0);
        }

        // Coloca el toast sobre la ventana que lo pide. WPF refuses an owner that has not been
        // shown yet, so such a window becomes the owner once it loads.
        public void AttachTo(Window ventana)
        {
            if (new WindowInteropHelper(ventana).Handle != IntPtr.Zero)
            {
                Owner = ventana;
            }
            else
            {
                ventana.Loaded += (s, e) => Owner = ventana;
            }
        }

        // Solo el toast principal lleva el marco resaltado (es el que suena)
        public void SetIsPrimary(bool esPrincipal)
        {
            marco.BorderBrush = esPrincipal ? Brushes.Gold : Brushes.Black;
        }

        public void ShowSemaphore()
        {
            SetStep(0);
            Show();
        }

        public void HideSemaphore()
        {
            Hide();
        }

        public void CloseSemaphore()
        {
            Close();
        }

        public void CloseToast()
        {
            CloseSemaphore();
        }

        // Paso 0: apagado; pasos 1 a 3: luces rojas encendidas una a una; paso 4: verde, salida
        public void SetStep(int paso)
        {
            for (int i = 0; i < luces.Length; i++)
            {
                if (paso >= 4)
                {
                    luces[i].Fill = Brushes.LimeGreen;
                }
                else
                {
                    luces[i].Fill = i < paso ? Brushes.Red : Brushes.DimGray;
                }
            }
        }
    }
}
