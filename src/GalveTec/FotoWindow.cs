/*
 * Describes one probed camera index; ToString combines its name and index into the display text.
 */
namespace GalveTec
{
    public partial class FotoWindow
    {
        public class CameraInfo
        {
            public int Index { get; set; }
            public string Name { get; set; } = string.Empty;
            public string Resolution { get; set; } = string.Empty;
            public bool IsAvailable { get; set; }
            public override string ToString()
            {
                return $"{Name} (ID: {Index})";
            }
        }
    }
}
