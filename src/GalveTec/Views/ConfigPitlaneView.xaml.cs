using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Localization;
using GalveTec.Models;

namespace GalveTec.Views
{
    /// <summary>
    /// Vista para configurar pitlane y velocidad del coche
    /// </summary>
    public partial class ConfigPitlaneView : Window
    {
        /// <summary>
        /// The edited copy. Slider, text box and combo handlers write into it, and Guardar saves
        /// it.
        /// </summary>
        private ConfigPitlaneModel _config = new ConfigPitlaneModel();
        /// <summary>
        /// Snapshot of the values as loaded. Cancelar copies it back into _config, so it must never
        /// share an instance with _config.
        /// </summary>
        private ConfigPitlaneModel _configOriginal = new ConfigPitlaneModel();
        /// <summary>
        /// True only while CargarConfiguracion runs, so setting control values during loading does
        /// not overwrite _config or the status text.
        /// </summary>
        private bool _inicializando = false; // Bandera para evitar actualizaciones durante inicialización
        /// <summary>
        /// Stays false until Loaded fires. Value changes raised by the constructor are ignored,
        /// even after _inicializando has been cleared.
        /// </summary>
        private bool _dataContextEstablecido = false; // Bandera para verificar si la ventana ya está cargada

        public ConfigPitlaneView()
        {
            InitializeComponent();

            // Configurar eventos después de que la ventana se cargue
            this.Loaded += ConfigPitlaneView_Loaded;

            // Inicializar valores
            CargarConfiguracion();
        }

        /// <summary>
        /// Configura eventos de los sliders
        /// </summary>
        private void ConfigurarEventos()
        {
            if (SpeedSlider != null)
            {
                SpeedSlider.ValueChanged += SliderVelocidad_ValueChanged;
            }
        }

        /// <summary>
        /// Evento Loaded de la ventana - se ejecuta después de que los controles están inicializados
        /// </summary>
        private void ConfigPitlaneView_Loaded(object sender, RoutedEventArgs e)
        {
            // A partir de aquí los cambios en los controles actualizan la configuración
            _dataContextEstablecido = true;
            // Overwrites the status message set by CargarConfiguracion as soon as the window is
            // shown.
            StatusTextBlock.Text = LN.Translator.GetAll("info_config_pitlane_lista");
        }

