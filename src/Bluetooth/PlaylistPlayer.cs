/*
 * Plays a list of media files, loaded from a JSON config, through a WPF MediaPlayer, tracking a
 * current index plus playing and paused flags and raising events as they change. The constructor
 * wires the player callbacks, loads the list and warms up the first file. Play, Next and Previous
 * all go through PlayCurrent, which either resumes a paused track or opens the selected one.
 * Missing or failing files go to SkipTrack, which counts consecutive skips so that a list of only
 * bad files gives up after one pass instead of cycling forever.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using GalveTec.Models;

namespace Bluetooth
{
    public class PlaylistPlayer : IDisposable
    {
        private readonly MediaPlayer _player;

        private readonly DispatcherTimer _timer;

        private List<PlaylistItem> _playlist = new List<PlaylistItem>();

        /// <summary>
        /// -1 means no track is selected, so CurrentTrackIndex, which is one-based, reads 0.
        /// </summary>
        private int _currentIndex = -1;

        /// <summary>
        /// Stays true while paused; IsPlaying combines it with _isPaused.
        /// </summary>
        private bool _isPlaying;

        private readonly string _configPath;

        private bool _autoAdvance = true;

        /// <summary>
        /// Kept as a 0 to 1 fraction, the scale MediaPlayer.Volume uses, while the Volume property
        /// exposes 0 to 100.
        /// </summary>
        private double _volume = 0.5;

        private bool _isPaused;

        /// <summary>
        /// Counts consecutive skipped tracks; a successful open or a resume resets it.
        /// </summary>
        private int _skippedTracks;

        public event EventHandler<string>? TrackChanged;

        public event EventHandler? PlaylistEnded;

        public event EventHandler? PlaybackStarted;

        public event EventHandler? PlaybackStopped;

        public event EventHandler? PlaybackPaused;

        public event EventHandler? PlaybackResumed;

        public bool IsPaused => _isPaused;

        public bool IsPlaying
        {
            get
            {
                if (_isPlaying)
                {
                    return !_isPaused;
                }
                return false;
            }
        }

        public string CurrentTrack
        {
            get
            {
                if (_currentIndex >= 0 && _currentIndex < _playlist.Count)
                {
                    return _playlist[_currentIndex].DisplayName;
                }
                return "Not Playing";
            }
        }

        public int TrackCount => _playlist.Count;

        public int CurrentTrackIndex => _currentIndex + 1;

        public double Volume
        {
            get
            {
                return _volume * 100.0;
            }
            set
            {
                // Clamps before scaling: 150 becomes 100 and then 1.0, and -5 becomes 0.
                double num = Math.Max(0.0, Math.Min(100.0, value));
                _volume = num / 100.0;
                _player.Volume = _volume;
            }
        }

        public PlaylistPlayer()
        {
            _player = new MediaPlayer();
            // The playlist saved by PlayListWindow.
            _configPath = GalveTec.Common.VarGlobal.PlaylistPath;
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1.0)
            };
            _timer.Tick += OnTimerTick;
            _player.MediaEnded += OnMediaEnded;
            _player.MediaFailed += OnMediaFailed;
            _player.MediaOpened += OnMediaOpened;
            LoadPlaylist();
            PreloadFirstTrack();
        }

        /// <summary>
        /// Opens the first file muted, plays it briefly, then pauses and rewinds it, so it sits
        /// loaded at position zero; any exception is swallowed.
        /// </summary>
        private void PreloadFirstTrack()
        {
            if (_playlist.Any() && File.Exists(_playlist[0].FullPath))
            {
                // Captured here because the player must be used on the thread that created it, and
                // the delayed work below runs on a pool thread before switching back.
                Dispatcher currentDispatcher = Dispatcher.CurrentDispatcher;
                Task.Run(async delegate
                {
                    await Task.Delay(100);
                    await currentDispatcher.InvokeAsync(async delegate
                    {
                        try
                        {
                            _player.Volume = 0.0;
                            _player.Open(new Uri(_playlist[0].FullPath));
                            await Task.Delay(80);
                            _player.Play();
                            await Task.Delay(80);
                            _player.Pause();
                            _player.Position = TimeSpan.Zero;
                            _player.Volume = _volume;
                        }
                        catch
                        {
                        }
                    });
                });
            }
        }

        private void OnTimerTick(object? sender, EventArgs e)
        {
        }

        private void OnMediaOpened(object? sender, EventArgs e)
        {
            // Resetting the count on a successful open lets a later run of bad files get a full
            // pass.
            _skippedTracks = 0;
        }

        private void OnMediaEnded(object? sender, EventArgs e)
        {
            // Invoke blocks until the handler finishes, so state changes stay on the UI
            // dispatcher.
            Application.Current.Dispatcher.Invoke(HandleMediaEnded);
        }

        private void OnMediaFailed(object? sender, ExceptionEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(HandleMediaFailed);
        }

        /// <summary>
        /// If the file is missing, the current list is kept; unreadable or malformed JSON, or a
        /// null result, leaves an empty list.
        /// </summary>
        public void LoadPlaylist()
        {
            try
            {
                if (File.Exists(_configPath))
                {
                    _playlist = JsonSerializer.Deserialize<PlaylistConfig>(File.ReadAllText(_configPath))?.PlaylistItems ?? new List<PlaylistItem>();
                }
            }
            catch (Exception)
            {
                _playlist = new List<PlaylistItem>();
            }
        }

        public void PlayCurrent()
        {
            if (_playlist.Count == 0)
            {
                return;
            }
            // An index of -1 (nothing played yet, or after Stop) or one past the end starts again
            // at the first track.
            if (_currentIndex >= _playlist.Count || _currentIndex < 0)
            {
                _currentIndex = 0;
            }
            try
            {
                PlaylistItem playlistItem = _playlist[_currentIndex];
                if (File.Exists(playlistItem.FullPath))
                {
                    // Resumes without reopening. Next and Previous clear _isPaused first, so this
                    // path is taken only when Play follows Pause.
                    if (_isPaused)
                    {
                        _player.Play();
                        _isPaused = false;
                        _isPlaying = true;
                        _skippedTracks = 0;
                        PlaybackResumed?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    // Muting across Open and Play avoids sound at the old volume setting before
                    // the stored volume is applied.
                    _player.Volume = 0.0;
                    _player.Open(new Uri(playlistItem.FullPath));
                    _player.Play();
                    _player.Volume = _volume;
                    _isPlaying = true;
                    _isPaused = false;
                    TrackChanged?.Invoke(this, playlistItem.DisplayName);
                    PlaybackStarted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // This can recurse through Next back into PlayCurrent. With three missing
                    // files, the skip count goes 1 and calls Next, then 2 and calls Next, then 3,
                    // which reaches the count, resets to 0 and stops.
                    SkipTrack();
                }
            }
            catch (Exception)
            {
                SkipTrack();
            }
        }

        private void SkipTrack()
        {
            // The pre-increment means the limit is hit after as many skips as there are tracks.
            if (++_skippedTracks >= _playlist.Count)
            {
                _skippedTracks = 0;
                return;
            }
            Next();
        }

        public void Pause()
        {
            // Does nothing unless a track is playing and not already paused.
            if (_isPlaying && !_isPaused)
            {
                _player.Pause();
                _isPaused = true;
                PlaybackPaused?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Play()
        {
            PlayCurrent();
        }

        public void Stop()
        {
            if (_isPlaying || _isPaused)
            {
                _player.Pause();
                _player.Position = TimeSpan.Zero;
                _isPlaying = false;
                _isPaused = false;
                // Returning to -1 makes the next Play start from the first track.
                _currentIndex = -1;
                PlaybackStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Next()
        {
            if (_playlist.Count == 0)
            {
                return;
            }
            _currentIndex++;
            // Wraps forward: with three tracks, index 2 becomes 3 and then 0.
            if (_currentIndex >= _playlist.Count)
            {
                _currentIndex = 0;
            }
            // Clearing the pause flag makes PlayCurrent open the new track instead of resuming the
            // old one.
            _isPaused = false;
            PlayCurrent();
        }

        public void Previous()
        {
            if (_playlist.Count == 0)
            {
                return;
            }
            _currentIndex--;
            // Wraps backward: index 0 becomes -1 and then Count - 1.
            if (_currentIndex < 0)
            {
                _currentIndex = _playlist.Count - 1;
            }
            _isPaused = false;
            PlayCurrent();
        }

        public void SetAutoAdvance(bool enabled)
        {
            _autoAdvance = enabled;
        }

        /// <summary>
        /// Stops and closes the player and stops the timer.
        /// </summary>
        public void Dispose()
        {
            _player?.Stop();
            _player?.Close();
            _timer?.Stop();
        }

        private void HandleMediaEnded()
        {
            // With auto-advance on, the last track wraps to the first. With it off, playback stops
            // and PlaylistEnded is raised only at the last track; earlier tracks still advance.
            if (_autoAdvance)
            {
                Next();
            }
            else if (_currentIndex >= _playlist.Count - 1)
            {
                Stop();
                PlaylistEnded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Next();
            }
        }

        /// <summary>
        /// A track that fails to open counts as a skip and moves on to the next one.
        /// </summary>
        private void HandleMediaFailed()
        {
            SkipTrack();
        }
    }
}
