/*
 * Drives this window's exchange with the track over a Bluetooth link. Commands are built as text
 * and sent through ShowMessageAsync, which checks the connection and reports send failures itself
 * instead of throwing. The MEMO and PARE runs subscribe popup and link notification handlers, show
 * a popup, set the global state, and then send the opening command; the track's replies arrive
 * through those handlers. StartupAsync returns the window to its listing state, and ReloadAsync
 * rebuilds the grid around it. The isRefreshing and isSaving flags are set when a run starts and
 * are cleared by StartupAsync.
 */
using Bluetooth;
using Localization;
using GalveTec.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace GalveTec
{
    public partial class MandosCochesPilotos : Window
    {
        /// <summary>
        /// Sends up to three field updates, awaiting each one so the track receives them in a fixed
        /// order: the slot value, then the mode, then either the select command (recovery) or the
        /// row delete.
        /// </summary>
        private async Task SetStatusAsync(int carId, int slot, int mode, bool isRecovery)
        {
            await SwapRowsAsync(carId, slot);
            await CheckLapAsync(carId, mode);
            if (isRecovery)
                await SelectRowAsync(carId);
            else
                await DeleteRowAsync(carId);
        }

        /// <summary>
        /// These async void wrappers let callback code start the async work without awaiting it.
        /// They return no Task, so no caller can observe an exception that escapes them.
        /// </summary>
        private async void RunStartup()
        {
            await StartupAsync();
        }

        private async void RunRefresh()
        {
            await RefreshAsync();
        }

        private async void RunInitializeData()
        {
            await InitializeDataAsync();
        }

        private async Task ConfirmSyncAsync()
        {
            // The sync runs only on a Yes answer with an existing, connected link. When that test
            // fails, the warning appears only if the link exists and reports disconnected. A null
            // link yields null from ?. rather than false, so nothing is shown.
            if (MessageBox.Show(StringTable.gmd(), StringTable.gme(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes
                && bluetoothLink != null && bluetoothLink.IsConnected)
            {
                await SyncDataAsync();
            }
            else if (bluetoothLink?.IsConnected == false)
            {
                ShowWarning(StringTable.gmf());
            }
        }

        private async Task SelectRowAsync(int carId)
        {
            await UpdateFieldAsync(carId, StringTable.gls(), StringTable.gmg());
        }

        private async Task ShowMessageAsync(string text, int number)
        {
            try
            {
                // `?? false` treats a missing link as disconnected. The log entry is written only
                // after the send has completed. Any exception from the send is caught and shown
                // here, so callers do not receive it.
                if (bluetoothLink?.IsConnected ?? false)
                {
                    await bluetoothLink.SendWithTimeoutAsync(text, number);
                    LogEntry(string.Concat(StringTable.gmh(), text));
                }
                else
                    ShowWarning(StringTable.gmf());
            }
            catch (Exception ex)
            {
                ShowError(string.Concat(StringTable.gmi(), ex.Message), StringTable.CachedString19());
            }
        }

        private async Task UpdateFieldAsync(int carId, string field, string value)
        {
            // The command is laid out as a prefix, the formatted car id, a separator, the field
            // name, the same separator, and the value. For example, car 3, field F and value 7
            // give prefix, the formatted "3", separator, F, separator, "7".
            string command = string.Concat(StringTable.CachedString169(), carId.ToString(StringTable.fva()), StringTable.fyb(), field, StringTable.fyb(), value);
            await ShowMessageAsync(command, 0);
        }

        private async Task SendProbeAsync()
        {
            try
            {
                await ShowMessageAsync(StringTable.gmj(), 0);
            }
            catch (Exception ex) { LogEntry(string.Concat(StringTable.gmk(), ex.Message)); }
        }

        private async Task CheckLapAsync(int carId, int value)
        {
            await UpdateFieldAsync(carId, StringTable.gak(), value.ToString());
        }

        private async Task SwapRowsAsync(int carId, int value)
        {
            await UpdateFieldAsync(carId, StringTable.gml(), value.ToString());
        }

        /// <summary>
        /// This async void method has no awaits, so it runs synchronously. The order matters: the
        /// grid is cleared, the model is loaded, the grid is built from that model, and only then
        /// is a layout pass scheduled. A failure at any step is shown as an error instead of
        /// propagating.
        /// </summary>
        private async void ReloadGridAsync()
        {
            try
            {
                ClearGrid();
                LoadDataModel();
                BuildGrid();
                ScheduleLayoutUpdate();
            }
            catch (Exception ex)
            {
                ShowError(string.Concat(StringTable.gmm(), ex.Message), StringTable.CachedString19());
            }
        }

        private async Task StartMemoAsync()
        {
            try
            {
                var handlers = new MemoPopupHandlers();
                handlers.owner = this;
                // The flag stays set until StartupAsync clears it.
                isRefreshing = true;
                handlers.isClosed = false;
                // handlers.Detach removes these subscriptions when the popup closes, so repeated
                // runs do not stack handlers.
                bluetoothLink.NotificacionMEMOBegin += handlers.SetClosedFlag;
                // The reset-ok notification goes directly to this window's
                // SynchronizeOnDispatcher, not to the handlers object.
                bluetoothLink.NotificacionMEMOResetOk += SynchronizeOnDispatcher;
                PopupManager.PopupTimeout += handlers.OnPopupTimeout;
                PopupManager.PopupCerrado += handlers.OnPopupClosed;
                // The popup and the subscriptions are in place before the state changes and the
                // command is sent, so the track's reply already has a listener.
                PopupManager.ShowWithOptions(this, StringTable.gmn(), true, false, 5, StringTable.gmo(), null, true, null, null, null, null, null, null);
                GalveTec.Common.EstadoGlobal.EstadoActual = GalveTec.Common.EstadoAT.MEMO;
                await ShowMessageAsync(StringTable.gmp(), 0);
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown.
                ShowError(ex);
            }
        }

        private async Task StartPareVerificationAsync()
        {
            try
            {
                var cleanup = new PairingCleanupHandler();
                cleanup.owner = this;
                // When the link is missing or disconnected, the method returns before any flag,
                // subscription or state change.
                if (bluetoothLink?.IsConnected != true)
                {
                    ShowWarning(StringTable.gmf());
                    return;
                }
                // isSaving marks a PARE run in progress until StartupAsync, or the catch below,
                // clears it.
                isSaving = true;
                LogEntry(StringTable.gmq());
                cleanup.timeoutHandler = null;
                cleanup.cancelledHandler = null;
                cleanup.pareOkHandler = null;
                cleanup.duplicatesHandler = null;
                cleanup.cleanupDoneHandler = null;
                cleanup.conflictHandler = null;
                // Duplicate, clean-up-done and conflict notifications are forwarded to this
                // window's methods. Timeout and cancel both go to the cleanup object's cancel
                // handler, and PARE_OK starts its clean-up.
                cleanup.duplicatesHandler = ApplyOnDispatcher;
                cleanup.cleanupDoneHandler = ReloadOnDispatcher;
                cleanup.conflictHandler = DispatchListAction;
                cleanup.timeoutHandler = cleanup.OnPopupCancelled;
                cleanup.cancelledHandler = cleanup.OnPopupCancelled;
                cleanup.pareOkHandler = cleanup.StartCleanup;
                PopupManager.PopupTimeout += cleanup.timeoutHandler;
                // Cancelling the popup ends the run the same way a timeout does.
                PopupManager.PopupCancelado += cleanup.cancelledHandler;
                bluetoothLink.NotificacionPARE_OK += cleanup.pareOkHandler;
                bluetoothLink.NotificacionPARE_DuplicadosEncontrados += cleanup.duplicatesHandler;
                bluetoothLink.NotificacionPARE_LimpiezaCompletada += cleanup.cleanupDoneHandler;
                bluetoothLink.NotificacionConflictoVinculacion += cleanup.conflictHandler;
                PopupManager.ShowWithOptions(this, StringTable.gmr(), true, false, 150, StringTable.gms(), null, true, null, true, true, null, StringTable.ggk(), true);
                // The state is set to PARE before the command is sent, so replies are handled as
                // part of this run.
                GalveTec.Common.EstadoGlobal.EstadoActual = GalveTec.Common.EstadoAT.PARE;
                await ShowMessageAsync(StringTable.gmt(), 0);
                LogEntry(StringTable.gmu());
            }
            catch (Exception ex)
            {
                // A failure undoes the start of the run: the flag is cleared, the popup is hidden,
                // the error is logged and shown, and the state returns to the listing.
                isSaving = false;
                PopupManager.Hide(this);
                LogEntry(string.Concat(StringTable.gmv(), ex.Message));
                ShowError(string.Concat(StringTable.gmw(), ex.Message), StringTable.CachedString19());
                GalveTec.Common.EstadoGlobal.EstadoActual = GalveTec.Common.EstadoAT.MCP_Listado;
                LogEntry(StringTable.gmx());
            }
        }

        #region Carga, sincronización y avisos de la pista

        /// <summary>
        /// Slot whose delete was confirmed and sent to the track; StartupAsync unplaces its
        /// handset and car once the track has answered.
        /// </summary>
        private int pendingElimSlot;

        /// <summary>
        /// Puts the window back in its listing state. After a delete answered by the track, the
        /// handset and car of that slot are unplaced in the store (PosMem 0), so the reload that
        /// follows no longer shows their row.
        /// </summary>
        private async Task StartupAsync()
        {
            // Zero means no delete is pending. The handset and car are looked up separately, and
            // either may be missing. For slot 4, each item with PosMem 4 is set to 0 and saved,
            // then the field is reset so a later call does not repeat the work.
            if (pendingElimSlot > 0)
            {
                var mando = dataRepository.FindMandoByPosMem(pendingElimSlot);
                if (mando != null)
                {
                    mando.PosMem = 0;
                    dataRepository.UpdateMandoPosMem(mando);
                }
                var coche = dataRepository.FindCocheByPosMem(pendingElimSlot);
                if (coche != null)
                {
                    coche.PosMem = 0;
                    dataRepository.UpdateCochePosMem(coche);
                }
                pendingElimSlot = 0;
            }
            isRefreshing = false;
            isSaving = false;
            EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
            // Nothing is awaited except a completed task, so the method finishes synchronously.
            await Task.CompletedTask;
        }

        private async Task ReloadAsync()
        {
            ClearGrid();
            await StartupAsync();
            // The model is loaded after StartupAsync, so it picks up the PosMem changes
            // StartupAsync has just saved.
            LoadDataModel();
            BuildGrid();
            ScheduleLayoutUpdate();
        }

        private Task RefreshAsync()
        {
            return ReloadAsync();
        }

        private async Task InitializeDataAsync()
        {
            // The model is loaded and the collections are ensured before ReloadAsync, which loads
            // the model a second time.
            LoadDataModel();
            EnsureCollectionsInitialized();
            await ReloadAsync();
        }

        /// <summary>
        /// Saves the grid's model and reads the slot positions from the track again.
        /// </summary>
        private async Task SyncDataAsync()
        {
            // The grid's model is saved before the PARE run starts.
            SaveDataModel();
            await StartPareVerificationAsync();
        }

        /// <summary>
        /// Imports the slot list the track sent for PARE, then drops repeated and unpaired entries.
        /// ImportFromText saves its import; the clean-up is saved here when it removed anything.
        /// </summary>
        private async Task ReadCountAsync()
        {
            // The first result is logged as loaded and the second as removed. An extra save
            // happens only when something was removed; for example, 12 loaded and 0 removed gives
            // no save here.
            int cargados = await ComputeBackgroundAsync();
            int eliminados = await ComputeAsync();
            if (eliminados > 0)
            {
                SaveDataModel();
            }
            LogEntry($"PARE: {cargados} registros cargados, {eliminados} eliminados");
        }

        /// <summary>
        /// Action button of a row: deletes that slot on the track.
        /// </summary>
        private async Task StartDelayedLoad(int slot)
        {
            // This only delegates to the delete confirmation for that slot.
            await ConfirmEliminationAsync(slot);
        }

        /// <summary>
        /// Runs after a pairing (off the UI thread): the slot list is read again from the track,
        /// so the new pair shows in the grid.
        /// </summary>
        private async Task SaveAsync()
        {
            // Dispatcher.Invoke with a Func<Task> returns the Task that StartPareVerificationAsync
            // produced on the UI thread. Awaiting it therefore waits for the whole method, not
            // just its start.
            await Application.Current.Dispatcher.Invoke(new Func<Task>(StartPareVerificationAsync));
        }

        private void HandleTrackOn(int slot)
        {
            // The returned work is not awaited, so the handler returns immediately.
            SyncDriverCarAsync(slot);
        }

        private void HandleTrackOff(int slot)
        {
            // As with HandleTrackOn, the dispatch is started but not awaited.
            SafeDispatchAsync(slot);
        }

        private void DispatchListAction(List<int> duplicateIds)
        {
            var report = new DuplicateReportHandler { duplicateIds = duplicateIds, owner = this };
            // ReportDuplicatesAsync runs on the UI thread. Its Task is discarded, so this method
            // returns once that method reaches its first incomplete await.
            Application.Current.Dispatcher.Invoke(new Func<Task>(report.ReportDuplicatesAsync));
        }

        private void ShowError(Exception ex)
        {
            // Only the message is forwarded; the stack trace and any inner exceptions are not
            // shown.
            ShowError(ex.Message);
        }

        #endregion
    }
}
