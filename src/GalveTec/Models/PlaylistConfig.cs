/*
 * Holds playlist items plus music and effects volumes that default to 50; LastModified defaults to
 * the local time when the object is created.
 */
using System.Collections.Generic;
using System;

namespace GalveTec.Models
{
    public class PlaylistConfig
    {
        public List<PlaylistItem> PlaylistItems { get; set; } = new();
        public DateTime LastModified { get; set; } = DateTime.Now;
        public int MusicVolume { get; set; } = 50;
        public int FxsVolume { get; set; } = 50;
    }
}
