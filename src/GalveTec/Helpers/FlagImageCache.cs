/*
 * Keeps a process-wide map from each FlagStatus to its flag image, loaded once from application
 * resources and frozen. Initialize fills the path table first and then loads every image. GetImage
 * starts that loading on its first use, while GetPath only reads the path table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using GalveTec.Common;

namespace GalveTec.Helpers
{
    public static class FlagImageCache
    {
        /// <summary>
        /// A status whose image failed to load still has an entry here, holding null.
        /// </summary>
        private static Dictionary<Common.FlagStatus, BitmapImage> _cache = new Dictionary<Common.FlagStatus, BitmapImage>();
        private static Dictionary<Common.FlagStatus, string> _paths = new Dictionary<Common.FlagStatus, string>();
        private static bool _initialized = false;

        public static void Initialize()
        {
            // Once it has run, later calls return at once, even if some images failed to load, so
            // a failed image is never retried.
            if (_initialized) return;
            
            _paths.Clear();
            _paths[FlagStatus.Nada] = "/Images/flags/InicioCarrera.png";
            _paths[FlagStatus.Practices] = "/Images/flags/Practices.png";
            _paths[FlagStatus.Qualify] = "/Images/flags/Qualify.png";
            _paths[FlagStatus.QualifyOk] = "/Images/flags/QualifyOk.png";
            _paths[FlagStatus.PracticesRacing] = "/Images/flags/PracticesRacing.png";
            _paths[FlagStatus.QualifyRacing] = "/Images/flags/QualifyRacing.png";
            _paths[FlagStatus.Racing] = "/Images/flags/Racing.png";
            _paths[FlagStatus.Meta1] = "/Images/flags/Meta1.png";
            _paths[FlagStatus.Meta2] = "/Images/flags/Meta2.png";
            _paths[FlagStatus.Meta3] = "/Images/flags/Meta3.png";
            _paths[FlagStatus.Meta] = "/Images/flags/Meta.png";
            _paths[FlagStatus.PitLane] = "/Images/flags/PitLane.png";
            _paths[FlagStatus.JumpStart] = "/Images/flags/JumpStart.png";
            _paths[FlagStatus.Meta1Off] = "/Images/flags/Meta1Off.png";
            _paths[FlagStatus.Meta2Off] = "/Images/flags/Meta2Off.png";
            _paths[FlagStatus.Meta3Off] = "/Images/flags/Meta3Off.png";
            _paths[FlagStatus.MetaOff] = "/Images/flags/MetaOff.png";
            _paths[FlagStatus.JumpStartOff] = "/Images/flags/JumpStartOff.png";
            _paths[FlagStatus.RetiradoOff] = "/Images/flags/RetiradoOff.png";
            _paths[FlagStatus.MandoOff] = "/Images/flags/MandoOff.png";
            _paths[FlagStatus.Retirado] = "/Images/flags/Retirado.png";

            _cache.Clear();
            foreach (var kvp in _paths)
            {
                try
                {
                    // Each path is turned into a pack URI that is resolved against the
                    // application's own resources.
                    var img = new BitmapImage(new Uri($"pack://application:,,,{kvp.Value}", UriKind.Absolute));
                    // Freezing makes the bitmap read-only, which lets WPF share it across threads.
                    img.Freeze();
                    _cache[kvp.Key] = img;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error cargando imagen {kvp.Value}: {ex.Message}");
                    // The loop goes on after a failure, so one missing file does not stop the
                    // other images from loading.
                    _cache[kvp.Key] = null;
                }
            }
            
            _initialized = true;
        }

        public static BitmapImage GetImage(FlagStatus status)
        {
            if (!_initialized) Initialize();
            return _cache.TryGetValue(status, out var img) ? img : null;
        }

        public static string GetPath(FlagStatus status)
        {
            // Does not call Initialize: until it has run, the table is empty and every status gets
            // the InicioCarrera path, and after that any unmapped status gets the same default.
            return _paths.TryGetValue(status, out var path) ? path : "/Images/flags/InicioCarrera.png";
        }
    }
}
