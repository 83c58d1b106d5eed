using System;

namespace GalveTec.Models
{
    public class PlaylistItem
    {
        public string DisplayName { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public long FileSize { get; set; }
        public DateTime DateAdded { get; set; }
    }
}
