/*
 * Drives a four-step start-light countdown shown on toast windows attached to application windows,
 * through one lazily created shared instance. A dictionary maps each host window to its toast, and
 * one primary window, chosen on request or picked as the first visible host, gates the spoken
 * start phrase and every sound. ShowSemaphore resets the state and shows the toasts, and
 * StartCountdown then posts the first AdvanceStep. Each DispatcherTimer tick moves the step
 * forward, updates the toasts and plays a sound, until a random hold ends step 4. All MediaPlayer
 * work runs on a dedicated STA thread with its own Dispatcher, reached through InvokeAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Localization;
using GalveTec;


namespace Bluetooth
{
    /// <summary>
    /// Instancia única que gestiona secuencia completa del semáforo con múltiples ventanas
    /// </summary>
    public class SemaphoreManager : IDisposable
    {
        #region Singleton
        /// <summary>
        /// Created on the first read of Instance and set back to null by ReleaseResources, so a
        /// later read builds a fresh manager with a new timer and a new audio thread.
        /// </summary>
        private static SemaphoreManager instance;
        public static SemaphoreManager Instance
        {
            get
            {
                return instance ?? (instance = new SemaphoreManager());
            }
        }
        #endregion

        #region Eventos (centralizado)
        /// <summary>
        /// Raised by AdvanceStep with the new step, 1 to 4, before the visible toasts are updated.
        /// </summary>
        public event Action<int> PasoCambiado;
        public event Action SemaforoMostrado;
        public event Action SemaforoReiniciado;
        public event Action SemaforoOcultado;
        /// <summary>
        /// Raised by PlayRaceSound on the calling thread, only when a primary window exists, before
        /// the race sound is queued.
        /// </summary>
        public event Action SemaforoCarreraIniciada;
        #endregion

        #region Campos
        private readonly Random random = new Random();
        /// <summary>
        /// Set by the audio thread once its Dispatcher is captured; callers wait on it with bounded
        /// timeouts of 200 ms or 2000 ms and go on regardless of the result.
        /// </summary>
        private readonly ManualResetEventSlim dispatcherReady = new ManualResetEventSlim(false);
        /// <summary>
        /// Percent in the range 0 to 100, turned into MediaPlayer's 0.0 to 1.0 scale just before
        /// playing.
        /// </summary>
        private int volume = 50;
        private string startPhrase = StringTable.DefaultStartPhrase();
        #endregion

        #region Propiedades configurables por frases
        public string FraseInicio
        {
            get { return startPhrase; }
            set { startPhrase = value; }
        }
        /// <summary>
        /// Keyed by host window, so each window has at most one toast.
        /// </summary>
        private readonly Dictionary<Window, ToastSemaforoWindow> toasts = new Dictionary<Window, ToastSemaforoWindow>();
        #endregion

        /// <summary>
        /// The timer is built on the calling thread, so its ticks run on that thread's dispatcher;
        /// the audio thread starts at once and gets ready in the background.
        /// </summary>
        private SemaphoreManager()
        {
            timer = new DispatcherTimer(); timer.Tick += OnTimerTick;
            StartAudioThread();
        }

        private string step1Phrase = StringTable.CachedString34();
        public string FrasePaso1
        {
            get { return step1Phrase; }
            set { step1Phrase = value; }
        }

        private string step2Phrase = StringTable.CachedString34();
        public string FrasePaso2
        {
            get { return step2Phrase; }
            set { step2Phrase = value; }
        }

        private string step3Phrase = StringTable.CachedString34();
        public string FrasePaso3
        {
            get { return step3Phrase; }
            set { step3Phrase = value; }
        }

        private string raceStartPhrase = StringTable.CachedString34();
        public string FraseInicioCarrera
        {
            get { return raceStartPhrase; }
            set { raceStartPhrase = value; }
        }

        private string raceStoppedPhrase = StringTable.DefaultStoppedPhrase();
        public string FraseCarreraDetenida
        {
            get { return raceStoppedPhrase; }
            set { raceStoppedPhrase = value; }
        }

        /// <summary>
        /// A background thread does not keep the process alive at exit, and STA lets it host a WPF
        /// Dispatcher and the MediaPlayer objects created on it.
        /// </summary>
        private void StartAudioThread()
        {
            audioThread = new Thread(AudioThreadProc);
            audioThread.Name = StringTable.AudioThreadName();
            audioThread.IsBackground = true;
            audioThread.SetApartmentState(ApartmentState.STA);
            audioThread.Start();
        }

        /// <summary>
        /// Returns null when the window has no toast.
        /// </summary>
        public ToastSemaforoWindow FindToast(Window window)
        {
            ToastSemaforoWindow toast;
            return toasts.TryGetValue(window, out toast) ? toast : null;
        }

        #region Configuración
        public int VolumenSemaforo
        {
            get { return volume; }
            set
            {
                // Out-of-range values are clamped: for example 150 is stored as 100, giving a
                // player volume of 1.0, and 35 gives 0.35.
                volume = Math.Max(0, Math.Min(100, value));
                // While the audio thread has not yet captured its dispatcher, only the field is
                // stored; each play call reads the field again anyway.
                var dispatcher = audioDispatcher;
                if (dispatcher != null)
                {
                    double playerVolume = volume / 100.0;
                    // The players belong to the audio thread, so the change is posted there
                    // instead of being made on the caller's thread.
                    dispatcher.InvokeAsync(() =>
                    {
                        if (startPlayer != null) startPlayer.Volume = playerVolume;
                        if (racePlayer != null) racePlayer.Volume = playerVolume;
                    });
                }
            }
        }

        #endregion

        #region Audio
        /// <summary>
        /// Runs on the audio thread before its dispatcher loop starts. A missing sound file leaves
        /// that player unopened, and any exception is swallowed, which leaves audioReady false.
        /// </summary>
        private void InitializeAudio()
        {
            try
            {
                string soundsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.CachedString20());
                startSoundPath = Path.Combine(soundsFolder, StringTable.StartSoundFile());
                raceSoundPath = Path.Combine(soundsFolder, StringTable.RaceSoundFile());

                startPlayer = new MediaPlayer();
                // The real volume is applied right before each Play call.
                startPlayer.Volume = 0;
                racePlayer = new MediaPlayer();
                racePlayer.Volume = 0;

                if (File.Exists(startSoundPath))
                {
                    startPlayer.Open(new Uri(startSoundPath, UriKind.Absolute));
                }

                if (File.Exists(raceSoundPath))
                {
                    racePlayer.Open(new Uri(raceSoundPath, UriKind.Absolute));
                }

                audioReady = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns early without a primary window, so only a manager with a primary window makes
        /// sound. The volume is captured now, and Task.Run keeps the caller from blocking for up to
        /// 200 ms while the audio dispatcher may still be starting.
        /// </summary>
        private void PlayStartSound()
        {
            if (primaryWindow == null) return;

            double playerVolume = volume / 100.0;

            _ = Task.Run(() =>
            {
                try
                {
                    dispatcherReady.Wait(200);
                    // If the dispatcher is still null after the wait, the null-conditional call
                    // skips playback for this step.
                    audioDispatcher?.InvokeAsync(() =>
                    {
                        try
                        {
                            startPlayer.Volume = playerVolume;
                            // Stopping and rewinding lets the same clip restart from the beginning
                            // on steps 1, 2 and 3.
                            startPlayer.Stop();
                            startPlayer.Position = TimeSpan.Zero;
                            startPlayer.Play();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                catch (Exception)
                {
                }
            });
        }

        private void PlayRaceSound()
        {
            if (primaryWindow == null) return;

            double playerVolume = volume / 100.0;

            SemaforoCarreraIniciada?.Invoke();

            _ = Task.Run(() =>
            {
                try
                {
                    dispatcherReady.Wait(200);
                    audioDispatcher?.InvokeAsync(() =>
                    {
                        try
                        {
                            racePlayer.Volume = playerVolume;
                            racePlayer.Stop();
                            racePlayer.Position = TimeSpan.Zero;
                            racePlayer.Play();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                catch (Exception)
                {
                }
            });
        }
        #endregion

        #region Audio cleanup
        /// <summary>
        /// Only queues the stop and returns before the players have actually stopped.
        /// </summary>
        private void StopAudio()
        {
            try
            {
                audioDispatcher?.InvokeAsync(() =>
                {
                    try
                    {
                        startPlayer?.Stop();
                        racePlayer?.Stop();
                    }
                    catch
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The close is queued at InvokeAsync's default Normal priority and the shutdown at the
        /// lower Background priority, so the players close before Dispatcher.Run returns and the
        /// audio thread ends.
        /// </summary>
        private void ShutdownAudio()
        {
            try
            {
                audioDispatcher?.InvokeAsync(() =>
                {
                    try
                    {
                        startPlayer?.Close();
                        racePlayer?.Close();
                    }
                    catch
                    {
                    }
                });
                audioDispatcher?.BeginInvokeShutdown(DispatcherPriority.Background);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Works as a restart: a running or visible light is fully hidden first, otherwise only
        /// speech is stopped. It leaves the light visible at step 0 without counting, so
        /// StartCountdown must be called afterwards.
        /// </summary>
        public void ShowSemaphore()
        {
            try
            {

                if (countdownRunning || semaphoreVisible)
                {
                    HideSemaphore();
                }
                else
                {
                    try
                    {
                        if (VoiceSynth.Instance != null)
                        {
                            VoiceSynth.Instance.StopSpeaking();
                        }
                    }
                    catch
                    {
                    }
                }

                timer.Stop();
                currentStep = 0;
                semaphoreVisible = true;
                countdownRunning = false;

                // When no window asked to be primary, the first visible host in dictionary order
                // becomes primary.
                if (primaryWindow == null && toasts.Count > 0)
                {
                    Window firstVisible = toasts.Keys.FirstOrDefault(w => w.IsVisible);
                    if (firstVisible != null)
                    {
                        primaryWindow = firstVisible;
                        hasPrimaryWindow = true;
                    }
                }

                // Every toast gets its primary flag before any toast is shown.
                foreach (KeyValuePair<Window, ToastSemaforoWindow> entry in toasts)
                {
                    Window window = entry.Key;
                    ToastSemaforoWindow toast = entry.Value;
                    bool isPrimary = (window == primaryWindow);
                    toast.SetIsPrimary(isPrimary);
                }

                foreach (KeyValuePair<Window, ToastSemaforoWindow> entry in toasts)
                {
                    Window window = entry.Key;
                    ToastSemaforoWindow toast = entry.Value;
                    if (window.IsVisible)
                    {
                        // Invoke is synchronous, so each toast is shown before the loop moves on,
                        // whatever thread calls this.
                        Application.Current.Dispatcher.Invoke(() => toast.ShowSemaphore());
                    }
                }

                // Listeners see the reset before the shown notification.
                SemaforoReiniciado?.Invoke();

                SemaforoMostrado?.Invoke();


                // Speech happens only with a primary window, after a 50 ms sleep that blocks the
                // caller.
                if (hasPrimaryWindow && primaryWindow != null)
                {
                    Thread.Sleep(50);
                    try
                    {
                        if (VoiceSynth.Instance != null)
                        {
                            VoiceSynth.Instance.Speak(FraseInicio);
                        }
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
        /// Resets the timer first so no tick can advance the step during teardown, then stops
        /// speech and queues the audio stop. It clears the flags and hides every toast, visible or
        /// not, on the UI thread.
        /// </summary>
        public void HideSemaphore()
        {
            try
            {
                ResetTimer();
                try
                {
                    if (VoiceSynth.Instance != null)
                    {
                        VoiceSynth.Instance.StopSpeaking();
                    }
                }
                catch (Exception)
                {
                }

                StopAudio();
                currentStep = 0;
                semaphoreVisible = false;
                countdownRunning = false;

                foreach (KeyValuePair<Window, ToastSemaforoWindow> entry in toasts)
                {
                    var toast = entry.Value;
                    Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                toast.HideSemaphore();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    );
                }
                SemaforoOcultado?.Invoke();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// HideSemaphore re-attaches the tick handler through ResetTimer, so the handler is
        /// detached here only afterwards. Any failure part-way is swallowed and leaves the
        /// remaining steps undone.
        /// </summary>
        public void ReleaseResources()
        {
            try
            {
                HideSemaphore();
                primaryWindow = null;
                hasPrimaryWindow = false;

                foreach (ToastSemaforoWindow toast in toasts.Values)
                {
                    Application.Current.Dispatcher.Invoke(() => toast.CloseSemaphore());
                }

                // Cleared only after every toast has been closed through the loop above.
                toasts.Clear();

                ShutdownAudio();

                if (timer != null)
                {
                    timer.Stop();
                    timer.Tick -= OnTimerTick;
                }

                // The next Instance read builds a new manager with a new audio thread.
                instance = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers a toast for the window, or refreshes an existing one. Primary status is
        /// granted only when no primary exists, and the toast's flag is set to that result. A
        /// window added or refreshed while the light is visible is shown and brought to the current
        /// step.
        /// </summary>
        public void ShowToast(Window window, bool wantsPrimary = false)
        {
            if (toasts.ContainsKey(window))
            {
                bool makePrimary = wantsPrimary && primaryWindow == null;

                toasts[window].SetIsPrimary(makePrimary);
                if (makePrimary) { primaryWindow = window; hasPrimaryWindow = true; }

                if (semaphoreVisible && window.IsVisible)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (!toasts[window].IsVisible)
                        {
                            toasts[window].ShowSemaphore();
                        }

                        if (countdownRunning && currentStep > 0)
                        {
                            toasts[window].SetStep(currentStep);
                        }
                    });
                }
            }
            else
            {
                // New toasts are attached to their host before being stored.
                var toast = new ToastSemaforoWindow();
                toast.AttachTo(window);

                bool makePrimary = wantsPrimary && primaryWindow == null;
                if (makePrimary) { primaryWindow = window; hasPrimaryWindow = true; }

                toast.SetIsPrimary(makePrimary);
                toasts[window] = toast;

                if (semaphoreVisible && window.IsVisible)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        toast.ShowSemaphore();

                        if (countdownRunning && currentStep > 0)
                        {
                            toast.SetStep(currentStep);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Calls the toast's HideSemaphore directly, on the caller's thread, unlike the other
        /// methods. Removing the primary clears it, so the next ShowSemaphore picks a new one.
        /// </summary>
        public void RemoveToast(Window window)
        {
            if (toasts.ContainsKey(window))
            {
                toasts[window].HideSemaphore();

                if (primaryWindow == window)
                {
                    primaryWindow = null;
                    hasPrimaryWindow = false;
                }

                toasts.Remove(window);
            }
        }

        public Window GetActiveWindow()
        {
            return primaryWindow;
        }

        public bool HasToast(Window window)
        {
            return toasts.ContainsKey(window);
        }

        /// <summary>
        /// Needs ShowSemaphore to have run first: AdvanceStep ends the countdown at once if the
        /// light is not visible. Step 1 appears after the audio dispatcher is ready or 2 seconds
        /// pass, and AdvanceStep then replaces the 3-second interval with its own.
        /// </summary>
        public void StartCountdown()
        {
            if (timer != null)
            {
                timer.Interval = TimeSpan.FromSeconds(3);
                timer.IsEnabled = true;
            }

            currentStep = 0;
            countdownRunning = true;

            _ = Task.Run(() =>
            {
                dispatcherReady.Wait(2000);
                Application.Current.Dispatcher.Invoke(AdvanceStep);
            });
        }

        /// <summary>
        /// A visible host re-shows its toast and syncs the step only while the light is visible; a
        /// hidden host hides its toast; visible with the light hidden does nothing.
        /// </summary>
        public void UpdateToast(Window window, bool visible)
        {
            if (toasts.ContainsKey(window))
            {
                ToastSemaforoWindow toast = toasts[window];
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (visible && semaphoreVisible)
                    {
                        if (!toast.IsVisible)
                        {
                            toast.ShowSemaphore();
                        }

                        if (countdownRunning && currentStep > 0)
                        {
                            toast.SetStep(currentStep);
                        }
                    }
                    else if (!visible)
                    {
                        if (toast.IsVisible)
                        {
                            toast.HideSemaphore();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Moves the step forward and rearms the timer. From step 0 this gives: step 1 at time t,
        /// step 2 at t+1 s, step 3 at t+2 s, step 4 with the race sound at t+3 s. OnTimerTick then
        /// ends the countdown at t+5 s or t+6 s. Steps 1 to 3 play the start sound.
        /// </summary>
        private void AdvanceStep()
        {
            if (!countdownRunning)
            {
                return;
            }

            if (!semaphoreVisible)
            {
                countdownRunning = false;
                return;
            }

            if (countdownRunning && semaphoreVisible)
            {
                currentStep++;

                if (currentStep <= 4)
                {
                    if (!countdownRunning)
                    {
                        return;
                    }

                    PasoCambiado?.Invoke(currentStep);

                    foreach (KeyValuePair<Window, ToastSemaforoWindow> entry in toasts)
                    {
                        Window window = entry.Key;
                        ToastSemaforoWindow toast = entry.Value;
                        if (window.IsVisible)
                        {
                            // currentStep is read when the delegate runs on the UI thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (countdownRunning)
                                { toast.SetStep(currentStep); }
                            });
                        }
                    }

                    bool hasPrimary = primaryWindow != null;
                    if (countdownRunning && hasPrimary)
                    {
                        if (currentStep >= 1 && currentStep <= 3) { PlayStartSound(); }
                        else if (currentStep == 4) { PlayRaceSound(); }
                    }

                    if (currentStep == 4)
                    {
                        // The upper bound of Random.Next is exclusive, so the hold is 2 or 3
                        // seconds.
                        int holdSeconds = random.Next(2, 4);
                        timer.Interval = TimeSpan.FromSeconds(holdSeconds);
                    }
                    else
                    {
                        timer.Interval = TimeSpan.FromSeconds(1);
                    }

                    if (countdownRunning)
                    {
                        timer.Start();
                    }
                }
                else
                {
                    countdownRunning = false;
                    semaphoreVisible = false;
                }
            }
        }

        /// <summary>
        /// Stops the timer and parks it at a 24-hour interval, so a Start without a new interval
        /// would not tick soon. Removing and then adding the handler keeps exactly one
        /// subscription, even after ReleaseResources detached it.
        /// </summary>
        public void ResetTimer()
        {
            try
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Interval = TimeSpan.FromHours(24);
                    timer.Tick -= OnTimerTick;
                    timer.Tick += OnTimerTick;
                    timer.IsEnabled = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops the timer on every tick, so each step must rearm it through AdvanceStep.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (!countdownRunning || !semaphoreVisible)
            {
                timer.Stop();
                return;
            }

            timer.Stop();

            if (!countdownRunning)
            {
                return;
            }

            if (currentStep < 4)
            {
                AdvanceStep();
            }
            else
            {
                // The countdown ends here by clearing the flags; the toasts stay as they are.
                countdownRunning = false;
                semaphoreVisible = false;
            }
        }

        public void Dispose()
        {
            ReleaseResources();
        }

        /// <summary>
        /// The dispatcher is captured and signalled before the players are created, so work posted
        /// by waiters queues behind InitializeAudio and runs once Dispatcher.Run starts; Run blocks
        /// until ShutdownAudio ends it.
        /// </summary>
        private void AudioThreadProc()
        {
            audioDispatcher = Dispatcher.CurrentDispatcher;
            dispatcherReady.Set();

            InitializeAudio();

            Dispatcher.Run();
        }

        // Campos de estado
        private bool audioReady;
        private readonly DispatcherTimer timer;
        /// <summary>
        /// 0 before a countdown, then 1 to 4 while it runs.
        /// </summary>
        private int currentStep;
        private bool hasPrimaryWindow;
        private bool semaphoreVisible;
        private bool countdownRunning;

        private MediaPlayer startPlayer;
        private MediaPlayer racePlayer;
        private string startSoundPath;
        private string raceSoundPath;
        private Thread audioThread;
        private Dispatcher audioDispatcher;

        /// <summary>
        /// Only this window's presence allows speech and sound; it is null until a window is chosen
        /// or after it is removed.
        /// </summary>
        private Window primaryWindow;
    }
}
