using System;
using System.Collections.Generic;
using System.Windows;
using Localization;
using GalveTec.Controls;

namespace Bluetooth
{
    /// <summary>
    /// Gestor estático para el control de eventos de PopupPersonalizado
    /// </summary>
    public static class PopupManager
    {
        // Diccionario para rastrear popups por ventana
        private static readonly Dictionary<Window, PopupPersonalizado> popups = 
            new Dictionary<Window, PopupPersonalizado>();

        // Callbacks de cancelación registrados por ventana
        private static readonly Dictionary<Window, Action> callbacks = 
            new Dictionary<Window, Action>();

        // Acciones que retiran los manejadores suscritos al popup de cada ventana
        private static readonly Dictionary<Window, Action> desuscripciones = 
            new Dictionary<Window, Action>();

        #region Eventos Globales
        /// <summary>
        /// Evento global cuando se cancela un popup
        /// </summary>
        public static event EventHandler<PopupEventArgs> PopupCancelado;

        /// <summary>
        /// Evento global cuando se completa un popup con timeout
        /// </summary>
        public static event EventHandler<PopupEventArgs> PopupTimeout;

        /// <summary>
        /// Evento global cuando se cierra un popup
        /// </summary>
        public static event EventHandler<PopupEventArgs> PopupCerrado;

        /// <summary>
        /// Evento global cuando se completa un popup con exito
        /// </summary>
        public static event EventHandler<PopupEventArgs> PopupCerradoConExito;

        /// <summary>
        /// Evento global cuando se muestra un popup
        /// </summary>
        public static event EventHandler<PopupEventArgs> PopupMostrado;

        /// <summary>
        /// Evento global cuando se reinicia un popup
        /// </summary>
        public static event EventHandler<PopupEventArgs> PopupReiniciado;
        #endregion

        #region Configuración de Ventanas
        /// <summary>
        /// Configura una ventana para usar el popup personalizado
        /// </summary>
        public static void Register(Window ventana, PopupPersonalizado popup)
        {
            // Only the first popup registered for a window is kept: a second call with another
            // popup for the same window is ignored and its events are never subscribed. Nothing is
            // shown here; this only links the window to its popup.
            if (!popups.ContainsKey(ventana))
            {
                // The dictionary is not locked, so registration is expected to happen from one
                // thread; the other methods only touch it on the UI thread or read it before
                // dispatching.
                popups[ventana] = popup;
                // Subscribing happens once per registration. Close removes the entry and these
                // handlers, so registering the same popup again adds a single set.
                SubscribeEvents(ventana, popup);
            }
        }

