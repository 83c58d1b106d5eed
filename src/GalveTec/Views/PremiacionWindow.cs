/*
 * Shows a podium of the top three eligible racers from a classification, with names, pictures and
 * confetti. The window closes after ten seconds, on a mouse click, or on Escape, and Escape closes
 * every registered podium window at once. The classification constructor fills the podium, starts
 * the confetti and timer, registers the window in a static list and hooks SourceInitialized. Once
 * the native window exists, the window centres itself on the monitor that holds its owner's
 * centre. In demo mode it also opens a full-size copy on each other monitor. Monitor work areas
 * come from Win32 enumeration in device pixels and are scaled to WPF units with this window's
 * device transform.
 */
using GalveTec.Controls;
using GalveTec.Common;
using GalveTec.Models;
using Bluetooth;
using Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GalveTec.Views
{
    public partial class PremiacionWindow : Window
    {
        /// <summary>
        /// With a null device context and null clip rectangle, this calls the callback once for
        /// each display monitor.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);
        
        /// <summary>
        /// The caller must set MonitorInfo.Size before the call, as GetAllMonitors does.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo lpmi);
        
        /// <summary>
        /// The callback returns true to keep enumerating or false to stop.
        /// </summary>
        private delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref NativeRect lprcMonitor, IntPtr dwData);
        
        /// <summary>
        /// Mirrors the Win32 RECT layout, so the field order must stay as it is; Right and Bottom
        /// are edges, so width is Right minus Left.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
        
        /// <summary>
        /// Mirrors the Win32 MONITORINFO layout; the Size, Monitor, WorkArea, Flags order must
        /// match for the marshalled call to fill it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfo
        {
            public uint Size;
            public NativeRect Monitor;
            public NativeRect WorkArea;
            public uint Flags;
        }
        /// <summary>
        /// Holds at most three eligible entries after LlenarClasificacion. It is used for the
        /// fallback name index and to feed the secondary copies.
        /// </summary>
        private List<PosicionPistaModel> _clasificacion = new List<PosicionPistaModel>();
        private DispatcherTimer? _timer;
        /// <summary>
        /// Only true leads to copies on other monitors. Copies are built with false, so they never
        /// open copies of their own.
        /// </summary>
        private bool _modoDemo;
        /// <summary>
        /// Copies opened by this window; OnClosed closes them.
        /// </summary>
        private List<PremiacionWindow> _premiacionWindows = new List<PremiacionWindow>();

		/// <summary>
		/// Every window built by the classification constructor, secondary copies included, is
		/// added here; Escape closes all of them.
		/// </summary>
		private static List<PremiacionWindow> premiacionWindows = new List<PremiacionWindow>();

		/// <summary>
		/// Builds no podium data, timer or registration; it only forces the three name blocks
		/// visible.
		/// </summary>
		public PremiacionWindow()
		{
			InitializeComponent();
			
			// Asegurar visibilidad de todos los textos
			FirstName.Visibility = System.Windows.Visibility.Visible;
			SecondName.Visibility = System.Windows.Visibility.Visible;
			ThirdName.Visibility = System.Windows.Visibility.Visible;

		}

        public PremiacionWindow(ObservableCollection<PosicionPistaModel> clasificacionCompleta, bool modoDemo = false)
        {
            // Must run first so the named elements exist before they are filled.
            InitializeComponent();

            // Set before SourceInitialized fires, because ConfigurarPantallas reads it.
            _modoDemo = modoDemo;

			// Llenar clasificación
			LlenarClasificacion(clasificacionCompleta);

			//inicializar confeti
			InicializarConfeti();

            // Iniciar cierre automático DESPUÉS de llenar la clasificación
            IniciarCierreAutomatico();

            // Registrar en lista estática
            premiacionWindows.Add(this);

            // Posición y soporte multi-monitor al inicializar la ventana
            SourceInitialized += new EventHandler(PremiacionWindow_SourceInitialized);
        }

        /// <summary>
        /// Runs from SourceInitialized, so FromDevice already has a presentation source. The window
        /// positions itself before any copies are opened.
        /// </summary>
        private void ConfigurarPantallas()
        {
            CalculateAndSetPosition();
            if (_modoDemo)
            {
                MostrarEnSegundoMonitor();
            }
        }

		/// <summary>
		/// Drops racers with excluded statuses, sorts by ascending Posicion and keeps three. For
		/// example, positions 1 (JumpStart), 2, 3, 4 and 5 give a podium of 2, 3 and 4. Empty slots
		/// get placeholder text and the default picture.
		/// </summary>
		private void LlenarClasificacion(ObservableCollection<PosicionPistaModel> clasificacionCompleta)
		{
			try
			{
				
					// Null or empty input closes the window without filling anything.
					if (clasificacionCompleta == null || clasificacionCompleta.Count == 0)
				{
					this.Close();
					return;
				}

				// Top 3, excluyendo en Vivo los "No figuran" (JumpStart, Jump Start Off, Retirado, etc.)
				var elegibles = clasificacionCompleta
					.Where(pz => pz.StatusRacer != FlagStatus.JumpStart
						&& pz.StatusRacer != FlagStatus.JumpStartOff
						&& pz.StatusRacer != FlagStatus.RetiradoOff
						&& pz.StatusRacer != FlagStatus.Retirado
						&& pz.StatusRacer != FlagStatus.MandoOff)
					.OrderBy(pz => pz.Posicion)
					.Take(3)
					.ToList();
				// Assigned before LlenarPiloto runs, because the name fallback looks up the index
				// in this list.
				_clasificacion = elegibles;

				// The window also closes when every entry has an excluded status.
				if (_clasificacion.Count == 0)
				{
					this.Close();
					return;
				}

				// Llenar los 3 pilotos con espera de carga de imágenes
				LlenarPiloto(_clasificacion[0], FirstName, FirstImage, true);
				
				// With a single eligible racer, both the second and third slots fall back to the
				// placeholder.
				if (_clasificacion.Count > 1)
				{
					LlenarPiloto(_clasificacion[1], SecondName, SecondImage, false);
				}
				else
				{
					SecondName.Text = StringTable.CachedString34();
					SecondName.Visibility = System.Windows.Visibility.Visible;
					CargarImagenTestId(SecondImage, StringTable.TestIdPorDefecto());
				}
				
				if (_clasificacion.Count > 2)
				{
					LlenarPiloto(_clasificacion[2], ThirdName, ThirdImage, false);
				}
				else
				{
					ThirdName.Text = StringTable.CachedString34();
					ThirdName.Visibility = System.Windows.Visibility.Visible;
					CargarImagenTestId(ThirdImage, StringTable.TestIdPorDefecto());
				}
			}
			catch (Exception)
			{
				
				// Any failure while filling the podium closes the window.
				this.Close();
			}
		}


		/// <summary>
		/// Sets the name, a length-based font size and the picture. Any failure leaves the slot
		/// partly filled, with no error shown.
		/// </summary>
		private void LlenarPiloto(PosicionPistaModel piloto, TextBlock textBlock, Image image, bool isFirstPlace)
        {
            try
            {
				// A null name stays null after the conditional access, so it takes the fallback
				// below.
				string nombrePiloto = piloto.NombrePiloto?.Trim();

				// Aplicar fallback "Testing ID X" cuando no hay nombre
				if (string.IsNullOrWhiteSpace(nombrePiloto))
				{
					// The number is the racer's 1-based slot, so a blank name in the second slot
					// shows the prefix followed by 2.
					nombrePiloto = $"{StringTable.TestingIdResultados()}{_clasificacion.IndexOf(piloto) + 1}";
  				}

				// Calcular tamaño de fuente adaptativo según longitud del nombre
				double originalFontSize = textBlock.FontSize;
				double newFontSize = originalFontSize;

				// The size scales from the block's current FontSize. With a size of 40, a
				// 22-character name gets 34 and an 18-character name gets 36; 15 characters or
				// fewer keep 40.
				if (nombrePiloto.Length > 20)
				{
					newFontSize *= 0.85; // Reducir 15%
				}
				else if (nombrePiloto.Length > 15)
				{
					newFontSize *= 0.9; // Reducir 10%
				}
				
				textBlock.FontSize = newFontSize;

				// Establecer nombre
				textBlock.Text = nombrePiloto;
                
                // Asegurar visibilidad
                textBlock.Visibility = System.Windows.Visibility.Visible;
                
                // Cargar imagen del piloto
                if (!string.IsNullOrEmpty(piloto.ImagenPilotoPath))
                {
                    try
                    {
                        var path = piloto.ImagenPilotoPath;

                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
						// The two uploads prefixes are treated as absolute URIs. The next two
						// prefixes may be relative or absolute. Any other path must be an existing
						// local file, or the throw sends control to the default picture.
						if (path.StartsWith(StringTable.UploadsPrefijo()) || path.StartsWith(StringTable.UploadsWebPrefijo()))
						{
							bitmap.UriSource = new Uri(path, UriKind.Absolute);
						}
						else if (path.StartsWith(StringTable.CachedString74()) || path.StartsWith(StringTable.AppPrefijo()))
						{
							bitmap.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
						}
						else if (System.IO.File.Exists(path))
						{
							// Ruta absoluta local existente
							bitmap.UriSource = new Uri(path, UriKind.Absolute);
						}
						else
						{
							throw new System.IO.FileNotFoundException(
								StringTable.ImagenNoEncontrada() + path);
						}
                        // OnLoad decodes the whole image at EndInit so no file stays open. Freeze
                        // makes the bitmap immutable and usable from other threads.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        bitmap.Freeze();
                        
                        image.Source = bitmap;
                    }
                    catch (Exception)
                    {
                        // Si falla la imagen personalizada, usar imagen por defecto
                        CargarImagenTestId(image, nombrePiloto);
                    }
                }
                else
                {
                    // Sin imagen, usar imagen por defecto directamente
                    CargarImagenTestId(image, nombrePiloto);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Always loads the picture at the ImagenPilotoDefault URI. Failures are swallowed, leaving
        /// the image's previous source.
        /// </summary>
        private void CargarImagenTestId(Image image, string? numeroTestId)
        {
            try
            {
                var imageBitmap = new BitmapImage();
                imageBitmap.BeginInit();
				// The single-argument Uri constructor needs an absolute URI and throws otherwise.
				imageBitmap.UriSource = new Uri(StringTable.ImagenPilotoDefault());
                imageBitmap.CacheOption = BitmapCacheOption.OnLoad;
                imageBitmap.EndInit();
                imageBitmap.Freeze();
                
                image.Source = imageBitmap;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sizes the window to 80% by 85% of the chosen area, with minimums of 900 by 600, and
        /// centres it. For a 1920x1040 work area at a scale of 1, the size is 1536x884 at offset
        /// 192, 78.
        /// </summary>
        private void CalculateAndSetPosition()
        {
            try
            {
                double screenWidth;
                double screenHeight;
                double screenLeft;
                double screenTop;
                
                // Encontrar el monitor donde está la ventana principal
                ScreenBounds? selectedMonitor = null;
                // Without an owner, no monitor is chosen and the whole virtual screen is used.
                if (this.Owner != null)
                {
                    // Obtener el centro de la ventana principal
                    var ownerCenterX = this.Owner.Left + (this.Owner.Width / 2);
                    var ownerCenterY = this.Owner.Top + (this.Owner.Height / 2);
                    
                    // Encontrar el monitor que contiene ese punto
                    selectedMonitor = GetAllMonitors().FirstOrDefault(m => 
                        ownerCenterX >= m.X && ownerCenterX <= m.X + m.Width &&
                        ownerCenterY >= m.Y && ownerCenterY <= m.Y + m.Height);
                }
                
                if (selectedMonitor != null)
                {
                    var fromDevice = FromDevice();
                    // M11 and M22 are the horizontal and vertical device-to-WPF scale factors, for
                    // example 1/1.5 at 150% scaling.
                    screenWidth = selectedMonitor.Width * fromDevice.M11;
                    screenHeight = selectedMonitor.Height * fromDevice.M22;
                    screenLeft = selectedMonitor.X * fromDevice.M11;
                    screenTop = selectedMonitor.Y * fromDevice.M22;
                }
                else
                {
                    // Fallback: usar VirtualScreen
                    screenWidth = SystemParameters.VirtualScreenWidth;
                    screenHeight = SystemParameters.VirtualScreenHeight;
                    screenLeft = SystemParameters.VirtualScreenLeft;
                    screenTop = SystemParameters.VirtualScreenTop;
                }
                
                // Sizes come from monitor work areas in raw pixels, converted above to WPF units.
                double windowWidthCalc = screenWidth * 0.8;
                double windowHeightCalc = screenHeight * 0.85;
                
                // Asegurar mínimos razonables
                windowWidthCalc = Math.Max(windowWidthCalc, 900);
                windowHeightCalc = Math.Max(windowHeightCalc, 600);
                
                // Posicionar en el centro del área seleccionada
                this.Left = screenLeft + ((screenWidth - windowWidthCalc) / 2);
                this.Top = screenTop + ((screenHeight - windowHeightCalc) / 2);
                this.Width = windowWidthCalc;
                this.Height = windowHeightCalc;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a podium copy covering the work area of each monitor other than the owner's.
        /// Exceptions are swallowed, so copies made before a failure stay open.
        /// </summary>
        private void MostrarEnSegundoMonitor()
        {
            try
            {
				// Mostrar la misma premiación en todos los monitores restantes
				var allMonitors = GetAllMonitors();
				// With one monitor or none, nothing is opened.
				if (allMonitors.Count <= 1) return;

				// Elegir el monitor GUI como principal
				var mainMonitor = allMonitors[0];
				if (this.Owner != null)
				{
					var ownerCenterX = this.Owner.Left + (this.Owner.Width / 2);
					var ownerCenterY = this.Owner.Top + (this.Owner.Height / 2);
					var match = allMonitors.FirstOrDefault(m =>
						ownerCenterX >= m.X && ownerCenterX <= m.X + m.Width &&
						ownerCenterY >= m.Y && ownerCenterY <= m.Y + m.Height);
					if (match != null) mainMonitor = match;
				}

				// Monitor work areas are in raw pixels; this converts them to WPF units.
				var fromDevice = FromDevice();

				// Mostrar en todos los monitores que no sean el principal
				foreach (var monitor in allMonitors)
				{
					// Monitors are matched by the top-left corner of their work area only.
					if (monitor.X == mainMonitor.X && monitor.Y == mainMonitor.Y) continue;
					// The copy gets the already-filtered top three. Refiltering yields the same
					// entries, and false keeps it from spawning more copies.
					var premiacionSecundario = new PremiacionWindow(
						new System.Collections.ObjectModel.ObservableCollection<PosicionPistaModel>(_clasificacion),
						false);
					// Stops the copy from recentring itself over the owner's monitor when its
					// handle is created, so the bounds set below stay.
					premiacionSecundario.SourceInitialized -= premiacionSecundario.PremiacionWindow_SourceInitialized;
					// A WPF owned window stays above its owner and closes with it.
					premiacionSecundario.Owner = this;
					premiacionSecundario.Left = monitor.X * fromDevice.M11;
					premiacionSecundario.Top = monitor.Y * fromDevice.M22;
					premiacionSecundario.Width = monitor.Width * fromDevice.M11;
					premiacionSecundario.Height = monitor.Height * fromDevice.M22;
					premiacionSecundario.Show();
					// Tracked so OnClosed can close it. The copy's constructor has also added it
					// to the static list.
					_premiacionWindows.Add(premiacionSecundario);
				}
            }
            catch (Exception)
            {
            }
            
        }

		/// <summary>
		/// Returns each monitor's work area (the desktop area, excluding things like the taskbar)
		/// in device pixels, in enumeration order. Monitors whose info call fails are left out.
		/// </summary>
		private List<ScreenBounds> GetAllMonitors()
		{
			var monitors = new List<ScreenBounds>();
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, delegate(IntPtr hMonitor, IntPtr hdcMonitor, ref NativeRect lprcMonitor, IntPtr dwData)
			{
				var monitorInfo = new MonitorInfo();
				// GetMonitorInfo requires Size to hold the struct's byte size.
				monitorInfo.Size = (uint)Marshal.SizeOf(monitorInfo);
				
				if (GetMonitorInfo(hMonitor, ref monitorInfo))
				{
					var info = new ScreenBounds
					{
						X = monitorInfo.WorkArea.Left,
						Y = monitorInfo.WorkArea.Top,
						Width = monitorInfo.WorkArea.Right - monitorInfo.WorkArea.Left,
						Height = monitorInfo.WorkArea.Bottom - monitorInfo.WorkArea.Top
					};
					monitors.Add(info);
				}
				// Continuar enumerando siempre (retornar true)
				return true;
			}, IntPtr.Zero);
			
			return monitors;
		}

		

        /// <summary>
        /// Exceptions from starting the confetti are swallowed so the podium still shows.
        /// </summary>
        private void InicializarConfeti()
        {
            try
            {
				// Iniciar confeti
				if (Confetti != null)
				{
					Confetti.Start();
				}
				
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fires once: Timer_Tick stops the timer before closing the window.
        /// </summary>
        private void IniciarCierreAutomatico()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(10);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        /// <summary>
        /// Escape closes every registered podium, not just this one.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
			
             if (e.Key == Key.Escape)
            {
				// ToList takes a snapshot, because each Close runs OnClosed, which removes that
				// window from the static list during the loop.
				foreach (var pw in premiacionWindows.ToList())
				{
					pw._timer?.Stop();
					pw.Close();
				}
               e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Any mouse button closes only this window; the base handler is not called.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            _timer?.Stop();
            this.Close();
            e.Handled = true;
        }

        /// <summary>
        /// Stops the timer, unregisters the window and closes its visible copies. A closing copy
        /// then runs its own OnClosed and unregisters itself.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _timer?.Stop();
            _timer = null;
            
            // Remover de lista estática
            premiacionWindows.Remove(this);

            // Cerrar ventanas secundarias
            foreach (var window in _premiacionWindows)
            {
                // Copies already closed, for example by Escape, are skipped.
                if (window != null && window.IsVisible)
                {
                    window.Close();
                }
            }
            _premiacionWindows.Clear();

            base.OnClosed(e);
        }

        /// <summary>
        /// Scale from device pixels to WPF units for this window's screen; identity before it has
        /// a presentation source.
        /// </summary>
        private System.Windows.Media.Matrix FromDevice()
        {
            // Before the window has a presentation source, the identity leaves pixel values
            // unchanged.
            return PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
        }

        /// <summary>
        /// Referenced by name so MostrarEnSegundoMonitor can detach it from copies.
        /// </summary>
        private void PremiacionWindow_SourceInitialized(object? sender, EventArgs e)
        {
	        ConfigurarPantallas();
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            // Stopped first so the tick cannot fire again while the window closes.
            _timer?.Stop();
            this.Close();
        }
    }
}