        /// <summary>
        /// Evento PreviewKeyDown de la ventana
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Carga la configuración actual
        /// </summary>
        private void CargarConfiguracion()
        {
            try
            {
                // Must be set before any control value is assigned. Otherwise slider ValueChanged
                // events would write partial values back into _config.
                _inicializando = true; // Activar bandera de inicialización
                _config = ConfigPitlaneModel.Cargar();
                // A field-by-field copy rather than a shared reference, so later edits to _config
                // leave the original values intact for Cancelar.
                _configOriginal = new ConfigPitlaneModel
                {
                    TiempoCargaGasolinaSegundos = _config.TiempoCargaGasolinaSegundos,
                    TiempoCargaNeumaticosSegundos = _config.TiempoCargaNeumaticosSegundos,
                    IndiceGasolina = _config.IndiceGasolina,
                    IndiceNeumaticos = _config.IndiceNeumaticos,
                    VelocidadPromedioKmh = _config.VelocidadPromedioKmh,
                    VueltasPromedioGasolina = _config.VueltasPromedioGasolina,
                    VueltasPromedioNeumaticos = _config.VueltasPromedioNeumaticos
                };

                // Actualizar sliders y cajas de texto
                FuelTimeSlider.Value = _config.TiempoCargaGasolinaSegundos;
                TextTiempoGasolina.Text = _config.TiempoCargaGasolinaSegundos.ToString();

                TireTimeSlider.Value = _config.TiempoCargaNeumaticosSegundos;
                TextTiempoNeumaticos.Text = _config.TiempoCargaNeumaticosSegundos.ToString();

                // Cargar valores (si son 0, usar los mismos valores por defecto que el modelo: 3 gasolina, 5 neumáticos)
                FuelLapsSlider.Value = _config.VueltasPromedioGasolina > 0 ? _config.VueltasPromedioGasolina : 3;
                // A stored value of 0 or less falls back to 3 fuel laps and 5 tyre laps instead of
                // pinning the slider at its minimum.
                TireLapsSlider.Value = _config.VueltasPromedioNeumaticos > 0 ? _config.VueltasPromedioNeumaticos : 5;
                // Reads the slider back rather than _config, so the box shows the fallback value
                // and the value after the slider's 1–100 clamp.
                FuelLapsTextBox.Text = FuelLapsSlider.Value.ToString();
                TireLapsTextBox.Text = TireLapsSlider.Value.ToString();

                // Loaded speed goes straight to the slider, which clamps it to 1–150; the text box
                // still shows the raw stored value.
                SpeedSlider.Value = _config.VelocidadPromedioKmh;
                SpeedTextBox.Text = _config.VelocidadPromedioKmh.ToString();

                // Must run after SpeedSlider is set, because the lap time is derived from the
                // slider value.
                ActualizarCalculoVueltasPits();
                // Runs while _inicializando is true, so the SelectionChanged handlers do not
                // overwrite the loaded index or the status text.
                SeleccionarComboBoxesPorIndice(FuelIndexComboBox, _config.IndiceGasolina);
                SeleccionarComboBoxesPorIndice(TireIndexComboBox, _config.IndiceNeumaticos);
                StatusTextBlock.Text = LN.Translator.GetAll("info_config_pitlane_cargada");
            }
            catch (Exception)
            {
                // Si hay error, usar valores por defecto
                StatusTextBlock.Text = LN.Translator.GetAll("err_config_pitlane_default");
                // Both copies are reset, so a later Cancelar restores defaults rather than values
                // from a failed load.
                _config = new ConfigPitlaneModel();
                _configOriginal = new ConfigPitlaneModel();
                // Restablecer todos los valores por defecto
                FuelTimeSlider.Value = 5;
                TextTiempoGasolina.Text = LN.Translator.GetAll("err_tendrecarga_ff_ffff");
                TireTimeSlider.Value = 5;
                TextTiempoNeumaticos.Text = LN.Translator.GetAll("err_tendrecarga_ff_ffff");
                FuelLapsSlider.Value = 3;
                FuelLapsTextBox.Text = StringTable.CachedString134();
                TireLapsSlider.Value = 5;
                TireLapsTextBox.Text = LN.Translator.GetAll("err_tendrecarga_ff_ffff");
                SpeedSlider.Value = 8;
                SpeedTextBox.Text = LN.Translator.GetAll("err_tendrecarga_ffg_fg0t0021");
                ActualizarCalculoVueltasPits();
            }
            finally
            {
                // Cleared in finally, so user edits are not ignored forever if loading throws.
                _inicializando = false; // Desactivar bandera de inicialización
            }
        }

        /// <summary>
        /// Evento cuando cambia el valor del slider de tiempo de carga de gasolina
        /// </summary>
        private void SliderTiempoGasolina_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both flags are required. Programmatic sets during loading and before Loaded must not
            // reach _config or the status text.
            if (!_inicializando && _dataContextEstablecido)
            {
                // The slider snaps to whole ticks, so truncating to int loses nothing.
                int valor = (int)e.NewValue;
                TextTiempoGasolina.Text = valor.ToString();
                if (_config != null)
                {
                    _config.TiempoCargaGasolinaSegundos = valor;
                }
                StatusTextBlock.Text = $"{LN.Translator.GetAll("info_tiempo_carga_gas")}{valor}{LN.Translator.GetAll("info_segundos_por_litro")}";
            }
        }

