/*
 * Runs the race screen. The constructor loads the remote, car, driver and team catalogs into
 * lookup tables and builds the view model around a playlist player. It then applies the saved
 * voice settings and hooks the Bluetooth track notifications, the music player and the
 * chronometer. Work that needs the laid-out window waits for Loaded: config files, sound effects,
 * start lights and the standings board. The chronometer's events are forwarded to the board's
 * mirrored copy. A race's statistics are created at lights out, grow by one record per lap and are
 * written once at the end. OnWindowClosed detaches the handlers that reach objects outliving the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using GalveTec.Common;
using GalveTec.Controls;
using GalveTec.Helpers;
using GalveTec.Models;
using GalveTec.ViewModels;
using GalveTec.Views;
using Bluetooth;
using Localization;
using PlayListWindow = GalveTec.Views.PlayListWindow;

namespace GalveTec
{
    public partial class Carreras : Window
    {
        /// <summary>
        /// Determina si estamos en modo Conteo de Vueltas o Carrera Continua.
        /// </summary>
        private bool _conteoVueltasActivo => raceState == LinkStatus.ConteoVueltas;

        /// <summary>
        /// Rows of the standings list. ResizeRowsToWindow divides the list height by their count,
        /// and StopAllFlashing and SaveRaceStatistics walk them by slot (PosMem).
        /// </summary>
        private readonly ObservableCollection<GalveTec.Models.PosicionPistaModel> positions = new ObservableCollection<GalveTec.Models.PosicionPistaModel>();
        /// <summary>
        /// Filled by LoadCatalogs and keyed by slot; GetRemote and GetRemoteAndCar read it. It
        /// stays empty if loading failed.
        /// </summary>
        private Dictionary<int, GalveTec.Models.Mando> remotesByPosMem = new Dictionary<int, GalveTec.Models.Mando>();
        /// <summary>
        /// Keyed by slot like the remotes. RecordLap takes the driver and team ids of a lap from
        /// the car found here.
        /// </summary>
        private Dictionary<int, GalveTec.Models.Coche> carsByPosMem = new Dictionary<int, GalveTec.Models.Coche>();
        /// <summary>
        /// Keyed by driver Id. GetDriver never returns an entry stored under Id 0, because it
        /// treats 0 as unassigned.
        /// </summary>
        private Dictionary<int, GalveTec.Models.Piloto> driversById = new Dictionary<int, GalveTec.Models.Piloto>();
        /// <summary>
        /// Keyed by team Id, with the same rule for Id 0 as the drivers.
        /// </summary>
        private Dictionary<int, GalveTec.Models.Escuderia> teamsById = new Dictionary<int, GalveTec.Models.Escuderia>();

        /// <summary>
        /// One flashing timer per slot. StopSlotFlashing stops a timer and removes its entry, so a
        /// slot never keeps a stopped timer here.
        /// </summary>
        private Dictionary<int, DispatcherTimer> flashTimers = new Dictionary<int, DispatcherTimer>();

        private int fixedLapTarget;
        private bool hasResults = false;
        private int countdownSeconds = 0;
        private bool awardsWindowShown = false;

        private Dictionary<int, double> lapAverages = new Dictionary<int, double>();
        private const int LapSignalCode = 126;

        /// <summary>
        /// Set on Loaded by LoadPitlaneConfig, with out-of-range values replaced. If loading
        /// throws, a freshly constructed model is used instead.
        /// </summary>
        private ConfigPitlaneModel pitlaneConfig;

        private Dictionary<int, DateTime> pitEntryTimes = new Dictionary<int, DateTime>();
        private Dictionary<int, bool> carsInPitLane = new Dictionary<int, bool>();

        private bool lastCarCommandSent = false;

        private int lastHandledSecond = -1;
        private bool isTickRunning = false;

        private Dictionary<int, int> lapCounts = new Dictionary<int, int>();
        private MediaPlayer fxPlayer;
        private string fxFilePath;
        private EstadisticasCarrera raceStatistics;
        /// <summary>
        /// Null until StartRaceStatistics runs. RecordLap stamps every lap with it, so laps of one
        /// race share this id.
        /// </summary>
        private string currentRaceId = null;
        private Dictionary<int, DateTime> lastSeenTimes;
        private bool isVoiceEnabled = false;

        private int lastPlayerId = -1;
        /// <summary>
        /// The defaults here are replaced during construction by LoadVoiceConfig.
        /// ApplyVoiceSettings and PickDefaultVoice may then rewrite VoiceName and save the file.
        /// </summary>
        private VoiceConfig voiceConfig = new VoiceConfig();

        /// <summary>
        /// The steps run in a fixed order. The store must be set before the catalogs are read, and
        /// the view model must exist before InitializeConfigs writes its locutor knob.
        /// ApplyVoiceSettings swallows exceptions, so a wrong order would fail silently.
        /// </summary>
        public Carreras(BluetoothConnection connection, DataFileStore dataStore)
        {
            // Named controls exist only after InitializeComponent, and every later line that
            // touches the text boxes, chronometer or buttons relies on that.
            this.InitializeComponent();
            this.bluetoothLink = connection;
            this.carService = dataStore;
            // Reads carService, so it must follow the assignment just above.
            this.LoadCatalogs();

            // 3. INICIALIZAR VIEWMODEL
            this.musicPlayer = new PlaylistPlayer();
            // The view model wraps the same player whose playback events SubscribeEvents hooks, so
            // button state and playback stay in step.
            this.raceViewModel = new GalveTec.ViewModels.CarreraViewModel(this.musicPlayer);
            base.DataContext = this.raceViewModel;

            // Runs on the UI thread. WaitForVoices inside it can block the window's creation for
            // about two seconds (20 polls of 100 ms) when no voices are listed yet.
            this.InitializeConfigs();
            this.InitializeFlags();
            this.UpdatePitLaneButtons();
            this.InitializeStatistics();
            // 4. Inicializar Controles Visuales
            this.lapsTextBox.Text = StringTable.CachedString15();
            this.hoursTextBox.Text = StringTable.CachedString15();
            this.minutesTextBox.Text = StringTable.CachedString15();
            this.secondsTextBox.Text = StringTable.CachedString15();
            this.millisTextBox.Text = StringTable.CachedString15();

            // This chronometer is the primary, clickable one. Its events drive the board's copy
            // through the handlers hooked in SubscribeEvents.
            this.chronometer.EsEspejo = false;
            this.chronometer.PermiteClick = true;
            this.ApplyChronometerTime();

            // 6. Eventos
            this.SubscribeEvents();

            // The connection can be null here; SubscribeEvents checks it too before using it.
            if (this.bluetoothLink != null)
                this.bluetoothLink.ProgresoCola += this.OnProgressChanged;

            // Sets the process-wide state to the race listing mode while this window is in use.
            GalveTec.Common.EstadoGlobal.EstadoActual = GalveTec.Common.EstadoAT.ModoCarreraListado;

            this.raceViewModel.CambiarModoCarrera(StringTable.CachedString16());

            // The starting layout: all four race buttons on, while the main buttons, the borders
            // and the chronometer stay off.
            this.SetRaceButtonsEnabled(true, true, true, true);
            this.SetMainButtonsEnabled(false, false, false);
            this.SetBorderEnabled(false, false, false);
            this.chronometer.IsEnabled = false;
            InvokeUiRefresh();
            DispatchFirstUpdate();

            // Work that needs real sizes or the window handle waits for Loaded. ResizeRowsToWindow
            // does nothing while ActualHeight is still zero.
            this.Loaded += OnWindowLoaded;

            // Closing saves the knobs while the window still exists. Closed then detaches handlers
            // and disposes the player.
            this.Closing += OnWindowClosing;
            this.Closed += OnWindowClosed;
        }

        private readonly BluetoothConnection bluetoothLink;
        private readonly DataFileStore carService;
        private readonly ViewModels.CarreraViewModel raceViewModel;
        private PlaylistPlayer musicPlayer;
        private RequirementStatus positionCondition = new RequirementStatus { Nombre = StringTable.CachedString13() };
        private RequirementStatus timeCondition = new RequirementStatus { Nombre = StringTable.CachedString14() };
        private PlayListWindow playListWindow = null; // Renderiza la lista de reproduccion
        // Control de estado de banderas
        private FlagStatus currentFlag;
        private FlagStatus lastFlag;

        private bool isRaceActive = false;
        private bool isPracticeMode = false;
        private bool isQualifyMode;
        private bool isRaceMode = false;
        private bool pitLaneActive = false;
        private TableroPosiciones boardWindow = null;
        private bool isBoardVisible = false;
        private bool isLoaded = false;
        private HwndSource hwndSource;
        private LinkStatus raceState;

        /// <summary>
        /// The steps run in order inside one try. If any step throws, the remaining steps are
        /// skipped and a message box is shown, while steps already done stay in effect. The board
        /// window may stay null, so its toast is shown only when it exists.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FlagImageCache.Initialize();
                this.EnsureTrackLength();
                // The chronometer refreshes every 25 ms.
                this.chronometer.IntervaloActualizacionMs = 25d;
                PropertyInfo property = this.chronometer.GetType().GetProperty(StringTable.CachedString17());
                if (property != null)
                {
                    property.GetValue(this.chronometer);
                }
                this.LoadPitlaneConfig();
                this.LoadCompetenciaConfig();
                this.PreloadVoiceNames();
                this.LoadPlaylistVolumes();
                this.LoadVolumeKnob();
                this.HookWindowMessages();
                this.LoadFxPlayer();
                this.raceViewModel.EstablecerPista(VarGlobal.PistaNombre);
                SemaphoreManager semaphoreManager = SemaphoreManager.Instance;
                // The start-light events are hooked before the toast is first shown on this
                // window.
                this.SubscribeSemaforoEvents(semaphoreManager);
                semaphoreManager.ShowToast(this, true);
                this.EnsureStandingsWindow();
                if (this.boardWindow != null)
                {
                    semaphoreManager.ShowToast(this.boardWindow, false);
                }
                // Rows get their height only once the list has laid out; these handlers and the
                // call below cover both the first layout and later resizes.
                this.positionsList.Loaded += this.OnItemsLoaded;
                this.positionsList.SizeChanged += this.OnItemsSizeChanged;
                this.ResizeRowsToWindow();
                this.SizeChanged += this.OnWindowSizeChanged;
                // The reset button, which builds the starting grid, starts disabled.
                this.BtnReset.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // The error text is a fixed prefix followed by the exception message.
                MessageBox.Show(StringTable.CachedString18() + ex.Message, StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Row heights are a share of the list's height, so width-only changes are ignored.
        /// </summary>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                this.ResizeRowsToWindow();
            }
        }

        /// <summary>
        /// The effect file lives in a fixed subfolder of the application directory. The player
        /// starts at volume 0. If the file is missing or opening it throws, fxFilePath stays null
        /// and PlayFx does nothing.
        /// </summary>
        private void LoadFxPlayer()
        {
            try
            {
                string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.CachedString20()), StringTable.CachedString21());
                this.fxPlayer = new MediaPlayer();
                this.fxPlayer.Volume = 0d;
                if (File.Exists(path))
                {
                    this.fxFilePath = path;
                    this.fxPlayer.Open(new Uri(this.fxFilePath, UriKind.Absolute));
                }
                else
                {
                    this.fxFilePath = null;
                }
            }
            catch (Exception)
            {
                this.fxFilePath = null;
            }
        }

        /// <summary>
        /// Returns quietly when there is no player or no effect file, and any playback error is
        /// swallowed.
        /// </summary>
        private void PlayFx()
        {
            if (this.fxPlayer == null)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(this.fxFilePath))
                {
                    return;
                }
                // The FX knob runs on a 0–100 scale and MediaPlayer volume on 0–1, so a knob at 75
                // plays at 0.75.
                this.fxPlayer.Volume = this.raceViewModel.KnobFxsValue / 100d;
                // Stopping and rewinding first makes a repeated effect start again from the
                // beginning instead of being ignored while it is still playing.
                this.fxPlayer.Stop();
                this.fxPlayer.Position = TimeSpan.Zero;
                this.fxPlayer.Play();
            }
            catch (Exception)
            {
            }
        }

        private void OnItemsLoaded(object sender, RoutedEventArgs e)
        {
            this.ResizeRowsToWindow();
        }

        private void OnItemsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                this.ResizeRowsToWindow();
            }
        }

        /// <summary>
        /// Hooks the window to the display, the track link, the music player, the chronometer and
        /// the input boxes. OnWindowClosed removes the display and Bluetooth handlers again. The
        /// link's progress event is hooked separately in the constructor.
        /// </summary>
        private void SubscribeEvents()
        {
            // OnWindowClosed removes this with a new delegate for the same method, which works
            // because delegates compare by target and method.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(this.OnScreenChanged);
            if (this.bluetoothLink != null)
            {
                this.bluetoothLink.NotificacionPistaApagado += this.OnCarSwitchedOff;
                this.bluetoothLink.NotificacionPistaPresento += this.RefreshCarSensorByPosition;
                this.bluetoothLink.NotificacionPistaVUEL += this.OnCarSensorReceived;
                this.bluetoothLink.NotificacionGASO_OK += this.OnGasoOk;
                this.bluetoothLink.NotificacionREDU_OK += this.OnReduOk;
                this.bluetoothLink.NotificacionFRENO_OK += this.OnFrenoOk;
                this.bluetoothLink.NotificacionSTOP_OK += this.OnStopOkRetireCar;
            }
            this.musicPlayer.PlaybackStarted += this.OnPlaybackStarted;
            this.musicPlayer.PlaybackStopped += this.OnPlaybackStopped;
            this.musicPlayer.PlaybackPaused += this.OnPlaybackPaused;
            this.musicPlayer.PlaybackResumed += this.OnPlaybackResumed;
            this.musicPlayer.TrackChanged += this.OnTrackChanged;
            // These five chronometer events are forwarded to the standings board, which mirrors
            // this chronometer.
            this.chronometer.ChangeDireccionConteo += this.OnCountDirectionChanged;
            this.chronometer.ChangeTimeCronometro += this.OnChronometerTimeChanged;
            this.chronometer.StopCronometro += this.OnChronometerStopped;
            this.chronometer.EndCronometro += this.OnChronometerEnded;
            this.chronometer.ResetCronometro += this.OnChronometerReset;
            this.RegisterTextBoxHandlers();
            this.RegisterTextChangedHandlers();
            // The starting grid and the start have no click handler of their own.
            this.BtnReset.Click += (s, e) => this.PrepareStartingGrid();
            this.BtnStart.Click += (s, e) => this.StartRace();
        }

        /// <summary>
        /// Progress comes from the link's send queue. Dispatcher.Invoke runs UpdateRange on the UI
        /// thread and waits for it. Any failure, such as the dispatcher having shut down, is
        /// swallowed.
        /// </summary>
        private void OnProgressChanged(int current, int total)
        {
            try
            {
                base.Dispatcher.Invoke(new Action(() => this.UpdateRange(current, total)));
            }
            catch (Exception)
            {
            }
        }

        private void LoadCatalogs()
        {
            try
            {
                // A null list from the store becomes empty, so the filters below never run on
                // null.
                List<Mando> mandos = this.carService.GetMandos() ?? new List<Mando>();
                List<Coche> coches = this.carService.GetCoches() ?? new List<Coche>();
                List<Piloto> pilotos = this.carService.GetPilotos() ?? new List<Piloto>();
                List<Escuderia> escuderias = this.carService.GetEscuderias() ?? new List<Escuderia>();
                // ToDictionary throws on a duplicate key. The catch below then leaves all four
                // lookups empty rather than partly filled.
                // Remotes and cars are looked up by their slot (PosMem), drivers and teams by Id;
                // slot 0 means unassigned.
                this.remotesByPosMem = mandos.Where(m => m != null && m.PosMem > 0).ToDictionary(m => m.PosMem, m => m);
                this.carsByPosMem = coches.Where(c => c != null && c.PosMem > 0).ToDictionary(c => c.PosMem, c => c);
                // A driver stored with Id 0 is kept here but can never be returned by GetDriver.
                this.driversById = pilotos.Where(p => p != null).ToDictionary(p => p.Id, p => p);
                this.teamsById = escuderias.Where(e => e != null).ToDictionary(e => e.Id, e => e);
            }
            catch (Exception)
            {
                this.remotesByPosMem = new Dictionary<int, Mando>();
                this.carsByPosMem = new Dictionary<int, Coche>();
                this.driversById = new Dictionary<int, Piloto>();
                this.teamsById = new Dictionary<int, Escuderia>();
            }
        }

        /// <summary>
        /// Slot 0 and unknown slots both give null, since TryGetValue leaves the default when the
        /// key is missing.
        /// </summary>
        private Mando GetRemote(int id)
        {
            if (id == 0)
            {
                return null;
            }
            Mando mando;
            this.remotesByPosMem.TryGetValue(id, out mando);
            return mando;
        }

        private Coche GetCar(int id)
        {
            if (id == 0)
            {
                return null;
            }
            Coche coche;
            this.carsByPosMem.TryGetValue(id, out coche);
            return coche;
        }

        /// <summary>
        /// Looks both tables up by the same slot. Either half can be null on its own, for example a
        /// remote without a car.
        /// </summary>
        private (Mando, Coche) GetRemoteAndCar(int id)
        {
            if (id == 0)
            {
                return (null, null);
            }
            Mando mando;
            this.remotesByPosMem.TryGetValue(id, out mando);
            Coche coche;
            this.carsByPosMem.TryGetValue(id, out coche);
            return (mando, coche);
        }

        /// <summary>
        /// Id 0 and unknown ids both give null.
        /// </summary>
        private Piloto GetDriver(int id)
        {
            if (id == 0)
            {
                return null;
            }
            Piloto piloto;
            this.driversById.TryGetValue(id, out piloto);
            return piloto;
        }

        /// <summary>
        /// Id 0 and unknown ids both give null.
        /// </summary>
        private Escuderia GetTeam(int id)
        {
            if (id == 0)
            {
                return null;
            }
            Escuderia escuderia;
            this.teamsById.TryGetValue(id, out escuderia);
            return escuderia;
        }

        /// <summary>
        /// The order matters. The file is read first, then the voice list is given time to fill,
        /// because ApplyVoiceSettings and its helpers pick from that list.
        /// </summary>
        private void InitializeConfigs()
        {
            try
            {
                this.LoadVoiceConfig();
                this.WaitForVoices();
                this.ApplyVoiceSettings();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the folder if needed. A missing file gives enabled, volume 50 and rate 0, and
        /// writes those values out. A file holding JSON null gives a VoiceConfig with the class's
        /// own defaults. Unreadable or malformed JSON gives the 50/0 defaults without saving them.
        /// </summary>
        private void LoadVoiceConfig()
        {
            try
            {
                string directory = Path.GetDirectoryName(VarGlobal.VoiceConfigPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                if (File.Exists(VarGlobal.VoiceConfigPath))
                {
                    string json = File.ReadAllText(VarGlobal.VoiceConfigPath);
                    this.voiceConfig = JsonSerializer.Deserialize<VoiceConfig>(json) ?? new VoiceConfig();
                }
                else
                {
                    this.voiceConfig = new VoiceConfig { IsEnabled = true, Volume = 50, Rate = 0 };
                    this.SaveVoiceConfig();
                }
            }
            catch (Exception)
            {
                this.voiceConfig = new VoiceConfig { IsEnabled = true, Volume = 50, Rate = 0 };
            }
        }

        /// <summary>
        /// Requests the voice names once and discards the result. Any failure, including reaching
        /// the synthesizer, is ignored.
        /// </summary>
        private void PreloadVoiceNames()
        {
            try
            {
                VoiceSynth synth = VoiceSynth.Instance;
                if (synth != null)
                {
                    try
                    {
                        synth.GetVoiceNames(false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Polls at most 20 times, 100 ms apart, and stops as soon as AllVoices holds any voice. It
        /// blocks the calling thread, which is the UI thread during construction.
        /// </summary>
        private void WaitForVoices()
        {
            try
            {
                VoiceSynth synth = VoiceSynth.Instance;
                if (synth != null)
                {
                    for (int attempt = 0; synth.AllVoices.Count == 0 && attempt < 20; attempt++)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With a saved name, nothing is selected when it matches the first listed voice, ignoring
        /// case. Otherwise an exact match is selected, and failing that FindVoiceMatch picks a
        /// substitute, which is selected and saved. With no saved name, PickDefaultVoice chooses
        /// one.
        /// </summary>
        private void ApplyVoiceSettings()
        {
            try
            {
                VoiceSynth synth = VoiceSynth.Instance;
                if (synth == null)
                {
                    return;
                }
                synth.IsEnabled = this.voiceConfig.IsEnabled;
                synth.SetVolume(this.voiceConfig.Volume);
                synth.SetRate(this.voiceConfig.Rate);
                // The locutor knob shows the saved volume, even when the voice selection below
                // fails.
                this.raceViewModel.KnobLocutorValue = this.voiceConfig.Volume;
                if (!string.IsNullOrEmpty(this.voiceConfig.VoiceName))
                {
                    if (!string.Equals(this.GetDefaultVoice(synth), this.voiceConfig.VoiceName, StringComparison.OrdinalIgnoreCase) && !this.TrySelectVoice(synth, this.voiceConfig.VoiceName))
                    {
                        string match = this.FindVoiceMatch(synth, this.voiceConfig.VoiceName);
                        if (!string.IsNullOrEmpty(match))
                        {
                            synth.SelectVoice(match);
                            // The substitute replaces the stored name, so the next start finds it
                            // directly.
                            this.voiceConfig.VoiceName = match;
                            this.SaveVoiceConfig();
                        }
                    }
                }
                else
                {
                    this.PickDefaultVoice(synth);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives the first name of the non-full list, or an empty string when the list is empty or
        /// the call throws.
        /// </summary>
        private string GetDefaultVoice(VoiceSynth synth)
        {
            try
            {
                return synth.GetVoiceNames(false).FirstOrDefault() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Compares case-insensitively against the full list but selects the name as given. It
        /// gives false on no match or on any error.
        /// </summary>
        private bool TrySelectVoice(VoiceSynth synth, string voiceName)
        {
            try
            {
                if (synth.GetVoiceNames(true).Any(v => string.Equals(v, voiceName, StringComparison.OrdinalIgnoreCase)))
                {
                    synth.SelectVoice(voiceName);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// If the wanted name holds either marker text, the first marked voice is chosen.
        /// Otherwise, or when no voice is marked, the first listed voice is used. For example, a
        /// marked wanted name with no marked voices installed yields voices[0]. An empty list or an
        /// error yields an empty string, so the caller selects nothing.
        /// </summary>
        private string FindVoiceMatch(VoiceSynth synth, string voiceName)
        {
            try
            {
                string[] voices = synth.GetVoiceNames(true);
                if (voices.Length == 0)
                {
                    return string.Empty;
                }
                if (voiceName.Contains(StringTable.CachedString22()) || voiceName.Contains(StringTable.CachedString23()))
                {
                    string candidate = voices.FirstOrDefault(this.IsMarkedVoice);
                    if (!string.IsNullOrEmpty(candidate))
                    {
                        return candidate;
                    }
                }
                return voices[0];
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A voice whose name holds either marker text; FindVoiceMatch and PickDefaultVoice prefer it.
        /// </summary>
        private bool IsMarkedVoice(string voice)
        {
            return voice.Contains(StringTable.CachedString22()) || voice.Contains(StringTable.CachedString23());
        }

        /// <summary>
        /// Prefers the first marked voice and falls back to the first voice, then saves the choice.
        /// An empty list leaves both the synthesizer and the config untouched.
        /// </summary>
        private void PickDefaultVoice(VoiceSynth synth)
        {
            try
            {
                string[] voices = synth.GetVoiceNames(false);
                if (voices.Length != 0)
                {
                    string preferred = voices.FirstOrDefault(this.IsMarkedVoice);
                    if (!string.IsNullOrEmpty(preferred))
                    {
                        synth.SelectVoice(preferred);
                        this.voiceConfig.VoiceName = preferred;
                    }
                    else
                    {
                        synth.SelectVoice(voices[0]);
                        this.voiceConfig.VoiceName = voices[0];
                    }
                    this.SaveVoiceConfig();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stamps LastModified before writing. Relaxed escaping keeps accented and other non-ASCII
        /// characters readable in the file. The folder is not created here; LoadVoiceConfig does
        /// that first.
        /// </summary>
        private void SaveVoiceConfig()
        {
            try
            {
                if (this.voiceConfig == null)
                {
                    return;
                }
                this.voiceConfig.LastModified = DateTime.Now;
                JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                string json = JsonSerializer.Serialize(this.voiceConfig, options);
                File.WriteAllText(VarGlobal.VoiceConfigPath, json);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Values outside their range are replaced. Fuel laps outside 1–100 become 3, tyre laps
        /// outside 1–100 become 5, and a speed outside (0, 150] km/h becomes 8. For example, a
        /// saved fuel value of 0 loads as 3. If Cargar throws, a new model is used without these
        /// checks.
        /// </summary>
        private void LoadPitlaneConfig()
        {
            try
            {
                this.pitlaneConfig = ConfigPitlaneModel.Cargar();
                if (this.pitlaneConfig.VueltasPromedioGasolina <= 0 || this.pitlaneConfig.VueltasPromedioGasolina > 100)
                {
                    this.pitlaneConfig.VueltasPromedioGasolina = 3;
                }
                if (this.pitlaneConfig.VueltasPromedioNeumaticos <= 0 || this.pitlaneConfig.VueltasPromedioNeumaticos > 100)
                {
                    this.pitlaneConfig.VueltasPromedioNeumaticos = 5;
                }
                if (this.pitlaneConfig.VelocidadPromedioKmh <= 0 || this.pitlaneConfig.VelocidadPromedioKmh > 150)
                {
                    this.pitlaneConfig.VelocidadPromedioKmh = 8;
                }
                this.UpdatePitlaneMetrics();
            }
            catch (Exception)
            {
                this.pitlaneConfig = new ConfigPitlaneModel();
            }
        }

        private void UpdatePitlaneMetrics()
        {
            try
            {
                if (this.pitlaneConfig == null)
                {
                    return;
                }
                Math.Ceiling(100d / this.pitlaneConfig.VueltasPromedioGasolina);
                Math.Ceiling(100d / this.pitlaneConfig.VueltasPromedioNeumaticos);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the pit lane settings and then calls ReleasePitConfig. If Cargar throws, the
        /// assignment never happens and the previous config stays.
        /// </summary>
        private void ReloadPitlaneConfig()
        {
            try
            {
                this.pitlaneConfig = ConfigPitlaneModel.Cargar();
                this.ReleasePitConfig();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Three cases fall back to ResetInputs: no file, a file holding JSON null, and any read or
        /// parse error. The folder is created first so a later save can write there.
        /// </summary>
        private void LoadCompetenciaConfig()
        {
            try
            {
                string directory = Path.GetDirectoryName(VarGlobal.CompetenciaConfigPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                if (File.Exists(VarGlobal.CompetenciaConfigPath))
                {
                    CompetenciaConfig config = JsonSerializer.Deserialize<CompetenciaConfig>(File.ReadAllText(VarGlobal.CompetenciaConfigPath));
                    if (config != null)
                    {
                        this.ApplyCompetenciaConfig(config);
                    }
                    else
                    {
                        this.DispatchInitialState();
                    }
                }
                else
                {
                    this.DispatchInitialState();
                }
            }
            catch (Exception)
            {
                this.DispatchInitialState();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs ApplyConfig on the UI thread and waits. Called from the UI
        /// thread, it runs at once.
        /// </summary>
        private void ApplyCompetenciaConfig(CompetenciaConfig config)
        {
            base.Dispatcher.Invoke(new Action(() => this.ApplyConfig(config)));
        }

        /// <summary>
        /// The image name depends on pitLaneActive and is wrapped in a fixed prefix and suffix to
        /// form a relative URI. The method does nothing when the button's content is not an Image,
        /// and load errors are swallowed.
        /// </summary>
        private void UpdateToggleImage()
        {
            try
            {
                Image image = this.PitLaneButton.Content as Image;
                if (image != null)
                {
                    string imageName = this.pitLaneActive ? StringTable.CachedString26() : StringTable.CachedString25();
                    image.Source = new BitmapImage(new Uri(StringTable.CachedString27() + imageName + StringTable.CachedString28(), UriKind.Relative));
                }
            }
            catch (Exception)
            {
            }
        }

        private void DispatchInitialState()
        {
            base.Dispatcher.Invoke(new Action(this.ResetInputs));
        }

        /// <summary>
        /// All five boxes are read with ParseLapCount, time parts included. The values are saved as
        /// parsed, without range checks, next to the pit lane switch.
        /// </summary>
        private void SaveCompetenciaConfig()
        {
            try
            {
                int laps = this.ParseLapCount(this.lapsTextBox);
                int hours = this.ParseLapCount(this.hoursTextBox);
                int minutes = this.ParseLapCount(this.minutesTextBox);
                int seconds = this.ParseLapCount(this.secondsTextBox);
                int millis = this.ParseLapCount(this.millisTextBox);
                CompetenciaConfig config = new CompetenciaConfig();
                config.PitlaneOnOff = this.pitLaneActive;
                config.NumeroDeVueltas = laps;
                config.Horas = hours;
                config.Minutos = minutes;
                config.Segundos = seconds;
                config.Milisegundos = millis;
                config.LastModified = DateTime.Now;
                JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                string json = JsonSerializer.Serialize(config, options);
                string directory = Path.GetDirectoryName(VarGlobal.CompetenciaConfigPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(VarGlobal.CompetenciaConfigPath, json);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the voice file a second time on Loaded and overwrites the knob that
        /// ApplyVoiceSettings set. A missing or unreadable file leaves the knob as it was.
        /// </summary>
        private void LoadVolumeKnob()
        {
            try
            {
                if (File.Exists(VarGlobal.VoiceConfigPath))
                {
                    VoiceConfig config = JsonSerializer.Deserialize<VoiceConfig>(File.ReadAllText(VarGlobal.VoiceConfigPath));
                    if (config != null)
                    {
                        this.raceViewModel.KnobLocutorValue = config.Volume;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the music and FX knobs from the playlist file. PlayFx later scales its volume
        /// from the FX knob.
        /// </summary>
        private void LoadPlaylistVolumes()
        {
            try
            {
                if (File.Exists(VarGlobal.PlaylistPath))
                {
                    PlaylistConfig config = JsonSerializer.Deserialize<PlaylistConfig>(File.ReadAllText(VarGlobal.PlaylistPath));
                    if (config != null)
                    {
                        this.raceViewModel.KnobMusicaValue = config.MusicVolume;
                        this.raceViewModel.KnobFxsValue = config.FxsVolume;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A read-modify-write of the file, so fields other than Volume and LastModified keep their
        /// stored values. It starts from the file, not from voiceConfig.
        /// </summary>
        private void SaveVoiceVolume()
        {
            try
            {
                VoiceConfig config;
                if (File.Exists(VarGlobal.VoiceConfigPath))
                {
                    config = JsonSerializer.Deserialize<VoiceConfig>(File.ReadAllText(VarGlobal.VoiceConfigPath)) ?? new VoiceConfig();
                }
                else
                {
                    config = new VoiceConfig();
                }
                config.Volume = this.raceViewModel.KnobLocutorValue;
                config.LastModified = DateTime.Now;
                JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                string json = JsonSerializer.Serialize(config, options);
                File.WriteAllText(VarGlobal.VoiceConfigPath, json);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both flags start at Nada, so the first real flag always differs from the previous one.
        /// </summary>
        private void InitializeFlags()
        {
            currentFlag = FlagStatus.Nada;
            lastFlag = FlagStatus.Nada;
        }

        private void InitializeStatistics()
        {
            // A race's statistics start at lights out (StartRaceStatistics).
            raceStatistics = null;
            currentRaceId = null;
        }

        /// <summary>
        /// Runs before Closed, while the view model's knob values are still available.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The mixer knobs are kept for the next session.
            SavePlaylistConfig();
            SaveVoiceVolume();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // The link, the start lights and the display events outlive this window, so every
            // handler added at start is removed here.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(this.OnScreenChanged);
            UnsubscribeSemaforoEvents(SemaphoreManager.Instance);
            if (bluetoothLink != null)
            {
                bluetoothLink.NotificacionPistaApagado -= OnCarSwitchedOff;
                bluetoothLink.NotificacionPistaPresento -= RefreshCarSensorByPosition;
                bluetoothLink.NotificacionPistaVUEL -= OnCarSensorReceived;
                bluetoothLink.NotificacionGASO_OK -= OnGasoOk;
                bluetoothLink.NotificacionREDU_OK -= OnReduOk;
                bluetoothLink.NotificacionFRENO_OK -= OnFrenoOk;
                bluetoothLink.NotificacionSTOP_OK -= OnStopOkRetireCar;
                bluetoothLink.ProgresoCola -= OnProgressChanged;
            }
            // hwndSource can still be null if Loaded stopped before HookWindowMessages, hence the
            // null check.
            hwndSource?.RemoveHook(HandleWindowMessage);
            // Stops every slot timer, so no tick reaches rows after the window is gone.
            StopAllFlashing();
            musicPlayer?.Dispose();
        }

        /// <summary>
        /// Gives every row of the standings an equal share of the list's height.
        /// </summary>
        private void ResizeRowsToWindow()
        {
            if (positions.Count == 0 || positionsList.ActualHeight <= 0)
            {
                return;
            }
            double alto = positionsList.ActualHeight / positions.Count;
            for (int i = 0; i < positions.Count; i++)
            {
                if (positionsList.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement fila)
                {
                    fila.Height = alto;
                }
            }
        }

        /// <summary>
        /// A car switched off on the track: its row follows the current mode (ModeStatusContext).
        /// </summary>
        private void OnCarSwitchedOff(int carId)
        {
            ModeStatusContext contexto = new ModeStatusContext { Race = this, CarId = carId };
            Dispatcher.Invoke(new Action(contexto.ApplyModeStatus));
        }

        /// <summary>
        /// The five race limit boxes are always enabled or disabled together.
        /// </summary>
        private void SetInputsEnabled(bool habilitar)
        {
            lapsTextBox.IsEnabled = habilitar;
            hoursTextBox.IsEnabled = habilitar;
            minutesTextBox.IsEnabled = habilitar;
            secondsTextBox.IsEnabled = habilitar;
            millisTextBox.IsEnabled = habilitar;
        }

        #region Música y cronómetro

        /// <summary>
        /// Each playback event only refreshes the transport buttons, which read the player's
        /// current state.
        /// </summary>
        private void OnPlaybackStarted(object sender, EventArgs e)
        {
            UpdateTransportButtons();
        }

        private void OnPlaybackStopped(object sender, EventArgs e)
        {
            UpdateTransportButtons();
        }

        private void OnPlaybackPaused(object sender, EventArgs e)
        {
            UpdateTransportButtons();
        }

        private void OnPlaybackResumed(object sender, EventArgs e)
        {
            UpdateTransportButtons();
        }

        private void OnTrackChanged(object sender, string pista)
        {
            UpdateTransportButtons();
        }

        // The board's chronometer is a mirror: it follows the direction and state of this one.
        private void OnCountDirectionChanged(object sender, GalveTec.Domain.ToggleState direccion)
        {
            if (boardWindow != null)
            {
                boardWindow.TableroPosicionesControl.DireccionConteo = direccion;
            }
        }

        /// <summary>
        /// SegundoContTimer runs on every tick, but the board is updated only while it is visible.
        /// </summary>
        private void OnChronometerTimeChanged(object sender, TimeSpan tiempo)
        {
            SegundoContTimer(tiempo);
            if (boardWindow != null && boardWindow.IsVisible)
            {
                boardWindow.ActualizarTiempoMostrado(tiempo);
            }
        }

        private void OnChronometerStopped(object sender, EventArgs e)
        {
            boardWindow?.TableroPosicionesControl.Stop();
        }

        /// <summary>
        /// Unlike a manual stop, the end of the count also runs CheckCountdownState.
        /// </summary>
        private void OnChronometerEnded(object sender, EventArgs e)
        {
            boardWindow?.TableroPosicionesControl.Stop();
            CheckCountdownState();
        }

        private void OnChronometerReset(object sender, EventArgs e)
        {
            boardWindow?.TableroPosicionesControl.Reset();
        }

        #endregion

        #region Parpadeo de clasificación

        /// <summary>
        /// Stops and removes the slot's timer and tells its row to stop flashing. An unknown slot
        /// does nothing.
        /// </summary>
        private void StopSlotFlashing(int posMem)
        {
            if (flashTimers.TryGetValue(posMem, out DispatcherTimer timer))
            {
                timer.Stop();
                flashTimers.Remove(posMem);
            }
            positions.FirstOrDefault(p => p.PosMem == posMem)?.DetenerFlasheoClasificacion();
        }

        /// <summary>
        /// The union covers timers whose row is gone and rows without a timer. ToList copies the
        /// keys first, because StopSlotFlashing removes entries from flashTimers, and changing a
        /// dictionary while enumerating its keys throws.
        /// </summary>
        private void StopAllFlashing()
        {
            foreach (int posMem in flashTimers.Keys.Union(positions.Select(p => p.PosMem)).ToList())
            {
                StopSlotFlashing(posMem);
            }
        }

        #endregion

        #region Estadísticas de la carrera

        /// <summary>
        /// Starts the statistics of a race at lights out. The lap type follows the configured
        /// limits: laps only, time only, both, or neither (GetTotalLaps reads it back).
        /// </summary>
        private void StartRaceStatistics()
        {
            int vueltas = ParseLapCount(lapsTextBox);
            // Time counts as set whenever the built time text differs from the cached "no time"
            // text.
            bool hayTiempo = BuildRaceTimeText() != StringTable.CachedString33();
            // The four cases are: laps and time (61), time only (60), laps only (59), neither
            // (39). For example, 10 laps with no time limit gives CachedString59.
            string tipoVueltas = hayTiempo
                ? (vueltas > 0 ? StringTable.CachedString61() : StringTable.CachedString60())
                : (vueltas > 0 ? StringTable.CachedString59() : StringTable.CachedString39());
            raceStatistics = new EstadisticasCarrera
            {
                Carrera = new TbCarrera
                {
                    ID = Guid.NewGuid().ToString(),
                    Fecha = DateTime.Now,
                    NombrePista = VarGlobal.PistaNombre,
                    TiempoLimite = chronometer.HasTimeLimit() ? chronometer.TiempoLimite : (TimeSpan?)null,
                    VueltasTotales = vueltas > 0 ? vueltas : (int?)null,
                    TipoVueltas = tipoVueltas,
                    HoraInicio = DateTime.Now
                }
            };
            currentRaceId = raceStatistics.Carrera.ID;
        }

        /// <summary>
        /// Adds a lap of the car to the race statistics; the car's total time is the sum of its
        /// recorded laps.
        /// </summary>
        private void RecordLap(PosicionPistaModel racer, double tiempoVuelta, double velocidadKmh, int numeroVuelta)
        {
            // Laps before lights out, or after the race was saved, are not recorded.
            if (raceStatistics == null)
            {
                return;
            }
            Coche coche = GetCar(racer.PosMem);
            raceStatistics.Vueltas.Add(new TbVuelta
            {
                ID = Guid.NewGuid().ToString(),
                CarreraID = currentRaceId,
                PosicionEnLista = racer.Posicion,
                PilotoID = coche?.PilotoID ?? 0,
                CocheID = racer.PosMem,
                EscuderiaID = coche?.EscuderiaID ?? 0,
                NumeroVuelta = numeroVuelta,
                Tiempo = tiempoVuelta,
                VelocidadKmh = velocidadKmh,
                FlagStatus = racer.StatusRacer.ToString(),
                Timestamp = DateTime.Now,
                EsVueltaValida = tiempoVuelta > 0
            });
            // Recomputed from every stored lap of the slot. For example, laps of 12.5 s and 13.1 s
            // give a total of 25.6 s.
            racer.TiempoTotal = raceStatistics.Vueltas.Where(v => v.CocheID == racer.PosMem).Sum(v => v.Tiempo);
        }

        /// <summary>
        /// Only the car's most recent lap is changed. With no statistics or no laps for that car,
        /// nothing happens.
        /// </summary>
        private void UpdateLastLapFlag(int cocheId, FlagStatus estado)
        {
            TbVuelta ultima = raceStatistics?.Vueltas.LastOrDefault(v => v.CocheID == cocheId);
            if (ultima != null)
            {
                ultima.FlagStatus = estado.ToString();
            }
        }

        /// <summary>
        /// Writes the race to the statistics folder (EstadisticasHelper), where the statistics
        /// window reads it. Each car's last lap carries its final flag, which that window ranks by;
        /// a car without laps gets a closing record. The race is saved once: its statistics are
        /// dropped after the save, so a later end or stop of the same race writes nothing.
        /// </summary>
        private void SaveRaceStatistics()
        {
            if (raceStatistics == null)
            {
                return;
            }
            foreach (PosicionPistaModel racer in positions)
            {
                if (raceStatistics.Vueltas.Any(v => v.CocheID == racer.PosMem))
                {
                    UpdateLastLapFlag(racer.PosMem, racer.StatusRacer);
                }
                else
                {
                    // The closing record takes the row's current position and lap count.
                    AddLapRecord(racer.PosMem, racer.Posicion, racer.Vueltas);
                }
            }
            raceStatistics.Carrera.HoraFin = DateTime.Now;
            // The duration runs from lights out (HoraInicio) to this save.
            raceStatistics.Carrera.DuracionTotal = raceStatistics.Carrera.HoraFin - raceStatistics.Carrera.HoraInicio;
            EstadisticasHelper.GuardarEstadisticas(raceStatistics);
            // Clearing the statistics also makes RecordLap ignore any laps that arrive after the
            // save.
            raceStatistics = null;
        }

        #endregion
    }
}
