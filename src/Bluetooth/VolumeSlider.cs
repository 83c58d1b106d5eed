using System;
using System.Windows.Controls;

namespace Bluetooth
{
    /// <summary>
    /// Volume control of the announcer dialog: a slider from 0 to 100 that reports whole values
    /// and raises ValueChanged with itself as the sender.
    /// </summary>
    public class VolumeSlider : UserControl
    {
        private readonly Slider slider = new Slider { Minimum = 0, Maximum = 100, TickFrequency = 1, IsSnapToTickEnabled = true };

        public event Action<object> ValueChanged;

        public VolumeSlider()
        {
            Content = slider;
            slider.ValueChanged += (s, e) => ValueChanged?.Invoke(this);
        }

        public int Value
        {
            get => (int)slider.Value;
            set => slider.Value = Math.Max(0, Math.Min(100, value));
        }
    }
}
