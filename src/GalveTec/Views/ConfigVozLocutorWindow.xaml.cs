/*
 * Lets the user pick the announcer voice, speech rate, volume and on/off state, applying each
 * change live to the shared VoiceSynth.Instance while mirroring it in currentConfig. When the
 * window loads, it reads the saved JSON from configPath and snapshots it into originalConfig. It
 * then pushes the settings into the controls with isLoading raised, so the change handlers don't
 * replay those assignments as user edits. Guardar writes currentConfig back to the file and closes
 * with DialogResult true. Close reapplies the snapshot to the synthesizer and closes with false.
 * Callers read VoiceConfig and ConfiguracionCambiada after the dialog returns.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Bluetooth;
using GalveTec.Models;

namespace GalveTec.Views
{
    public partial class ConfigVozLocutorWindow : Window
    {
        private readonly string configPath;
        /// <summary>
        /// Starts as defaults and is replaced by the deserialized object when the file loads; every
        /// handler mutates this one instance and SaveConfiguration serializes it.
        /// </summary>
        private VoiceConfig currentConfig;
        /// <summary>
        /// Field-by-field copy taken after loading, so later edits to currentConfig don't alter it;
        /// it stays null if Loaded throws before the copy, and Close_Click then skips the revert.
        /// </summary>
        private VoiceConfig originalConfig;
        /// <summary>
        /// Suppresses the change handlers while code rather than the user sets control values; it
        /// is true through InitializeComponent, and ActualizarUI raises it again around its own
        /// updates.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Set by any live edit and never reset, so moving a control back to its old value still
        /// counts as a change.
        /// </summary>
        private bool hasChanges = false;
        
        public VoiceConfig VoiceConfig => currentConfig;
        /// <summary>
        /// True once any control was edited, even if the dialog was later cancelled.
        /// </summary>
        public bool ConfiguracionCambiada => hasChanges;
        
        public ConfigVozLocutorWindow()
        {
            currentConfig = new VoiceConfig();
            // The same file the race window reads and re-applies after OK.
            configPath = GalveTec.Common.VarGlobal.VoiceConfigPath;
            
            InitializeComponent();
            
            // Inicializar directorio de configuración
            var directory = System.IO.Path.GetDirectoryName(configPath);
            // GetDirectoryName gives null or empty for a bare file name, in which case nothing is
            // created; CreateDirectory also builds any missing parent folders.
            if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            
            // Loading is deferred to Loaded so the named controls exist and the window is visible
            // before voices are enumerated.
            Loaded += VozWindow_Loaded;
            isLoading = false;
        }
        
        private void ConfigurarEventos()
        {
            try
            {
                var synth = VoiceSynth.Instance;
                if (synth != null)
                {
                    foreach (var voice in synth.AllVoices)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // Ignorar errores de configuración de eventos
            }
        }
        
        // Método auxiliar para configurar el control de volumen
        private void ConfigurarControlVolumen()
        {
            // Configurar el evento del control de volumen
            if (VolumeSlider != null)
            {
                // Subscribed only after ActualizarUI has set the initial value, so that assignment
                // never reaches the handler.
                VolumeSlider.ValueChanged += SliderVoiceVolume_ValueChanged;
            }
        }
        
        /// <summary>
        /// Runs as async void because it is an event handler; any exception is caught here and
        /// leaves the combo disabled with an error status. The order matters: file, then snapshot,
        /// then controls, then status.
        /// </summary>
        private async void VozWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StatusTextBlock.Text = "Detectando voces instaladas...";
                VoiceComboBox.IsEnabled = false;
                
                // Usar Task.Run para no bloquear la UI
                await Task.Run(() => ConfigurarEventos());
                
                // Cargar configuración guardada
                CargarConfiguracion();
                
                // Guardar configuración original para revertir si se cancela
                originalConfig = new VoiceConfig
                {
                    VoiceName = currentConfig.VoiceName,
                    Rate = currentConfig.Rate,
                    Volume = currentConfig.Volume,
                    IsEnabled = currentConfig.IsEnabled,
                    LastModified = currentConfig.LastModified
                };
                
                // Actualizar UI con configuración cargada
                ActualizarUI();
                
                // Items.Count includes the single placeholder message CargarVocesInstaladas puts
                // in when no real voices are listed.
                StatusTextBlock.Text = $"{VoiceComboBox.Items.Count} voces disponibles. Seleccione una y pruebe.";
                VoiceComboBox.IsEnabled = true;
                
                // Configurar el control de volumen después de que la UI esté lista
                ConfigurarControlVolumen();
            }
            catch (Exception)
            {
                StatusTextBlock.Text = "Error al cargar configuración";
                VoiceComboBox.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Reads the slider as an int, shows it and applies it to the synthesizer at once, e.g. 75
        /// shows "75 / 100" and SetVolume(75); the isLoading check keeps later ActualizarUI passes
        /// from counting as edits.
        /// </summary>
        private void SliderVoiceVolume_ValueChanged(object sender)
        {
            if (!isLoading && VolumeTextBlock != null)
            {
                int volumenPorcentaje = VolumeSlider.Value;
                VolumeTextBlock.Text = $"{volumenPorcentaje} / 100";
                
                // Aplicar volumen inmediatamente a la voz
                var synth = VoiceSynth.Instance;
                if (synth != null)
                {
                    synth.SetVolume(volumenPorcentaje);
                }
                
                currentConfig.Volume = volumenPorcentaje;
                hasChanges = true;
            }
        }
        
        /// <summary>
        /// Leaves currentConfig unchanged, that is defaults, when the file is missing, unreadable,
        /// not valid JSON, or holds the JSON literal null, which Deserialize returns as null.
        /// </summary>
        private void CargarConfiguracion()
        {
            try
            {
                // Cargar desde el archivo JSON
                if (System.IO.File.Exists(this.configPath))
                {
                    var json = System.IO.File.ReadAllText(this.configPath);
                    var config = JsonSerializer.Deserialize<VoiceConfig>(json);
                    if (config != null)
                    {
                        currentConfig = config;
                    }
                }
            }
            catch (Exception)
            {
                // Usar configuración por defecto si hay error
            }
        }
        
        /// <summary>
        /// Copies currentConfig into the controls; isLoading keeps the rate, voice and enable
        /// handlers from echoing these assignments to the synthesizer, and finally clears it even
        /// if a control throws, leaving later controls unset.
        /// </summary>
        private void ActualizarUI()
        {
            try
            {
                isLoading = true;
                
                // Actualizar UI de forma simple
                EnabledCheckBox.IsChecked = currentConfig.IsEnabled;
                RateSlider.Value = currentConfig.Rate;
                RateTextBlock.Text = currentConfig.Rate.ToString();
                
                VolumeSlider.Value = currentConfig.Volume;
                VolumeTextBlock.Text = $"{currentConfig.Volume} / 100";
                
                // The voice list is filled while isLoading is still true, so selecting the saved
                // voice only moves the combo and doesn't call SelectVoice.
                CargarVocesInstaladas();
                ActualizarEstadoUI();
            }
            catch (Exception)
            {
                // Ignorar errores de actualización de UI
            }
            finally
            {
                isLoading = false;
            }
        }
        
        /// <summary>
        /// Each failure case (no synthesizer, an empty list, an exception) shows one placeholder
        /// string and disables the combo.
        /// </summary>
        private void CargarVocesInstaladas()
        {
            try
            {
                var synth = VoiceSynth.Instance;
                if (synth == null) 
                {
                    VoiceComboBox.ItemsSource = new[] { "Servicio no disponible" };
                    VoiceComboBox.IsEnabled = false;
                    return;
                }
                
                var voices = synth.GetVoiceDescriptions(true);
                
                if (voices != null && voices.Length > 0)
                {
                    VoiceComboBox.ItemsSource = voices;
                    VoiceComboBox.IsEnabled = true;
                    
                    // Seleccionar la voz guardada si existe
                    if (!string.IsNullOrEmpty(currentConfig?.VoiceName))
                    {
                        SeleccionarVozGuardada(voices);
                    }
                }
                else
                {
                    VoiceComboBox.ItemsSource = new[] { "No hay voces disponibles" };
                    VoiceComboBox.IsEnabled = false;
                }
            }
            catch (Exception)
            {
                VoiceComboBox.ItemsSource = new[] { "Error al cargar voces" };
                VoiceComboBox.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Matches by case-sensitive substring, and the first description containing the saved name
        /// wins, e.g. for ["Mariana (es-MX)", "Ana (es-ES)"] a saved "Ana" selects index 0. A name
        /// with no match falls back to the first voice.
        /// </summary>
        private void SeleccionarVozGuardada(string[] voices)
        {
            try
            {
                if (voices == null || voices.Length == 0 || string.IsNullOrEmpty(currentConfig?.VoiceName))
                {
                    // Si no hay voces o no hay configuración, seleccionar la primera
                    if (voices != null && voices.Length > 0)
                    {
                        VoiceComboBox.SelectedIndex = 0;
                        currentConfig.VoiceName = ExtraerNombreVoz(voices[0]);
                    }
                    return;
                }
                
                // Buscar la voz actual en la lista
                for (int i = 0; i < voices.Length; i++)
                {
                    if (voices[i].Contains(currentConfig.VoiceName))
                    {
                        VoiceComboBox.SelectedIndex = i;
                        return;
                    }
                }
                
                // Si no se encuentra la voz guardada, seleccionar la primera
                VoiceComboBox.SelectedIndex = 0;
                // The fallback name is stored without setting hasChanges, and it reaches the file
                // only if Guardar is clicked.
                var firstVoiceName = ExtraerNombreVoz(voices[0]);
                currentConfig.VoiceName = firstVoiceName;
            }
            catch (Exception)
            {
                // Si hay error, seleccionar la primera voz disponible
                if (voices != null && voices.Length > 0)
                {
                    VoiceComboBox.SelectedIndex = 0;
                }
            }
        }
        
        /// <summary>
        /// Cuts at the first '(' found after position 0, e.g. "Voz A (es-ES)" gives "Voz A", while
        /// "(x) Voz" has its paren at 0 and is returned whole, only trimmed.
        /// </summary>
        private string ExtraerNombreVoz(string voiceDescription)
        {
            if (string.IsNullOrEmpty(voiceDescription)) return string.Empty;
            
            // Extraer solo el nombre sin paréntesis ni información de idioma
            var openParen = voiceDescription.IndexOf('(');
            if (openParen > 0)
            {
                return voiceDescription.Substring(0, openParen).Trim();
            }
            return voiceDescription.Trim();
        }
        
        private void SaveConfiguration()
        {
            // Writes nothing while isLoading is true.
            if (isLoading) return;
            
            try
            {
                currentConfig.LastModified = DateTime.Now;
                
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };
                
                var json = JsonSerializer.Serialize(currentConfig, options);
                // WriteAllText replaces the whole file in the folder the constructor created; any
                // failure is swallowed and the dialog still closes with DialogResult true.
                System.IO.File.WriteAllText(this.configPath, json);
            }
            catch (Exception)
            {
                // Ignorar errores de guardado silenciosamente
            }
        }
        
        /// <summary>
        /// Shows enabled over total voices, e.g. "Voces habilitadas: 2/3".
        /// </summary>
        private void ActualizarEstadoUI()
        {
            try
            {
                var synth = GetVoiceSynth();
                if (synth != null)
                {
                    StatusTextBlock.Text = $"Voces habilitadas: {synth.EnabledVoices.Count}/{synth.AllVoices.Count}";
                }
                else
                {
                    StatusTextBlock.Text = "Servicio de voz no disponible";
                }
            }
            catch (Exception)
            {
                StatusTextBlock.Text = "Error al obtener estado de voces";
            }
        }
        
        private void VoiceEnabled_Changed(object sender, RoutedEventArgs e)
        {
            if (isLoading) return;
            
            try
            {
                // An indeterminate checkbox (IsChecked null) counts as disabled.
                bool isEnabled = EnabledCheckBox.IsChecked == true;
                
                var synth = GetVoiceSynth();
                if (synth != null)
                {
                    synth.IsEnabled = isEnabled;
                }
                
                currentConfig.IsEnabled = isEnabled;
                hasChanges = true; // Marcar que hay cambios pendientes
            }
            catch (Exception)
            {
                // Ignorar errores silenciosamente
            }
        }
        
        /// <summary>
        /// Retries once after sleeping 100 ms on the calling thread, which is the UI thread for
        /// every caller here, so it can block briefly and still return null; an exception also
        /// yields null.
        /// </summary>
        private VoiceSynth GetVoiceSynth()
        {
            try
            {
                // Usar la instancia global VoiceSynth.Instance
                var instance = VoiceSynth.Instance;
                if (instance == null)
                {
                    // Si no está disponible, esperar un momento y volver a intentar
                    System.Threading.Thread.Sleep(100);
                    instance = VoiceSynth.Instance;
                }
                return instance;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Tries the trimmed name first, then the full description, and stores whichever form
        /// SelectVoice accepts in VoiceName. Either form is later found again by
        /// SeleccionarVozGuardada's substring match.
        /// </summary>
        private void Combo_VoiceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading) return;
            
            try
            {
                var synth = VoiceSynth.Instance;
                if (synth == null) return;
                
                // Obtener el texto seleccionado
                if (VoiceComboBox.SelectedItem is string selectedVoice)
                {
                    // Extraer el nombre real de la voz del texto seleccionado
                    string voiceName = ExtraerNombreVoz(selectedVoice);
                    
                    try
                    {
                        // Intentar establecer la voz directamente
                        synth.SelectVoice(voiceName);
                        currentConfig.VoiceName = voiceName;
                        hasChanges = true;
                    }
                    catch (Exception)
                    {
                        // Si falla, intentar con el nombre completo
                        try
                        {
                            synth.SelectVoice(selectedVoice);
                            currentConfig.VoiceName = selectedVoice;
                            hasChanges = true;
                        }
                        catch (Exception)
                        {
                            // Shown only when both forms are rejected; currentConfig keeps its
                            // previous voice.
                            MessageBox.Show("No se pudo seleccionar la voz", 
                                           "Advertencia",
                                           MessageBoxButton.OK,
                                           MessageBoxImage.Warning);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignorar errores silenciosamente
            }
        }
        
        private void SliderVoiceRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isLoading) return;
            
            try
            {
                var synth = GetVoiceSynth();
                if (synth == null) return;
                
                // The slider's double is truncated, e.g. 2.7 becomes rate 2.
                int rate = (int)e.NewValue;
                RateTextBlock.Text = rate.ToString();
                
                // Aplicar cambios al VoiceSynth
                synth.SetRate(rate);
                currentConfig.Rate = rate;
                hasChanges = true; // Marcar que hay cambios pendientes
            }
            catch (Exception)
            {
                // Ignorar errores silenciosamente
            }
        }
        
        /// <summary>
        /// Speaks a fixed phrase with whatever voice, rate and volume are live right now; a missing
        /// or disabled synthesizer gets a notice instead.
        /// </summary>
        private void TestVoice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var synth = GetVoiceSynth();
                if (synth != null && synth.IsEnabled)
                {
                    synth.Speak("GalveTec! Audio");
                }
                else
                {
                    var mensaje = synth == null ? "Servicio de voz no disponible" : "Servicio deshabilitado";
                    MessageBox.Show(mensaje,
                                   "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al probar la voz:\n{ex.Message}",
                               "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Rescans, rebuilds the combo and status, then overwrites the status with the new count,
        /// and finally re-enables the button even on failure. isLoading is false here, so the
        /// reselection inside CargarVocesInstaladas passes through Combo_VoiceSelectionChanged,
        /// applies the voice and sets hasChanges. With no synthesizer the status keeps the
        /// "Redetectando" text.
        /// </summary>
        private void RefreshVoices_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StatusTextBlock.Text = "Redetectando voces instaladas...";
                RefreshButton.IsEnabled = false;
                
                var synth = VoiceSynth.Instance;
                if (synth != null)
                {
                    // Re-escanear voces instaladas
                    synth.Refresh();
                    
                    // Recargar ComboBox
                    CargarVocesInstaladas();
                    ActualizarEstadoUI();
                    
                    StatusTextBlock.Text = $"Redetectadas {VoiceComboBox.Items.Count} voces";
                    
                    MessageBox.Show($"Se redectaron las voces disponibles en el sistema.\nEncontradas: {synth.AllVoices.Count} voces instaladas\nHabilitadas: {synth.EnabledVoices.Count} voces",
                                   "Voces Redetectadas",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = "Error al redetectar voces";
                MessageBox.Show($"Error al redetectar voces:\n{ex.Message}",
                               "Error",
                               MessageBoxButton.OK,
                               MessageBoxImage.Error);
            }
            finally
            {
                RefreshButton.IsEnabled = true;
            }
        }
        
        /// <summary>
        /// Saves currentConfig whether or not hasChanges is set; the synthesizer already has the
        /// live values.
        /// </summary>
        private void Guardar_Click(object sender, RoutedEventArgs e)
        {
            SaveConfiguration();
            // Setting DialogResult is only allowed on a window opened with ShowDialog.
            DialogResult = true;
            Close();
        }
        
        /// <summary>
        /// Restores enable state, rate, volume and voice on the synthesizer from originalConfig.
        /// currentConfig keeps the edits and hasChanges stays set, so VoiceConfig still returns the
        /// edited values after a cancel.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (originalConfig != null)
            {
                var synth = VoiceSynth.Instance;
                if (synth != null)
                {
                    // Revertir a configuración original
                    synth.IsEnabled = originalConfig.IsEnabled;
                    synth.SetRate(originalConfig.Rate);
                    synth.SetVolume(originalConfig.Volume);
                    if (!string.IsNullOrEmpty(originalConfig.VoiceName))
                    {
                        try
                        {
                            synth.SelectVoice(originalConfig.VoiceName);
                        }
                        catch { }
                    }
                }
            }
            
            DialogResult = false;
            Close();
        }
        
        /// <summary>
        /// A left press anywhere on the window that reaches this override starts a drag; DragMove
        /// requires the left button to be down, which holds here.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

    }
}
