/*
 * Adds background and dispatcher helpers to the pilot assignment window. Two wrappers run
 * duplicate removal and text import on the thread pool. Elimination first checks the Bluetooth
 * link and asks the user to confirm, then attaches handlers to the link's ELIM_OK notification and
 * the popup timeout, and sets the global state to ELIM. The sync methods return early while
 * isSaving is set; otherwise they queue assignment or reset work on the UI dispatcher.
 */
using Localization;
using Bluetooth;
using GalveTec.Common;
using GalveTec.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace GalveTec
{
    /// <summary>
    /// Window para gestión de asignación de mandos y coches a pilotos
    /// </summary>
    public partial class MandosCochesPilotos : Window
    {
        #region Tipos

        /// <summary>
        /// Mixes lifecycle states, numbered 0 to 5, with cell kinds. The cell kinds continue
        /// implicitly from 6, so Number is 6, Combo is 7 and Actions is 11.
        /// </summary>
        public enum ColumnKind
        {
            Idle = 0,
            Starting = 1,
            Running = 2,
            Paused = 3,
            Stopping = 4,
            Stopped = 5,
            // Tipos de celda que usa columnSpecs
            Number,
            Combo,
            Image,
            Slider,
            Checkbox,
            Actions,
        }

        #endregion

        #region Tareas en segundo plano

        /// <summary>
        /// Runs RemoveDuplicates on a thread-pool thread and hands its int result back to the
        /// awaiting caller.
        /// </summary>
        private async Task<int> ComputeAsync()
        {
            return await Task.Run(() => RemoveDuplicates());
        }

        private async Task<int> ComputeBackgroundAsync()
        {
            return await Task.Run(() => ImportFromText());
        }

        private async void RunBackgroundWork()
        {
            // Invoke blocks until ShowInitialNotice has run on the UI thread.
            Application.Current.Dispatcher.Invoke(ShowInitialNotice);
            await Task.CompletedTask;
        }

        #endregion

        #region Eliminación de coches

        private async Task ConfirmEliminationAsync(int carNumber)
        {
            // Created before the try block so the catch can pass it to the error handler.
            var subscription = new ElimSubscription
            {
                owner = this,
                popupTimeoutHandler = null,
                cancelHandler = null
            };

            try
            {
                // The null-conditional check rejects both a missing link and one that is not
                // connected.
                if (bluetoothLink?.IsConnected != true)
                {
                    ShowWarning(StringTable.gmf());
                    return;
                }

                string pregunta = $"{StringTable.gmy()}{carNumber}{StringTable.gmz()}";
                // Any answer other than Yes leaves without subscribing or changing state.
                if (MessageBox.Show(pregunta + StringTable.gna(), StringTable.gnb(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The slot is recorded before any handler is attached.
                pendingElimSlot = carNumber;
                // Keeping these exact delegate instances on the subscription lets them be removed
                // later with -=, because removal only matches the same delegates.
                subscription.cancelHandler = subscription.StartResetAsync;
                subscription.popupTimeoutHandler = subscription.OnPopupTimeout;
                bluetoothLink.NotificacionELIM_OK += subscription.cancelHandler;
                PopupManager.PopupTimeout += subscription.popupTimeoutHandler;

                PopupManager.ShowWithOptions(this, $"{StringTable.gnc()}{carNumber}{StringTable.gjg()}", true, false, 30, StringTable.gnd(), null, false, null, null, null, null, null, null);
                // The state changes only after the popup has been shown.
                EstadoGlobal.EstadoActual = EstadoAT.ELIM;

                await ShowMessageAsync($"{StringTable.CachedString169()}{carNumber.ToString(StringTable.fva())}{StringTable.gao()}{carNumber}", 0);
            }
            catch (Exception ex)
            {
                // Bundles the subscription with the exception and runs ShowErrorAndReset on the
                // dispatcher.
                var errorHandler = new ErrorPopupHandler
                {
                    handler = subscription,
                    exception = ex
                };
                await Application.Current.Dispatcher.InvokeAsync(errorHandler.ShowErrorAndReset);
            }
        }

        #endregion

        #region Sincronización de asignaciones

        private async void SafeDispatchAsync(int carIndex)
        {
            var reset = new PendingPosMemReset
            {
                owner = this,
                posMem = carIndex
            };

            // While saving, the request is dropped silently, with nothing logged or queued.
            if (isSaving) return;

            try
            {
                await Application.Current.Dispatcher.InvokeAsync(reset.ResetPending);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, after the prefix string.
                LogEntry(StringTable.gne() + ex.Message);
            }
        }

        private async void SyncDriverCarAsync(int carIndex)
        {
            var context = new CarContext
            {
                posMem = carIndex,
                owner = this
            };

            if (isSaving) return;

            try
            {
                var match = new DriverCarMatch { parent = context };
                // Takes the first mando and the first coche that match the position. For example,
                // with carIndex 3, a mando at position 3 and no coche there, the match is
                // incomplete.
                match.mando = dataModel.Mandos.FirstOrDefault(m => match.parent.MatchesPosMem(m));
                match.coche = dataModel.Coches.FirstOrDefault(c => match.parent.MatchesPosMem(c));

                // Assign runs only when both sides were found; otherwise the position is logged
                // instead.
                if (match.mando != null && match.coche != null)
                {
                    await Application.Current.Dispatcher.InvokeAsync(match.Assign);
                }
                else
                {
                    await Application.Current.Dispatcher.InvokeAsync(match.parent.LogPosMem);
                }
            }
            catch (Exception ex)
            {
                LogEntry(StringTable.gnf() + ex.Message);
            }
        }

        #endregion
    }
}