        /// <summary>
        /// Evento cuando se presiona Enter en el TextBox de tiempo de carga de gasolina
        /// </summary>
        private void TextTiempoGasolina_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Text that does not parse is left as it is on Enter; the slider and _config keep
                // their previous value.
                if (int.TryParse(TextTiempoGasolina.Text, out int valor))
                {
                    if (valor < 1) valor = 1;
                    if (valor > 15) valor = 15;
                    TextTiempoGasolina.Text = valor.ToString();
                    // This triggers the slider handler, which writes the same value into _config
                    // again and updates the status text.
                    FuelTimeSlider.Value = valor;
                    if (_config != null)
                    {
                        _config.TiempoCargaGasolinaSegundos = valor;
                    }
                }
                // Marks Enter as handled, so it does not reach other handlers such as a default
                // button, and then moves to the next control.
                e.Handled = true;
                TextTiempoGasolina.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Evento cuando se pierde el foco del TextBox de tiempo de carga de gasolina
        /// </summary>
        private void TextTiempoGasolina_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box applies the same 1–15 clamp as Enter. Unparsable text is replaced by
            // the slider value.
            AplicarCajaTexto(TextTiempoGasolina, 1, 15, (valor) =>
            {
                FuelTimeSlider.Value = valor;
                if (_config != null)
                {
                    _config.TiempoCargaGasolinaSegundos = valor;
                }
            });
        }

        /// <summary>
        /// Evento cuando cambia el valor del slider de tiempo de carga de neumáticos
        /// </summary>
        private void SliderTiempoNeumaticos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_inicializando && _dataContextEstablecido)
            {
                int valor = (int)e.NewValue;
                TextTiempoNeumaticos.Text = valor.ToString();
                if (_config != null)
                {
                    _config.TiempoCargaNeumaticosSegundos = valor;
                }
                StatusTextBlock.Text = $"{LN.Translator.GetAll("info_tiempo_carga_neu")}{valor}{LN.Translator.GetAll("info_segundos_por_litro")}";
            }
        }

        /// <summary>
        /// Evento cuando se presiona Enter en el TextBox de tiempo de carga de neumáticos
        /// </summary>
        private void TextTiempoNeumaticos_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (int.TryParse(TextTiempoNeumaticos.Text, out int valor))
                {
                    if (valor < 1) valor = 1;
                    if (valor > 15) valor = 15;
                    TextTiempoNeumaticos.Text = valor.ToString();
                    TireTimeSlider.Value = valor;
                    if (_config != null)
                    {
                        _config.TiempoCargaNeumaticosSegundos = valor;
                    }
                }
                e.Handled = true;
                TextTiempoNeumaticos.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Evento cuando se pierde el foco del TextBox de tiempo de carga de neumáticos
        /// </summary>
        private void TextTiempoNeumaticos_LostFocus(object sender, RoutedEventArgs e)
        {
            AplicarCajaTexto(TextTiempoNeumaticos, 1, 15, (valor) =>
            {
                TireTimeSlider.Value = valor;
                if (_config != null)
                {
                    _config.TiempoCargaNeumaticosSegundos = valor;
                }
            });
        }

        /// <summary>
        /// Evento cuando cambia el valor del slider de vueltas promedio de gasolina
        /// </summary>
        private void SliderVueltasGasolina_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_inicializando && _dataContextEstablecido)
            {
                int valor = (int)e.NewValue;
                FuelLapsTextBox.Text = valor.ToString();
                if (_config != null)
                {
                    _config.VueltasPromedioGasolina = valor;
                }
                // Ceiling rounds up so a partial final stint still counts as a pit: 100 / 30 =
                // 3.33 gives 4. The slider minimum of 1 keeps valor from being 0 here.
                int pitsNecesarias = (int)Math.Ceiling(100.0 / valor);
                StatusTextBlock.Text = $"{LN.Translator.GetAll("info_pits_gasolina_cada")}{valor}{StringTable.CachedString124()}{pitsNecesarias}{LN.Translator.GetAll("info_empiezan_al_88")}";
            }
        }

        /// <summary>
        /// Evento cuando se presiona Enter en el TextBox de vueltas promedio de gasolina
        /// </summary>
        private void TextVueltasGasolina_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (int.TryParse(FuelLapsTextBox.Text, out int valor))
                {
                    if (valor < 1) valor = 1;
                    if (valor > 100) valor = 100;
                    FuelLapsTextBox.Text = valor.ToString();
                    // Unlike the time fields, this does not write to _config; that is done by the
                    // slider handler, and again in Guardar.
                    FuelLapsSlider.Value = valor;
                }
                e.Handled = true;
                FuelLapsTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Evento cuando se pierde el foco del TextBox de vueltas promedio de gasolina
        /// </summary>
        private void TextVueltasGasolina_LostFocus(object sender, RoutedEventArgs e)
        {
            AplicarCajaTexto(FuelLapsTextBox, 1, 100, (valor) =>
            {
                // Only the slider is set; the slider handler then updates VueltasPromedioGasolina
                // and the status text.
                FuelLapsSlider.Value = valor;
            });
        }

        /// <summary>
        /// Evento cuando cambia el valor del slider de vueltas promedio de neumáticos
        /// </summary>
        private void SliderVueltasNeumaticos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_inicializando && _dataContextEstablecido)
            {
                int valor = (int)e.NewValue;
                TireLapsTextBox.Text = valor.ToString();
                if (_config != null)
                {
                    _config.VueltasPromedioNeumaticos = valor;
                }
                // Same rounding as the fuel slider: 100 / 7 = 14.29 gives 15 pits; valor is at
                // least 1 because of the slider minimum.
                int pitsNecesarias = (int)Math.Ceiling(100.0 / valor);
                StatusTextBlock.Text = $"{LN.Translator.GetAll("info_pits_neu_cada")}{valor}{StringTable.CachedString124()}{pitsNecesarias}{LN.Translator.GetAll("info_empiezan_al_88")}";
            }
        }

        /// <summary>
        /// Evento cuando se presiona Enter en el TextBox de vueltas promedio de neumáticos
        /// </summary>
        private void TextVueltasNeumaticos_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (int.TryParse(TireLapsTextBox.Text, out int valor))
                {
                    if (valor < 1) valor = 1;
                    if (valor > 100) valor = 100;
                    TireLapsTextBox.Text = valor.ToString();
                    TireLapsSlider.Value = valor;
                }
                e.Handled = true;
                TireLapsTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Evento cuando se pierde el foco del TextBox de vueltas promedio de neumáticos
        /// </summary>
        private void TextVueltasNeumaticos_LostFocus(object sender, RoutedEventArgs e)
        {
            AplicarCajaTexto(TireLapsTextBox, 1, 100, (valor) =>
            {
                TireLapsSlider.Value = valor;
            });
        }

        /// <summary>
        /// Evento cuando cambia el valor del slider de velocidad
        /// </summary>
        private void SliderVelocidad_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_inicializando && _dataContextEstablecido)
            {
                int valor = (int)e.NewValue;
                SpeedTextBox.Text = valor.ToString();
                // Speed is not stored in _config while editing; Guardar reads it from the slider.
                ActualizarCalculoVueltasPits();
                StatusTextBlock.Text = $"{LN.Translator.GetAll("info_velocidad_promedio")}{valor}{StringTable.CachedString131()}";
            }
        }

        /// <summary>
        /// Evento cuando se presiona Enter en el TextBox de velocidad
        /// </summary>
        private void TextVelocidad_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (int.TryParse(SpeedTextBox.Text, out int valor))
                {
                    if (valor < 1) valor = 1;
                    if (valor > 150) valor = 150;
                    SpeedTextBox.Text = valor.ToString();
                    SpeedSlider.Value = valor;
                    ActualizarCalculoVueltasPits();
                }
                else
                {
                    // Unparsable speed resets to 25 km/h; this field has no slider fallback in
                    // RestaurarValorVisible.
                    SpeedTextBox.Text = LN.Translator.GetAll("info_velocidad_default");
                    SpeedSlider.Value = 25;
                    ActualizarCalculoVueltasPits();
                }
                e.Handled = true;
                SpeedTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Evento cuando se pierde el foco del TextBox de velocidad
        /// </summary>
        private void TextVelocidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(SpeedTextBox.Text, out int valor))
            {
                if (valor < 1) valor = 1;
                if (valor > 150) valor = 150;
                SpeedTextBox.Text = valor.ToString();
                SpeedSlider.Value = valor;
                ActualizarCalculoVueltasPits();
            }
            else
            {
                SpeedTextBox.Text = LN.Translator.GetAll("info_velocidad_default");
                SpeedSlider.Value = 25;
                ActualizarCalculoVueltasPits();
            }
        }

        /// <summary>
        /// Evento cuando se ingresa texto en el TextBox (solo números)
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Solo permitir números
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^[0-9]+$");
        }

        /// <summary>
        /// Actualiza el cálculo de vueltas entre pits
        /// </summary>
        private void ActualizarCalculoVueltasPits()
        {
            try
            {
                // This value comes from shared global state outside this dialog; any exception
                // from the division or the format string is caught below.
                double longitudMetros = Common.VarGlobal.LongitudPistaMetros;
                // Converts km/h to m/s by multiplying by 1000 and dividing by 3600, so 90 km/h
                // becomes 25 m/s.
                double velocidadMetrosPorSegundo = (SpeedSlider.Value * 1000.0) / 3600.0;
                // Track length over speed gives seconds per lap: a 2500 m track at 25 m/s gives
                // 100 s. The slider minimum of 1 keeps the divisor above zero.
                double segundosPorVuelta = longitudMetros / velocidadMetrosPorSegundo;

                LapTimeTextBlock.Text = segundosPorVuelta.ToString(LN.Translator.GetAll("culture_id_invariant_fh6e546___fg0t003zcalc_s"));
            }
            catch (Exception)
            {
                LapTimeTextBlock.Text = StringTable.CachedString262();
            }
        }

        /// <summary>
        /// Aplica los cambios en el TextBox al slider y al config con el rango dado
        /// </summary>
        private void AplicarCajaTexto(TextBox textBox, int min, int max, Action<int> onValorAplicado)
        {
            // Values out of range are clamped and written back to the box before the callback, so
            // the box and the slider agree. Example with a range of 1–15: 20 becomes 15.
            if (int.TryParse(textBox.Text, out int valor))
            {
                if (valor < min)
                {
                    valor = min;
                    textBox.Text = valor.ToString();
                }
                else if (valor > max)
                {
                    valor = max;
                    textBox.Text = valor.ToString();
                }

                if (onValorAplicado != null)
                {
                    onValorAplicado(valor);
                }

                return;
            }

            // Unparsable text goes back to the paired slider's value. Boxes not listed in
            // RestaurarValorVisible keep their text.
            double? valorVisible = RestaurarValorVisible(textBox);
            if (valorVisible.HasValue)
            {
                textBox.Text = valorVisible.Value.ToString();
            }
        }

        /// <summary>
        /// Devuelve el valor actual del slider asociado al TextBox
        /// </summary>
        private double? RestaurarValorVisible(TextBox textBox)
        {
            // Pairs are matched by reference, so a new text box must be added here to get restored
            // on bad input.
            if (ReferenceEquals(textBox, TextTiempoGasolina))
            {
                return FuelTimeSlider.Value;
            }

            if (ReferenceEquals(textBox, TextTiempoNeumaticos))
            {
                return TireTimeSlider.Value;
            }

            if (ReferenceEquals(textBox, FuelLapsTextBox))
            {
                return FuelLapsSlider.Value;
            }

            if (ReferenceEquals(textBox, TireLapsTextBox))
            {
                return TireLapsSlider.Value;
            }

            return null;
        }

        /// <summary>
        /// Evento cuando cambia el combo de gasolina
        /// </summary>
        private void ComboVacioGasolina_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1 (no selection) is ignored, so the stored index is never
            // negative.
            if (!_inicializando && _dataContextEstablecido && FuelIndexComboBox.SelectedIndex >= 0)
            {
                _config.IndiceGasolina = FuelIndexComboBox.SelectedIndex;
                string vueltas = ConfigPitlaneModel.ObtenerTextoPorIndice(_config.IndiceGasolina);
                StatusTextBlock.Text = LN.Translator.GetAll("info_tiempo_carga_gas") + vueltas;
            }
        }

        /// <summary>
        /// Evento cuando cambia el combo de neumáticos
        /// </summary>
        private void ComboVacioNeumaticos_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_inicializando && _dataContextEstablecido && TireIndexComboBox.SelectedIndex >= 0)
            {
                _config.IndiceNeumaticos = TireIndexComboBox.SelectedIndex;
                string vueltas = ConfigPitlaneModel.ObtenerTextoPorIndice(_config.IndiceNeumaticos);
                StatusTextBlock.Text = LN.Translator.GetAll("info_tiempo_carga_neu") + vueltas;
            }
        }

        /// <summary>
        /// Selecciona un ComboBox por su índice, con validación de rango
        /// </summary>
        private void SeleccionarComboBoxesPorIndice(ComboBox comboBox, int indice)
        {
            // A stored index outside the item list falls back to 0 and is written into _config, so
            // the saved index matches what is shown.
            if (indice >= 0 && indice < comboBox.Items.Count)
            {
                comboBox.SelectedIndex = indice;
            }
            else
            {
                // Si el índice es inválido, seleccionar el primero disponible
                if (comboBox.Items.Count > 0)
                {
                    comboBox.SelectedIndex = 0;
                    // Actualizar el modelo con el índice válido
                    if (comboBox == FuelIndexComboBox)
                    {
                        _config.IndiceGasolina = 0;
                    }
                    else if (comboBox == TireIndexComboBox)
                    {
                        _config.IndiceNeumaticos = 0;
                    }
                }
                else
                {
                    // Reached only when the combo has no items.
                    comboBox.SelectedIndex = 0; // Último recurso
                }
            }
        }

        /// <summary>
        /// Evento cuando se hace clic en guardar
        /// </summary>
        private void ButtonGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Actualizar config directamente con los valores de los sliders
                int vueltasGasolina = (int)FuelLapsSlider.Value;
                int vueltasNeumaticos = (int)TireLapsSlider.Value;
                int velocidad = (int)SpeedSlider.Value;

                _config.VueltasPromedioGasolina = vueltasGasolina;
                _config.VueltasPromedioNeumaticos = vueltasNeumaticos;
                _config.VelocidadPromedioKmh = velocidad;

                // If saving throws, the dialog stays open with the edits, and the error message is
                // shown.
                _config.Guardar();
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{LN.Translator.GetAll("err_info_config_pitlane_save")}{ex.Message}", StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Evento cuando se hace clic en cancelar
        /// </summary>
        private void ButtonCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Restaurar configuración original
            if (_configOriginal != null)
            {
                // Restores values into the same _config instance, so code holding that reference
                // does not keep unsaved edits.
                _config.TiempoCargaGasolinaSegundos = _configOriginal.TiempoCargaGasolinaSegundos;
                _config.TiempoCargaNeumaticosSegundos = _configOriginal.TiempoCargaNeumaticosSegundos;
                _config.IndiceGasolina = _configOriginal.IndiceGasolina;
                _config.IndiceNeumaticos = _configOriginal.IndiceNeumaticos;
                _config.VelocidadPromedioKmh = _configOriginal.VelocidadPromedioKmh;
                _config.VueltasPromedioGasolina = _configOriginal.VueltasPromedioGasolina;
                _config.VueltasPromedioNeumaticos = _configOriginal.VueltasPromedioNeumaticos;
            }

            DialogResult = false;
            Close();
        }
    }
}
