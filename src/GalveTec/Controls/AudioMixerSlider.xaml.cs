using System.Windows;
using System.Windows.Controls;

namespace GalveTec.Controls
{
    /// <summary>
    /// Control de slider para el mezclador de audio
    /// </summary>
    public partial class AudioMixerSlider : UserControl
    {
        /// <summary>
        /// Loads the XAML markup, which defines no content, so the control renders nothing until
        /// children are added.
        /// </summary>
        public AudioMixerSlider()
        {
            InitializeComponent();
        }
    }
}
