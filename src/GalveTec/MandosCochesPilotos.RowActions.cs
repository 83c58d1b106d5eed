/*
 * Small context objects that each hold the controls, records and callbacks one event handler
 * needs, so a method on the object can be subscribed directly as the handler of a row control, a
 * popup event or a Bluetooth notification. Row handlers edit dorsals, sliders, toggles, button
 * images, colours, labels and images of the window's grid and usually save the model afterwards.
 * The ELIM, pairing and MEMO holders keep the delegates they subscribed, so each exit path can
 * remove them from PopupManager and bluetoothLink before setting EstadoGlobal.EstadoActual back to
 * MCP_Listado. The filter classes supply PosMem or identifier predicates, and the window's own
 * methods reset all cars and delete a row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Models;
namespace GalveTec
{
    public partial class MandosCochesPilotos : Window
    {
        /// <summary>
        /// Click target of a dorsal entry. The car branch is tested first and returns, so at most
        /// one edit runs per click; with an unmatched kind or a null record the click does nothing.
        /// </summary>
        private sealed class DorsalContext
        {
            public string selectionKind;
            public Coche selectedCar;
            public MandosCochesPilotos owner;
            public TextBlock selectionLabel;
            public Action<string> onItemSelected;
            public Piloto selectedDriver;

            internal void OnItemMouseDown(object sender, MouseButtonEventArgs e)
            {
                if (selectionKind == StringTable.CachedString88() && selectedCar != null)
                {
                    // The callback reads Dorsal only after the edit call has returned.
                    owner.EditCocheNumber(selectionLabel, selectedCar);
                    onItemSelected(selectedCar.Dorsal);
                    return;
                }
                if (selectionKind == StringTable.CachedString83() && selectedDriver != null)
                {
                    owner.EditPilotoNumber(selectionLabel, selectedDriver);
                    onItemSelected(selectedDriver.Dorsal);
                }
            }
        }

        private sealed class SliderContext
        {
            public Slider valueSlider;
            public TextBlock valueText;
            public Action<int> onValueChanged;

            internal void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                // The cast truncates toward zero, so a slider value of 7.9 gives 7 and -0.5 gives
                // 0; the label and the callback both get that same int.
                int value = (int)valueSlider.Value;
                valueText.Text = value.ToString();
                onValueChanged(value);
            }
        }

        private sealed class ToggleContext
        {
            public Ellipse toggleKnob;
            public Border toggleTrack;
            public Action<bool> onToggled;

            internal void OnToggleClick(object sender, MouseButtonEventArgs e)
            {
                // The knob's alignment is the switch's only state: anything other than Right,
                // including Left, Center or Stretch, counts as off, so the click turns it on. From
                // Left: encender is true, the knob moves Right, the track turns LightGreen and
                // onToggled(true) runs.
                bool encender = toggleKnob.HorizontalAlignment != HorizontalAlignment.Right;
                toggleKnob.HorizontalAlignment = encender ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                toggleTrack.Background = encender ? Brushes.LightGreen : Brushes.LightCoral;
                onToggled(encender);
            }
        }

        /// <summary>
        /// Swaps the button's picture between the outer class's three static images: cocheIcon on
        /// hover, mandoIcon at rest, pilotoIcon while pressed.
        /// </summary>
        private sealed class CocheButtonContext
        {
            public Button actionButton;
            public Image buttonImage;
            public MandosCochesPilotos owner;
            public int itemIndex;

            internal void ShowHoverImageIfReleased(object sender, MouseEventArgs e)
            {
                // Enter and leave change the image only when the button is not pressed, so the
                // pressed image stays while the pointer is dragged in and out.
                if (!actionButton.IsPressed)
                {
                    buttonImage.Source = cocheIcon;
                }
            }

            internal void ShowIdleImageIfReleased(object sender, MouseEventArgs e)
            {
                if (!actionButton.IsPressed)
                {
                    buttonImage.Source = mandoIcon;
                }
            }

            internal void ShowPressedImage(object sender, MouseButtonEventArgs e)
            {
                buttonImage.Source = pilotoIcon;
            }

            internal void ShowHoverImageOnRelease(object sender, MouseButtonEventArgs e)
            {
                // On release the image depends on where the pointer is now: still over the button
                // gives the hover image, otherwise the idle one.
                buttonImage.Source = actionButton.IsMouseOver ? cocheIcon : mandoIcon;
            }

            internal void ShowIdleImage(object sender, MouseEventArgs e)
            {
                buttonImage.Source = mandoIcon;
            }

            /// <summary>
            /// As an async void handler, nothing awaits this method, and an exception from
            /// StartDelayedLoad is raised on the dispatcher rather than returned to the caller.
            /// </summary>
            internal async void OnActionClickAsync(object sender, RoutedEventArgs e)
            {
                await owner.StartDelayedLoad(itemIndex);
            }
        }

        /// <summary>
        /// Delegates of one ELIM run. ResetAsync and ApplyReset both begin by removing
        /// popupTimeoutHandler and cancelHandler, so whichever path runs first stops the other from
        /// being reached again through these events.
        /// </summary>
        private sealed class ElimSubscription
        {
            public EventHandler<PopupEventArgs> popupTimeoutHandler;
            public MandosCochesPilotos owner;
            public Action cancelHandler;

            internal async void StartResetAsync()
            {
                // Invoke with a Func<Task> returns the Task that ResetAsync produces, so awaiting
                // it waits for the whole reset and not just its first synchronous part.
                await Application.Current.Dispatcher.Invoke(new Func<Task>(ResetAsync));
            }

            internal async Task ResetAsync()
            {
                PopupManager.PopupTimeout -= popupTimeoutHandler;
                owner.bluetoothLink.NotificacionELIM_OK -= cancelHandler;
                PopupManager.UpdatePopup(owner, StringTable.grp(), null, 10, null, null, null, null, null, null, null, null, null, null);
                // The popup stays up for 1000 ms with its message before it is hidden.
                await Task.Delay(1000);
                PopupManager.Hide(owner);
                // The grid is emptied before StartupAsync runs, and BuildGrid follows
                // LoadDataModel so the new rows come from the reloaded model.
                owner.ClearGrid();
                await owner.StartupAsync();
                owner.LoadDataModel();
                owner.BuildGrid();
                owner.ScheduleLayoutUpdate();
                owner.LogEntry(StringTable.grq());
            }

            internal void OnPopupTimeout(object sender, PopupEventArgs e)
            {
                // PopupTimeout is a static event shared by every window, so only timeouts of this
                // window's popup are handled.
                if (e.Ventana == owner)
                {
                    Application.Current.Dispatcher.Invoke(new Action(ApplyReset));
                }
            }

            internal void ApplyReset()
            {
                PopupManager.PopupTimeout -= popupTimeoutHandler;
                owner.bluetoothLink.NotificacionELIM_OK -= cancelHandler;
                if (PopupManager.IsVisible(owner))
                {
                    PopupManager.Hide(owner);
                }
                owner.ShowError(StringTable.glo(), StringTable.CachedString19());
                // pendingElimSlot is cleared on this path only; ResetAsync leaves it as it is.
                owner.pendingElimSlot = 0;
                EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                owner.LogEntry(StringTable.glp());
            }
        }

        private sealed class ErrorPopupHandler
        {
            public Exception exception;
            public ElimSubscription handler;

            /// <summary>
            /// Each delegate is removed only if it was set, so this also works when the failure
            /// came before a handler had been assigned.
            /// </summary>
            internal void ShowErrorAndReset()
            {
                if (handler.popupTimeoutHandler != null)
                {
                    PopupManager.PopupTimeout -= handler.popupTimeoutHandler;
                }
                if (handler.cancelHandler != null)
                {
                    handler.owner.bluetoothLink.NotificacionELIM_OK -= handler.cancelHandler;
                }
                if (PopupManager.IsVisible(handler.owner))
                {
                    PopupManager.Hide(handler.owner);
                }
                handler.owner.ShowError(StringTable.glq() + exception.Message, StringTable.CachedString19());
                EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                handler.owner.LogEntry(StringTable.glr());
            }
        }

        private sealed class CarPosMemFilter2
        {
            public Mando mando;

            internal bool MatchesCarPosition(Coche coche)
            {
                // Pairs with MandoPosMemFilter: both test the shared PosMem, one from the
                // handset's side and one from the car's.
                return coche.PosMem == mando.PosMem;
            }
        }

        private sealed class MandoPosMemFilter
        {
            public Coche car;

            internal bool MatchesMandoPosition(Mando mando)
            {
                return mando.PosMem == car.PosMem;
            }
        }

        private sealed class IdentifierFilter
        {
            public string identifier;

            /// <summary>
            /// String == compares content, and a null identifier matches only records whose
            /// Identificador is also null.
            /// </summary>
            internal bool MatchesMandoIdentifier(Mando mando)
            {
                return mando.Identificador == identifier;
            }

            internal bool MatchesCarIdentifier(Coche coche)
            {
                return coche.Identificador == identifier;
            }
        }

        /// <summary>
        /// Six delegates of one pairing run. Cancelling the popup ends it through CleanupAsync, and
        /// the normal end goes through PairAsync; both remove all six and set isSaving to false.
        /// </summary>
        private sealed class PairingCleanupHandler
        {
            public EventHandler<PopupEventArgs> timeoutHandler;
            public EventHandler<PopupEventArgs> cancelledHandler;
            public Action pareOkHandler;
            public Action duplicatesHandler;
            public Action cleanupDoneHandler;
            public Action<List<int>> conflictHandler;
            public MandosCochesPilotos owner;

            internal void OnPopupCancelled(object sender, PopupEventArgs e)
            {
                if (e.Ventana == owner)
                {
                    // Cancel events of other windows' popups are ignored.
                    Application.Current.Dispatcher.Invoke(new Func<Task>(CleanupAsync));
                }
            }

            internal async Task CleanupAsync()
            {
                PopupManager.PopupTimeout -= timeoutHandler;
                PopupManager.PopupCancelado -= cancelledHandler;
                owner.bluetoothLink.NotificacionPARE_OK -= pareOkHandler;
                owner.bluetoothLink.NotificacionPARE_DuplicadosEncontrados -= duplicatesHandler;
                owner.bluetoothLink.NotificacionPARE_LimpiezaCompletada -= cleanupDoneHandler;
                owner.bluetoothLink.NotificacionConflictoVinculacion -= conflictHandler;
                // isSaving is cleared both here and in PairAsync's finally, so either exit leaves
                // it false.
                owner.isSaving = false;
                if (PopupManager.IsVisible(owner))
                {
                    PopupManager.Hide(owner);
                }
                owner.LogEntry(StringTable.grr());
                owner.ShowError(StringTable.grs(), StringTable.CachedString19());
                EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                owner.LogEntry(StringTable.grt());
            }

            internal void StartCleanup()
            {
                // The Task returned by Invoke is discarded, so this returns once PairAsync reaches
                // its first await instead of when it finishes.
                Application.Current.Dispatcher.Invoke(new Func<Task>(PairAsync));
            }

            internal async Task PairAsync()
            {
                try
                {
                    owner.LogEntry(StringTable.gru());
                    PopupManager.UpdatePopup(owner, StringTable.grv(), null, 30, null, null, null, null, null, null, null, null, null, null);
                    // Steps in order: load the model, read the count, then rebuild the grid, with
                    // the popup text updated before each stage.
                    owner.LoadDataModel();
                    owner.LogEntry(StringTable.grw());
                    PopupManager.UpdatePopup(owner, StringTable.grx(), null, 30, null, null, null, null, null, null, null, null, null, null);
                    await owner.ReadCountAsync();
                    PopupManager.UpdatePopup(owner, StringTable.gry(), null, 10, null, null, null, null, null, null, null, null, null, null);
                    owner.ClearGrid();
                    owner.BuildGrid();
                    owner.ScheduleLayoutUpdate();
                    // A 500 ms pause before the popup is hidden.
                    await Task.Delay(500);
                    PopupManager.Hide(owner);
                    owner.LogEntry(StringTable.gsb());
                    EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                    owner.LogEntry(StringTable.gsc());
                }
                catch (Exception ex)
                {
                    owner.LogEntry(StringTable.gsd() + ex.Message);
                    owner.ShowError(StringTable.gse() + ex.Message, StringTable.CachedString19());
                    EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                }
                finally
                {
                    // Runs on success and on failure alike, so a later pairing run starts without
                    // handlers left over from this one.
                    PopupManager.PopupTimeout -= timeoutHandler;
                    PopupManager.PopupCancelado -= cancelledHandler;
                    owner.bluetoothLink.NotificacionPARE_OK -= pareOkHandler;
                    owner.bluetoothLink.NotificacionPARE_DuplicadosEncontrados -= duplicatesHandler;
                    owner.bluetoothLink.NotificacionPARE_LimpiezaCompletada -= cleanupDoneHandler;
                    owner.bluetoothLink.NotificacionConflictoVinculacion -= conflictHandler;
                    owner.isSaving = false;
                }
            }
        }

        private sealed class DuplicateReportHandler
        {
            public List<int> duplicateIds;
            public MandosCochesPilotos owner;

            internal async Task ReportDuplicatesAsync()
            {
                try
                {
                    // Logs the count, then the ids joined with the fty separator; for ids 3 and 7
                    // the count is 2 and the list reads 3, the separator and 7.
                    owner.LogEntry($"{StringTable.gsf()}{duplicateIds.Count}{StringTable.gsg()}");
                    owner.LogEntry(StringTable.gsh() + string.Join(StringTable.fty(), duplicateIds));
                    owner.LogEntry(StringTable.gsi());
                    // The same joined id list goes into the popup text; a failure here is only
                    // logged, not shown.
                    PopupManager.ShowWithOptions(
                        owner,
                        StringTable.gsj() + string.Join(StringTable.fty(), duplicateIds) + StringTable.gsk(),
                        true, false, 10, StringTable.gsl(), null, false, null, null, null, null, null, null);
                    owner.LogEntry(StringTable.gsm());
                }
                catch (Exception ex)
                {
                    owner.LogEntry(StringTable.gsn() + ex.Message);
                }
            }
        }

        private sealed class ErrorDialogContext
        {
            public string title;
            public string message;

            internal void ShowMessage()
            {
                // MessageBox.Show is modal: the call returns only after the user closes the box
                // with OK.
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Colour tile of a handset. A click gives the handset the next colour the store finds
        /// free among the handsets, shows it and saves it.
        /// </summary>
        private sealed class ColorPickHandler
        {
            public Mando mando;
            public MandosCochesPilotos owner;
            public Color color;
            public Border border;

            internal void OnPickColor(object sender, MouseButtonEventArgs e)
            {
                string nuevoColor = owner.dataRepository.GenerateRandomColor();
                try
                {
                    // If the store's string does not parse as a colour, the method returns before
                    // the handset, the tile or the saved model are changed.
                    color = (Color)ColorConverter.ConvertFromString(nuevoColor);
                }
                catch
                {
                    return;
                }
                // On success the handset record gets the string, the tile gets a brush of the
                // parsed colour, and the model is saved, in that order.
                mando.Color = nuevoColor;
                border.Background = new SolidColorBrush(color);
                owner.SaveDataModel();
            }
        }

        /// <summary>
        /// Text cell of a row: a click hands the cell's column and records to ApplyMandoLabel.
        /// </summary>
        private sealed class ClickInfoHandler
        {
            public MandosCochesPilotos owner;
            public int index;
            public Mando mando;
            public Coche coche;
            public Piloto piloto;
            public Escuderia escuderia;
            public int slot;
            public TextBlock textBlock;

            internal void OnClick(object sender, MouseButtonEventArgs e)
            {
                owner.ApplyMandoLabel(index, textBlock, mando, coche, piloto, escuderia, slot);
            }
        }

        /// <summary>
        /// Image cell of a row. The chosen path is written through onChosen, kept as the cell's
        /// current path and saved.
        /// </summary>
        private sealed class ImageClickHandler
        {
            public MandosCochesPilotos owner;
            public string primaryText;
            public string secondaryText;
            public Action<string> onChosen;
            public Coche coche;
            public int slot;
            public Image image;

            internal void OnClick(object sender, MouseButtonEventArgs e)
            {
                owner.ApplyImageWithCoche(image, primaryText, secondaryText, ruta =>
                {
                    onChosen(ruta);
                    // The chosen path replaces primaryText, so the next click passes it as the
                    // cell's current path; onChosen runs first and the save comes last.
                    primaryText = ruta;
                    owner.SaveDataModel();
                }, coche, slot);
            }
        }

        /// <summary>
        /// Handlers of one MEMO run. They are removed again when the run's popup closes (the
        /// popup also closes on timeout), so repeated runs do not stack handlers.
        /// </summary>
        private sealed class MemoPopupHandlers
        {
            public MandosCochesPilotos owner;
            /// <summary>
            /// Set when the track reports that the MEMO has begun.
            /// </summary>
            public bool isClosed;

            internal void SetClosedFlag()
            {
                isClosed = true;
            }

            internal void OnPopupTimeout(object sender, PopupEventArgs e)
            {
                // The timeout is logged only while SetClosedFlag has not run for this run.
                if (e.Ventana == owner && !isClosed)
                {
                    owner.LogEntry("MEMO: la pista no ha respondido");
                }
            }

            internal void OnPopupClosed(object sender, PopupEventArgs e)
            {
                if (e.Ventana != owner)
                {
                    return;
                }
                // Handlers are removed before the flags are reset, so a second close of this
                // window's popup reaches no further handlers.
                Detach();
                owner.isRefreshing = false;
                EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
            }

            internal void Detach()
            {
                // The removals use new method-group delegates; C# matches them on target and
                // method, so they remove the ones added with the same methods on this object.
                owner.bluetoothLink.NotificacionMEMOBegin -= SetClosedFlag;
                owner.bluetoothLink.NotificacionMEMOResetOk -= owner.SynchronizeOnDispatcher;
                PopupManager.PopupTimeout -= OnPopupTimeout;
                PopupManager.PopupCerrado -= OnPopupClosed;
            }
        }

        /// <summary>
        /// Takes the highlight off the row of a slot when the track reports it off.
        /// </summary>
        private sealed class PendingPosMemReset
        {
            public MandosCochesPilotos owner;
            public int posMem;

            /// <summary>
            /// Uses the posMem captured when the object was created, not a value read at call time.
            /// </summary>
            internal void ResetPending()
            {
                owner.ResetRowHighlight(posMem);
            }
        }

        /// <summary>
        /// Slot reported by the track, matched against the handsets and cars of the model.
        /// </summary>
        private sealed class CarContext
        {
            public int posMem;
            public MandosCochesPilotos owner;

            internal bool MatchesPosMem(Mando mando)
            {
                return mando.PosMem == posMem;
            }

            internal bool MatchesPosMem(Coche coche)
            {
                return coche.PosMem == posMem;
            }

            /// <summary>
            /// Called when no handset and car pair was found for the captured slot.
            /// </summary>
            internal void LogPosMem()
            {
                owner.LogEntry($"Posición {posMem} sin mando y coche vinculados");
            }
        }

        /// <summary>
        /// Handset and car found in the same slot: their row is redrawn, highlighted and scrolled
        /// into view.
        /// </summary>
        private sealed class DriverCarMatch
        {
            public CarContext parent;
            public Mando mando;
            public Coche coche;

            internal void Assign()
            {
                // The row is redrawn first, then highlighted, then scrolled into view.
                parent.owner.PlaceCarInSlot(parent.posMem);
                parent.owner.HighlightRow(parent.posMem);
                parent.owner.ScrollToRow(parent.posMem);
            }
        }

        private async Task DeleteRowAsync(int mandoPosition)
        {
            // Only forwards the handset position and two table strings to UpdateFieldAsync.
            await UpdateFieldAsync(mandoPosition, StringTable.gls(), StringTable.glt());
        }

        private async Task ApplyToAllCarsAsync()
        {
            try
            {
                // The button is disabled for the whole run; the finally below turns it back on,
                // even after the early return or an exception.
                AssignTeamButton.IsEnabled = false;
                // A null model, a null car list or an empty one all end with an info message and
                // no save.
                if (dataModel?.Coches == null || dataModel.Coches.Count == 0)
                {
                    ShowInfo(StringTable.glu(), StringTable.CachedString109());
                    return;
                }

                // After the loop actualizados equals the number of cars, since every car is
                // counted.
                int actualizados = 0;
                foreach (Coche coche in dataModel.Coches)
                {
                    coche.Velocidad = velocidadGeneral;
                    coche.Freno = brakeValue;
                    coche.Luces = lucesGenerales;
                    actualizados++;
                }

                // The model and the config are saved before the grid is reloaded.
                SaveDataModel();
                SaveConfig();
                ReloadGridAsync();

                // Example: three cars, speed 80, brake 40 and lights on give a message with 3, 80
                // and 40 and the gmb text, where gma is used when the lights are off.
                string mensaje = $"{StringTable.glv()}{actualizados}{StringTable.glw()}" +
                                 $"{StringTable.glx()}{velocidadGeneral}{StringTable.CachedString189()}" +
                                 $"{StringTable.gly()}{brakeValue}{StringTable.CachedString189()}" +
                                 $"{StringTable.glz()}{(lucesGenerales ? StringTable.gmb() : StringTable.gma())}";
                ShowInfo(mensaje, StringTable.CachedString255());
            }
            catch (Exception ex)
            {
                ShowError(StringTable.gmc() + ex.Message, StringTable.CachedString19());
            }
            finally
            {
                AssignTeamButton.IsEnabled = true;
            }
        }
    }
}
