/*
 * Shows and edits a media playlist that is stored as indented JSON together with a music volume
 * and an effects volume. The constructor reads the file into an observable collection and binds
 * the list box to it. The add, remove, clear and Delete-key handlers change only that in-memory
 * collection and refresh the status line. Playlist changes are written only when Save_Click calls
 * SavePlaylist, which writes the items and both volumes and closes the window with a true dialog
 * result; Cancel closes it with false. A value converter at the end formats byte counts the same
 * way FormatFileSize does.
 */
using Microsoft.Win32;
using GalveTec.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace GalveTec.Views
{
    public partial class PlayListWindow : Window
    {
        /// <summary>
        /// Returns a new List copy on each read, so callers cannot add to or remove from the bound
        /// collection through it; the items inside are the same objects.
        /// </summary>
        public List<PlaylistItem> Playlist => _playlist.ToList();

        // The same file the player plays and the race window keeps its volumes in.
        private readonly string _appDataPath = GalveTec.Common.VarGlobal.PlaylistPath;

        /// <summary>
        /// LoadPlaylist replaces this collection rather than clearing it, so the list box must be
        /// bound after loading. Every other method changes this one instance in place, so the bound
        /// view follows each change.
        /// </summary>
        private ObservableCollection<PlaylistItem> _playlist = new ObservableCollection<PlaylistItem>();

        /// <summary>
        /// Lookups ignore case, so ".MP3" matches. The set also builds the open-dialog filter, so
        /// adding an extension here both offers it in the dialog and accepts it in
        /// IsAudioOrVideoFile.
        /// </summary>
        private readonly HashSet<string> _supportedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".mp3", ".wav", ".ogg", ".m4a", ".aac", ".flac",
            ".wma", ".mp2", ".mp1", ".mp4", ".avi", ".mkv"
        };

        // Properties for volume settings
        public int MusicVolume { get; private set; } = 50;
        /// <summary>
        /// Both volumes start at 50 and are set back to 50 whenever loading finds no file, no item
        /// list or an error. SetVolumes changes them and SavePlaylist persists them.
        /// </summary>
        public int FxsVolume { get; private set; } = 50;

        public PlayListWindow()
        {
            // Order matters here. LoadPlaylist writes SummaryText, so the XAML controls must exist
            // first, and it swaps in a new collection, so ItemsSource is assigned only afterwards.
            InitializeComponent();
            LoadPlaylist();
            PlaylistListBox.ItemsSource = _playlist;
            UpdateStatus();

            // Preview routing lets the window see Delete before the focused list box handles it.
            this.PreviewKeyDown += Window_PreviewKeyDown;
        }

        private void LoadPlaylist()
        {
            try
            {
                // Create directory if it doesn't exist
                string directory = Path.GetDirectoryName(_appDataPath);
                // GetDirectoryName can return null or empty for a root or a bare file name, so a
                // folder is created only when a real directory is named.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (File.Exists(_appDataPath))
                {
                    string jsonString = File.ReadAllText(_appDataPath);
                    // Deserialize uses default options, so property names must match case exactly.
                    // Malformed JSON throws and lands in the catch, while a file containing JSON
                    // null yields a null config.
                    var config = JsonSerializer.Deserialize<PlaylistConfig>(jsonString);

                    // Volumes are read only together with a non-null item list, so a file that
                    // holds volumes but no list falls back to 50/50.
                    if (config?.PlaylistItems != null)
                    {
                        _playlist = new ObservableCollection<PlaylistItem>(config.PlaylistItems);
                        SummaryText.Text = $"🎵 Playlist loaded: {_playlist.Count} file(s)";

                        // Assign volume settings
                        MusicVolume = config.MusicVolume;
                        FxsVolume = config.FxsVolume;
                    }
                    else
                    {
                        _playlist = new ObservableCollection<PlaylistItem>();
                        SummaryText.Text = "⚡ No playlist found - Ready for new tracks";
                        MusicVolume = 50;
                        FxsVolume = 50;
                    }
                }
                else
                {
                    _playlist = new ObservableCollection<PlaylistItem>();
                    SummaryText.Text = "⚡ Ready for new playlist";
                    MusicVolume = 50;
                    FxsVolume = 50;
                }
            }
            catch (Exception ex)
            {
                // On any read or parse failure the user is warned and the window starts from an
                // empty list with default volumes. The next save then overwrites the whole file
                // with that state.
                MessageBox.Show($"❌ Error loading playlist: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                _playlist = new ObservableCollection<PlaylistItem>();
                SummaryText.Text = "❌ Error loading playlist";
                MusicVolume = 50;
                FxsVolume = 50;
            }
        }

        private void SavePlaylist()
        {
            try
            {
                // Save with volume settings
                var config = new PlaylistConfig
                {
                    PlaylistItems = _playlist.ToList(),
                    LastModified = DateTime.Now,
                    MusicVolume = MusicVolume,
                    FxsVolume = FxsVolume
                };
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };
                string jsonString = JsonSerializer.Serialize(config, options);

                // Create directory if it doesn't exist
                string directory = Path.GetDirectoryName(_appDataPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // WriteAllText replaces the whole file, so the saved list is exactly the current
                // collection plus both volumes.
                File.WriteAllText(_appDataPath, jsonString);
                SummaryText.Text = $"💾 Saved {_playlist.Count} tracks - Music: {MusicVolume}% FXs: {FxsVolume}% - Modified: {DateTime.Now:HH:mm:ss}";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"❌ Error saving playlist: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Update volume settings
        public void SetVolumes(int musicVolume, int fxsVolume)
        {
            // No range check is applied. The values are stored as given and reach disk only on the
            // next SavePlaylist.
            MusicVolume = musicVolume;
            FxsVolume = fxsVolume;
        }

        /// <summary>
        /// Checks one path in this order: extension in the supported set, existence, non-zero
        /// length, then a trial open for formats outside the known-good list. Each failure shows
        /// its own message box, so adding several bad files shows one box per file.
        /// </summary>
        private bool IsAudioOrVideoFile(string filePath)
        {
            // A path without an extension gives an empty string, which fails the set check below.
            string extension = Path.GetExtension(filePath).ToLower();

            if (!_supportedExtensions.Contains(extension))
            {
                MessageBox.Show($"❌ Unsupported file type: {extension}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!File.Exists(filePath))
            {
                MessageBox.Show("❌ File not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Check file size
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Length == 0)
            {
                MessageBox.Show("❌ File is empty (0 bytes).", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Known working formats
            if (extension == ".wma" || extension == ".mp3" || extension == ".wav" || extension == ".m4a" ||
                extension == ".flac" || extension == ".ogg" || extension == ".aac")
            {
                return true;
            }

            // Test load other formats in background
            try
            {
                // Only .mp2, .mp1, .mp4, .avi and .mkv reach this point. The player is opened
                // muted, an empty delegate is invoked at Background priority on the current
                // dispatcher, then the player is stopped and closed. The method returns false here
                // only if one of these calls throws.
                var testPlayer = new MediaPlayer { Volume = 0 };
                testPlayer.Open(new Uri(filePath));
                Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Background);
                testPlayer.Stop();
                testPlayer.Close();
                return true;
            }
            catch
            {
                MessageBox.Show($"❌ Cannot play {Path.GetFileName(filePath)}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Handles each path on its own. A case-insensitive match on FullPath counts as a duplicate
        /// and is skipped before validation, so an already listed file produces no message box. For
        /// example, adding D:\Music\A.mp3 when d:\music\a.MP3 is already listed is skipped.
        /// </summary>
        private void AddFilesToPlaylist(string[] filePaths)
        {
            int addedCount = 0;
            int duplicateCount = 0;
            int unsupportedCount = 0;

            foreach (string filePath in filePaths)
            {
                // Check if already exists
                if (_playlist.Any(item => item.FullPath.Equals(filePath, StringComparison.OrdinalIgnoreCase)))
                {
                    duplicateCount++;
                    continue;
                }

                // Check if supported file
                if (!IsAudioOrVideoFile(filePath))
                {
                    unsupportedCount++;
                    continue;
                }

                // Add to playlist
                var fileInfo = new FileInfo(filePath);
                // DisplayName is the file name with its extension. FileSize is captured now and is
                // not refreshed if the file later changes on disk.
                var playlistItem = new PlaylistItem
                {
                    DisplayName = Path.GetFileName(filePath),
                    FullPath = filePath,
                    FileSize = fileInfo.Length,
                    DateAdded = DateTime.Now
                };

                _playlist.Add(playlistItem);
                addedCount++;
            }

            // Every processed path increments one of the three counters, so this refresh is
            // skipped only for an empty array.
            if (addedCount > 0 || duplicateCount > 0 || unsupportedCount > 0)
            {
                UpdateStatus();
            }
        }

        private void UpdateStatus()
        {
            // The text is rebuilt on each call, so it can run after any change. For example, 12
            // files with 3 selected reads "📊 12 file(s) • Selected: 3".
            StatusText.Text = $"📊 {_playlist.Count} file(s)";

            if (PlaylistListBox.SelectedItems.Count > 0)
            {
                StatusText.Text += $" • Selected: {PlaylistListBox.SelectedItems.Count}";
            }
        }

        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // The filter joins the extensions without their dots, giving a pattern such as
            // "*.mp3;*.wav;…" in the set's enumeration order. IsAudioOrVideoFile still rechecks
            // each returned path.
            var openFileDialog = new OpenFileDialog
            {
                Title = "🎵 Select Audio and Video Files",
                Filter = "🎵 Media Files|*." + string.Join(";*.", _supportedExtensions.Select(ext => ext.TrimStart('.'))),
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true
            };

            // ShowDialog returns a nullable bool, and only an explicit true adds the files, so
            // cancelling or closing the dialog does nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                AddFilesToPlaylist(openFileDialog.FileNames);
            }
        }

        private void RemoveSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing from _playlist also
            // changes SelectedItems, and enumerating that live collection while it changes would
            // fail.
            var selectedItems = PlaylistListBox.SelectedItems.Cast<PlaylistItem>().ToList();
            if (selectedItems.Any())
            {
                string message = $"🗑️ Remove {selectedItems.Count} selected file(s) from playlist?\n" +
                               $"This will not delete the files from disk.";

                if (MessageBox.Show(message, "Confirm Removal", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (var item in selectedItems)
                    {
                        _playlist.Remove(item);
                    }
                    UpdateStatus();
                }
            }
            else
            {
                MessageBox.Show("⚠️ Please select items to remove.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            // With an empty playlist the button does nothing, and no message is shown.
            if (_playlist.Any())
            {
                string message = $"⚠️ Clear all {_playlist.Count} tracks from playlist?\n" +
                                $"This cannot be undone and will not delete the files from disk.";

                if (MessageBox.Show(message, "Clear Playlist", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    _playlist.Clear();
                    UpdateStatus();
                }
            }
        }

        private void RemoveFile_Click(object sender, RoutedEventArgs e)
        {
            // Tag carries the row's item, so this removes exactly that item without confirmation
            // and regardless of the current selection.
            if (sender is Button button && button.Tag is PlaylistItem item)
            {
                _playlist.Remove(item);
                UpdateStatus();
            }
        }

        private void PlayFile_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = PlaylistListBox.SelectedItem as PlaylistItem;
            // With no selection, or when the file no longer exists, nothing happens and no message
            // is shown.
            if (selectedItem != null && File.Exists(selectedItem.FullPath))
            {
                try
                {
                    // Passing the path to explorer.exe opens the file with the program Windows
                    // associates with its type.
                    System.Diagnostics.Process.Start("explorer.exe", selectedItem.FullPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"❌ Error opening file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OpenInFolder_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = PlaylistListBox.SelectedItem as PlaylistItem;
            if (selectedItem != null && File.Exists(selectedItem.FullPath))
            {
                try
                {
                    // The quotes keep a path containing spaces as one argument, and /select opens
                    // the folder with the file highlighted.
                    string argument = $"/select,\"{selectedItem.FullPath}\"";
                    System.Diagnostics.Process.Start("explorer.exe", argument);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"❌ Error opening folder: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void FileProperties_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = PlaylistListBox.SelectedItem as PlaylistItem;
            if (selectedItem != null && File.Exists(selectedItem.FullPath))
            {
                try
                {
                    var fileInfo = new FileInfo(selectedItem.FullPath);
                    // Size and Modified are read from disk now, while Added comes from the stored
                    // item.
                    string properties = $"📄 File Properties\n\n" +
                                      $"Name: {selectedItem.DisplayName}\n" +
                                      $"Path: {selectedItem.FullPath}\n" +
                                      $"Size: {FormatFileSize(fileInfo.Length)}\n" +
                                      $"Added: {selectedItem.DateAdded:yyyy-MM-dd HH:mm:ss}\n" +
                                      $"Modified: {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm:ss}\n" +
                                      $"Extension: {fileInfo.Extension}";

                    MessageBox.Show(properties, "File Properties", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"❌ Error getting file properties: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Acts only when something is selected. Handled is set whether or not the user
            // confirms, so the key does not reach the list box either way.
            if (e.Key == Key.Delete && PlaylistListBox.SelectedItems.Count > 0)
            {
                var selectedItems = PlaylistListBox.SelectedItems.Cast<PlaylistItem>().ToList();
                string message = $"🗑️ Remove {selectedItems.Count} selected file(s) from playlist?";

                if (MessageBox.Show(message, "Confirm Removal", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (var item in selectedItems)
                    {
                        _playlist.Remove(item);
                    }
                    UpdateStatus();
                }
                e.Handled = true;
            }
        }

        private void PlaylistListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateStatus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SavePlaylist();
            // The playlist is saved before the window closes, and true is the value ShowDialog
            // returns to the opener.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving, so edits made since loading are discarded and the file keeps
            // its previous contents.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Divides by 1024 while the rounded quotient is at least 1, which means while the size is
        /// above 512, because Round(0.5) rounds to the even value 0. So 512 gives "512 B", 513
        /// gives "0.5 KB", 1536 gives "1.5 KB" and 0 gives "0 B"; the format keeps up to two
        /// decimals.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            decimal size = bytes;
            while (System.Math.Round(size / 1024) >= 1)
            {
                size = size / 1024;
                order++;
            }
            return $"{size:0.##} {sizes[order]}";
        }
    }
}

namespace Bluetooth
{
    /// <summary>
    /// Uses the same scaling as FormatFileSize. Only a boxed long is formatted, and any other
    /// value, including null or a boxed int, shows "0 B".
    /// </summary>
    public class FileSizeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is long bytes)
            {
                string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                int order = 0;
                decimal size = bytes;
                while (System.Math.Round(size / 1024) >= 1)
                {
                    size = size / 1024;
                    order++;
                }
                return $"{size:0.##} {sizes[order]}";
            }
            return "0 B";
        }

        /// <summary>
        /// Always throws, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