        /// <summary>
        /// Oculta el popup de una ventana y elimina su registro
        /// </summary>
        public static void Close(Window ventana)
        {
            // Hide, the dictionary removal, the callback removal and the handler removal are tried
            // in this order, and any exception from any of them is swallowed, so Close never throws.
            try
            {
                // Hide runs before the entry is removed, because Hide looks the popup up in the
                // dictionary and would do nothing once it is gone.
                Hide(ventana);
                popups.Remove(ventana);
                RemoveCallback(ventana);
                if (desuscripciones.TryGetValue(ventana, out Action desuscribir))
                {
                    desuscripciones.Remove(ventana);
                    desuscribir();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Muestra el popup de una ventana con texto y configuracion opcional
        /// </summary>
        public static void ShowWithOptions(Window ventana, string texto, bool cerrable = true, bool persistente = false, 
            int timeoutSegundos = 0, string titulo = "Información", Action callbackCancelado = null, bool mostrarPie = true, 
            string textoBotonCancelar = null, bool? mostrarBarra = null, bool? barraIndeterminada = null, 
            int? altoBarra = null, string colorBarra = null, bool? mostrarBotonCancelar = null)
        {
            // The lookup and every popup call run on the window's dispatcher. If the window has no
            // popup, the InvalidOperationException is raised inside the dispatched action and
            // reaches the caller through Dispatcher.Invoke.
            RunOnUiThread(ventana, () => {
                if (!popups.TryGetValue(ventana, out PopupPersonalizado popup))
                {
                    throw new InvalidOperationException(StringTable.NoPopupAssigned() + ventana.Title);
                }

                // ShowPopup runs first and the bar and button settings are applied on top of it,
                // so an omitted (null) setting keeps whatever value the popup holds after
                // ShowPopup.
                popup.ShowPopup(texto, cerrable, persistente, timeoutSegundos, titulo, callbackCancelado, mostrarPie);

                // Configuraciones especiales de la barra de progreso
                if (mostrarBarra.HasValue || barraIndeterminada.HasValue || 
                    altoBarra.HasValue || colorBarra != null)
                {
                    // Each null argument falls back to the popup's current value, so only the
                    // settings actually given change. For example, passing only colorBarra keeps
                    // the current visibility, mode and height.
                    popup.ConfigureProgressBar(
                        mostrarBarra ?? popup.MostrarBarra,
                        barraIndeterminada ?? popup.BarraIndeterminada,
                        altoBarra ?? popup.HeightBarra,
                        colorBarra ?? popup.ColorBarra
                    );
                }
                if (mostrarBotonCancelar.HasValue)
                {
                    // The value named for the cancel button is passed to SetShowTimeRemaining; the
                    // popup method decides what it shows.
                    popup.SetShowTimeRemaining(mostrarBotonCancelar.Value);
                }

                // Configurar texto del botón cancelar
                if (!string.IsNullOrEmpty(textoBotonCancelar))
                {
                    popup.SetCancelButtonText(textoBotonCancelar);
                }

                // Registrar callback de cancelación
                if (callbackCancelado != null)
                {
                    // The cancel callback is stored both in the popup, through ShowPopup, and here
                    // for InvokeCancelCallback. A null argument leaves any callback already stored
                    // for the window in place.
                    callbacks[ventana] = callbackCancelado;
                }
            });
        }

        /// <summary>
        /// Actualiza el contenido de un popup visible
        /// </summary>
        public static void UpdatePopup(Window ventana, string mensaje = null, string subtitulo = null, int? progreso = null,
            bool? cerrable = null, bool? persistente = null, Action callbackCancelado = null, bool? ocupado = null,
            string titulo = null, bool? mostrarBarra = null, bool? barraIndeterminada = null, int? altoBarra = null,
            string colorBarra = null, bool? mostrarBotonCancelar = null)
        {
            RunOnUiThread(ventana, () => {
                try
                {
                    // Updates are dropped silently when the window has no popup or its popup is
                    // hidden, unlike ShowWithOptions, which throws.
                    if (!popups.TryGetValue(ventana, out PopupPersonalizado popup) || !popup.EstaVisible)
                    {
                        return;
                    }

                    if (!string.IsNullOrEmpty(mensaje))
                    {
                        popup.SetMessage(mensaje);
                    }
                    if (!string.IsNullOrEmpty(subtitulo))
                    {
                        // subtitulo and titulo both go to SetTitle;
                        // cerrable and persistente are accepted but never applied.
                        popup.SetTitle(subtitulo);
                    }
                    if (callbackCancelado != null)
                    {
                        callbacks[ventana] = callbackCancelado;
                    }
                    if (!string.IsNullOrEmpty(titulo))
                    {
                        popup.SetTitle(titulo);
                    }

                    // Unlike ShowWithOptions, a value in mostrarBotonCancelar alone also
                    // re-applies the progress bar, with its current settings.
                    if (mostrarBarra.HasValue || barraIndeterminada.HasValue || altoBarra.HasValue ||
                        colorBarra != null || mostrarBotonCancelar.HasValue)
                    {
                        popup.ConfigureProgressBar(
                            mostrarBarra ?? popup.MostrarBarra,
                            barraIndeterminada ?? popup.BarraIndeterminada,
                            altoBarra ?? popup.HeightBarra,
                            colorBarra ?? popup.ColorBarra
                        );
                        if (mostrarBotonCancelar.HasValue)
                        {
                            popup.SetShowTimeRemaining(mostrarBotonCancelar.Value);
                        }
                    }

                    // Only a positive progreso restarts the countdown; null, zero and negative
                    // values leave it as it is.
                    if (progreso.HasValue && progreso.Value > 0)
                    {
                        popup.StartCountdown(progreso.Value);
                    }
                    if (ocupado.HasValue)
                    {
                        // ocupado runs after the bar settings above and overrides only the
                        // visibility, keeping the mode, height and color just set.
                        popup.ConfigureProgressBar(ocupado.Value, popup.BarraIndeterminada, popup.HeightBarra, popup.ColorBarra);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Reinicia el popup de una ventana con texto y configuracion opcional
        /// </summary>
        public static void Restart(Window ventana, string texto, bool cerrable = true, bool persistente = false,
            int timeoutSegundos = 0, string titulo = "Información", Action callbackCancelado = null, bool mostrarPie = true,
            string textoBotonCancelar = null, bool? mostrarBarra = null, bool? barraIndeterminada = null,
            int? altoBarra = null, string colorBarra = null, bool? mostrarBotonCancelar = null)
        {
            RunOnUiThread(ventana, () => {
                if (!popups.TryGetValue(ventana, out PopupPersonalizado popup))
                {
                    throw new InvalidOperationException(StringTable.NoPopupAssigned() + ventana.Title);
                }

                // This matches ShowWithOptions, except that it calls ShowPopupDelayed and
                // registers the callback before the button text.
                popup.ShowPopupDelayed(texto, cerrable, persistente, timeoutSegundos, titulo, callbackCancelado, mostrarPie);

                // Configuraciones especiales de la barra de progreso
                if (mostrarBarra.HasValue || barraIndeterminada.HasValue || 
                    altoBarra.HasValue || colorBarra != null)
                {
                    popup.ConfigureProgressBar(
                        mostrarBarra ?? popup.MostrarBarra,
                        barraIndeterminada ?? popup.BarraIndeterminada,
                        altoBarra ?? popup.HeightBarra,
                        colorBarra ?? popup.ColorBarra
                    );
                }
                if (mostrarBotonCancelar.HasValue)
                {
                    popup.SetShowTimeRemaining(mostrarBotonCancelar.Value);
                }

                // Registrar callback de cancelación
                if (callbackCancelado != null)
                {
                    callbacks[ventana] = callbackCancelado;
                }

                // Configurar texto del botón cancelar
                if (!string.IsNullOrEmpty(textoBotonCancelar))
                {
                    popup.SetCancelButtonText(textoBotonCancelar);
                }
            });
        }
        #endregion

        #region Ocultar Popup
        /// <summary>
        /// Oculta el popup de una ventana
        /// </summary>
        public static void Hide(Window ventana)
        {
            RunOnUiThread(ventana, () => {
                try
                {
                    // An unregistered window is a no-op. The registration is kept, so the popup
                    // can be shown again without calling Register.
                    if (popups.TryGetValue(ventana, out PopupPersonalizado popup))
                    {
                        // Hiding also drops the cancel callback, so a later InvokeCancelCallback
                        // does nothing until a callback is registered again.
                        popup.HidePopup(false, false);
                        RemoveCallback(ventana);
                    }
                }
                catch (Exception)
                {
                }
            });
        }
        #endregion

        #region Configuración de Barra de Progreso
        /// <summary>
        /// Inicia la cuenta atrás del popup
        /// </summary>
        public static void SetProgress(Window ventana, int tiempoSegundos = 0)
        {
            RunOnUiThread(ventana, () => {
                if (popups.TryGetValue(ventana, out PopupPersonalizado popup))
                {
                    // A zero default is passed straight through; how the popup handles zero is up
                    // to StartCountdown.
                    popup.StartCountdown(tiempoSegundos);
                }
            });
        }

        /// <summary>
        /// Amplía la cuenta atrás del popup
        /// </summary>
        public static void SetTimeout(Window ventana, int tiempoSegundos)
        {
            RunOnUiThread(ventana, () => {
                if (popups.TryGetValue(ventana, out PopupPersonalizado popup))
                {
                    popup.ExtendCountdown(tiempoSegundos);
                }
            });
        }

        /// <summary>
        /// Obtiene el tiempo restante del popup
        /// </summary>
        public static int GetRemainingTime(Window ventana)
        {
            // The lookup runs on the calling thread and only the read runs on the dispatcher; an
            // unregistered window reports 0 seconds.
            if (popups.TryGetValue(ventana, out PopupPersonalizado popup))
            {
                // Dispatcher.Invoke blocks until the UI thread answers, so calling this from a
                // thread the UI thread is waiting on deadlocks.
                return ventana.Dispatcher.Invoke(() => popup.TiempoRestante);
            }
            return 0;
        }

        /// <summary>
        /// Verifica si el popup de una ventana está visible
        /// </summary>
        public static bool IsVisible(Window ventana)
        {
            return popups.TryGetValue(ventana, out PopupPersonalizado popup) && 
                   ventana.Dispatcher.Invoke(() => popup.EstaVisible);
        }

        /// <summary>
        /// Configura el estado de la barra de progreso del popup (mostrar y animación)
        /// </summary>
        public static void ShowProgressBar(Window ventana, bool visible, bool indeterminada = true, int height = 20, string colorBarra = "Blue")
        {
            RunOnUiThread(ventana, () => {
                try
                {
                    if (!popups.TryGetValue(ventana, out PopupPersonalizado popup))
                    {
                        // This exception is caught just below, so an unregistered window is a
                        // silent no-op here, unlike ShowWithOptions.
                        throw new InvalidOperationException(StringTable.NoPopupAssigned() + ventana.Title);
                    }
                    popup.ConfigureProgressBar(visible, indeterminada, height, colorBarra);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Configura la visibilidad del botón cancelar del popup 
        /// </summary>
        public static void SetCancelButtonVisible(Window ventana, bool visible)
        {
            RunOnUiThread(ventana, () => {
                try
                {
                    if (!popups.TryGetValue(ventana, out PopupPersonalizado popup))
                    {
                        throw new InvalidOperationException(StringTable.NoPopupAssigned() + ventana.Title);
                    }
                    popup.SetShowTimeRemaining(visible);
                }
                catch (Exception)
                {
                }
            });
        }
        #endregion

        /// <summary>
        /// Ejecuta el callback de cancelación registrado para una ventana
        /// </summary>
        public static void InvokeCancelCallback(Window ventana)
        {
            // The callback runs on the calling thread without dispatching. Its exceptions are
            // swallowed and it is removed afterwards, so it runs at most once.
            if (callbacks.TryGetValue(ventana, out Action callback))
            {
                try
                {
                    callback();
                }
                catch (Exception)
                {
                }
                finally
                {
                    RemoveCallback(ventana);
                }
            }
        }

        // Métodos auxiliares para la gestión interna del popup

        /// <summary>
        /// Suscribe los eventos del popup a los eventos estáticos
        /// </summary>
        private static void SubscribeEvents(Window ventana, PopupPersonalizado popup)
        {
            // Cancellation, timeout and success each end the popup's life, so they drop the stored
            // callback after raising the global event. Plain close, show and restart keep it.
            void OnCancelado(object s, EventArgs e) { PopupCancelado?.Invoke(s, new PopupEventArgs(ventana)); RemoveCallback(ventana); }
            void OnTimeout(object s, EventArgs e) { PopupTimeout?.Invoke(s, new PopupEventArgs(ventana)); RemoveCallback(ventana); }
            void OnCerrado(object s, EventArgs e) { PopupCerrado?.Invoke(s, new PopupEventArgs(ventana)); }
            void OnCerradoConExito(object s, EventArgs e) { PopupCerradoConExito?.Invoke(s, new PopupEventArgs(ventana)); RemoveCallback(ventana); }
            void OnMostrado(object s, EventArgs e) { PopupMostrado?.Invoke(s, new PopupEventArgs(ventana)); }
            void OnReiniciado(object s, EventArgs e) { PopupReiniciado?.Invoke(s, new PopupEventArgs(ventana)); }

            popup.PopupCancelado       += OnCancelado;
            popup.PopupTimeout         += OnTimeout;
            popup.PopupCerrado         += OnCerrado;
            popup.PopupCerradoConExito += OnCerradoConExito;
            popup.PopupMostrado        += OnMostrado;
            popup.PopupReiniciado      += OnReiniciado;

            desuscripciones[ventana] = () =>
            {
                popup.PopupCancelado       -= OnCancelado;
                popup.PopupTimeout         -= OnTimeout;
                popup.PopupCerrado         -= OnCerrado;
                popup.PopupCerradoConExito -= OnCerradoConExito;
                popup.PopupMostrado        -= OnMostrado;
                popup.PopupReiniciado      -= OnReiniciado;
            };
        }

        /// <summary>
        /// Ejecuta una acción en el hilo de la UI
        /// </summary>
        private static void RunOnUiThread(Window ventana, Action action)
        {
            // When already on the UI thread the action runs directly; calling Dispatcher.Invoke
            // from that thread would also run it inline, so the check only skips the dispatch
            // step.
            if (ventana.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke is synchronous, so every public method returns only after its action has
                // finished, and exceptions thrown in the action propagate to the caller.
                ventana.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Remueve el callback de un popup
        /// </summary>
        private static void RemoveCallback(Window ventana)
        {
            callbacks.Remove(ventana);
        }

        /// <summary>
        /// Verifica si una ventana tiene popup asignado
        /// </summary>
        public static bool HasPopup(Window ventana)
        {
            return popups.ContainsKey(ventana);
        }

        /// <summary>
        /// Obtiene el popup de una ventana específica
        /// </summary>
        public static PopupPersonalizado GetPopup(Window ventana)
        {
            popups.TryGetValue(ventana, out PopupPersonalizado popup);
            return popup;
        }

        /// <summary>
        /// Verifica si una ventana tiene popup visible
        /// </summary>
        public static bool IsPopupVisible(Window ventana)
        {
            // This behaves the same as IsVisible.
            return popups.TryGetValue(ventana, out PopupPersonalizado popup) && 
                   ventana.Dispatcher.Invoke(() => popup.EstaVisible);
        }
    }

    /// <summary>
    /// Argumentos de evento para popups que pasan la ventana
    /// </summary>
    public class PopupEventArgs : EventArgs
    {
        private readonly Window _ventana;
        private readonly DateTime _timestamp;

        public Window Ventana => _ventana;
        public DateTime Timestamp => _timestamp;

        public PopupEventArgs(Window ventana)
        {
            _ventana = ventana;
            // Local time taken when the event is raised, not when the popup changed state.
            _timestamp = DateTime.Now;
        }
    }
}
