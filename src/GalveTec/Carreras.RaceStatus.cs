/*
 * Nested helper classes for the Carreras window. Each one holds captured state, such as a car id,
 * the window or a target status, plus a method that reads or changes the window's shared positions
 * list. FlagCheckContext.ProcessSensorSample takes one sensor pass for one car. Depending on the
 * starting light and the lane code, it adds the car, flags a jump start, opens or closes a pit
 * stop, or counts a lap and then refreshes standings and display. The other classes bulk-change
 * flags, reset the race, remove cars or mark them off, read results aloud, and match cars by
 * PosMem. They all write the same Race fields (positions, pitEntryTimes, carsInPitLane,
 * lapCounts), so changes made by one are seen by the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Helpers;
using GalveTec.Models;
namespace GalveTec
{
	public partial class Carreras : Window, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Holds one sensor sample for one car and the statuses that skip pit handling. All fields
		/// must be set before ProcessSensorSample runs, because it reads them without checks.
		/// </summary>
		private sealed class FlagCheckContext
		{
			public int CarId;

			public Carreras Race;

			public DatosCocheSensor SensorData;

			/// <summary>
			/// For cars in one of these statuses, pit entry and exit samples are dropped, and a
			/// line pass only moves the previous sensor time forward.
			/// </summary>
			public FlagStatus[] ExcludedStatuses;

			/// <summary>
			/// Set only by the pit-entry branch, and only when the pit lane is active and
			/// configured; SavedPower then holds the car's ValorPotencia at the moment of entry.
			/// </summary>
			public bool PitEntryStarted;

			public int SavedPower;

			/// <summary>
			/// Filled on first use with IsSameCar, so later lookups reuse the same delegate.
			/// </summary>
			public Func<PosicionPistaModel, bool> CarIdPredicate;

			internal bool MatchesCarId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}

			/// <summary>
			/// The checks run in a fixed order and only the first match acts: unknown car, blocking
			/// flag, inactive race, red light, any non-green light, pit entry lane, pit exit lane,
			/// excluded status, then a normal line pass.
			/// </summary>
			internal void ProcessSensorSample()
			{
				ValueTuple<Mando, Coche> remoteAndCar = Race.GetRemoteAndCar(CarId);
				Mando remote = remoteAndCar.Item1;
				Coche car = remoteAndCar.Item2;
				// A sample for an id bound to neither a remote nor a car is dropped.
				if (remote == null && car == null)
				{
					return;
				}
				PosicionPistaModel racer = Race.positions.FirstOrDefault(CarIdPredicate ?? (CarIdPredicate = IsSameCar));
				// An unknown car is added only while the race is not active. It starts with fuel
				// and tyres at 100 and status Racing, is placed last (Count + 1), and needs a
				// pilot name. During an active race such a sample is discarded.
				if (racer == null)
				{
					if (!Race.isRaceActive)
					{
						PosicionPistaModel newRacer = Race.CreatePositionModel(CarId, SensorData.tiempoSensor, 100, 100, FlagStatus.Racing);
						if (newRacer != null && !string.IsNullOrEmpty(newRacer.NombrePiloto))
						{
							newRacer.TiempoSensorAnterior = SensorData.tiempoSensor;
							newRacer.Posicion = Race.positions.Count + 1;
							newRacer.VelocidadMediaKmh = 0.0;
							Race.positions.Add(newRacer);
							Race.ApplyCarData(newRacer, car);
							Race.RefreshRacersList();
							Race.RefreshDisplay();
						}
					}
					return;
				}
				// Blocking flags are tested before the race-active check, so a blocked car's
				// sample changes nothing at any time.
				if (Carreras.IsFlagBlocking(racer.StatusRacer))
				{
					return;
				}
				if (!Race.isRaceActive)
				{
					return;
				}
				// A pass under a red light is a jump start. Laps, times and speed are cleared
				// once; later red-light passes do nothing because the status already equals
				// JumpStart.
				if (EstadoGlobal.EstadoSemaforo == SemaforoStatus.Rojo)
				{
					if (racer.StatusRacer != FlagStatus.JumpStart)
					{
						Race.ApplyFlagStatus(racer, FlagStatus.JumpStart);
						racer.TiempoVuelta = 0.0;
						racer.MejorTiempo = 0.0;
						racer.TiempoSensorAnterior = 0.0;
						racer.Vueltas = 0;
						racer.VelocidadMediaKmh = 0.0;
						Race.SpeakAndBeep(racer.NombrePiloto);
						Race.RebuildStandings();
						Race.RefreshRacersList();
					}
				}
				else if (EstadoGlobal.EstadoSemaforo != SemaforoStatus.Verde)
				{
					// Under any light other than red or green, the sample only refreshes status
					// with the current fuel and tyres and moves the reference time, so no lap is
					// counted.
					Race.ApplyStatusUpdate(racer, SensorData.tiempoSensor, racer.Gasolina, racer.Neumaticos, FlagStatus.Racing);
					racer.TiempoSensorAnterior = SensorData.tiempoSensor;
				}
				else if (SensorData.Carril == StringTable.PitLaneEntryCode())
				{
					// The lane code of the sample selects pit entry; this only happens under a
					// green light.
					if (ExcludedStatuses.Contains(racer.StatusRacer))
					{
						return;
					}
					// The entry time is recorded only on the first entry, so a repeated entry
					// sample keeps the original time. carsInPitLane marks the car so the exit branch
					// resets its fuel and tyre state.
					if (!Race.pitEntryTimes.ContainsKey(CarId))
					{
						// Because the key is only written when absent, a car re-entering before
						// its exit keeps the first entry time.
						Race.pitEntryTimes[CarId] = DateTime.Now;
						Race.carsInPitLane[CarId] = true;
					}
					racer.StatusRacer = FlagStatus.PitLane;
					Race.ApplyFlagStatus(racer, FlagStatus.PitLane);
					if (Race.pitLaneActive && Race.pitlaneConfig != null)
					{
						PitEntryStarted = true;
						SavedPower = racer.ValorPotencia;
						racer.SecuenciaGasRedu = false;
						racer.SeAcaboGasolinaNotificado = false;
						racer.SeAcaboNeumaticosNotificado = false;
						// Refuel and retyre accumulators are zeroed, so the stop starts from an empty
						// refill. The lap in is not charged here: racing cars are drained second by
						// second up to the entry (SegundoContTimer).
						racer.AcumuladorRecargaGasolina = 0.0;
						racer.AcumuladorRecargaNeumaticos = 0.0;
					}
					Race.RefreshRacersList();
				}
				else if (SensorData.Carril == StringTable.PitLaneExitCode())
				{
					if (ExcludedStatuses.Contains(racer.StatusRacer))
					{
						return;
					}
					// Leaving the pit lane closes the lap on which the car went in: it is timed from
					// the last pass of the line, so the stop counts in the car's total time, and the
					// next lap is timed from the exit.
					double pitLapTime = (racer.TiempoSensorAnterior > 0.0 && SensorData.tiempoSensor > racer.TiempoSensorAnterior) ? (SensorData.tiempoSensor - racer.TiempoSensorAnterior) : 0.0;
					racer.Vueltas++;
					Race.lapCounts[CarId] = racer.Vueltas;
					Race.RecordLap(racer, pitLapTime, (pitLapTime > 0.0) ? (VarGlobal.LongitudPistaMetros / pitLapTime * 3.6) : 0.0, racer.Vueltas);
					racer.TiempoSensorAnterior = SensorData.tiempoSensor;
					// The fuel and tyre reset runs only for a car the entry branch marked, so an
					// exit without a recorded entry just closes the lap.
					if (Race.carsInPitLane.ContainsKey(CarId) && Race.carsInPitLane[CarId])
					{
						Race.carsInPitLane[CarId] = false;
						if (Race.pitLaneActive && Race.pitlaneConfig != null)
						{
							racer.SeAcaboGasolinaNotificado = false;
							racer.SeAcaboNeumaticosNotificado = false;
							racer.SecuenciaGasRedu = false;
							// Only the fractional part of each accumulator is kept: 3.75 becomes
							// 0.75, so whole units are dropped and the partial amount carries into
							// the next stint.
							double fuelFraction = racer.AcumuladorGasolina - Math.Floor(racer.AcumuladorGasolina);
							double tyreFraction = racer.AcumuladorNeumaticos - Math.Floor(racer.AcumuladorNeumaticos);
							racer.AcumuladorGasolina = fuelFraction;
							racer.AcumuladorNeumaticos = tyreFraction;
							racer.AcumuladorRecargaGasolina = 0.0;
							racer.AcumuladorRecargaNeumaticos = 0.0;
						}
						// Clearing the entry time lets the next pit entry record a fresh time,
						// since the entry branch writes it only when the key is missing.
						if (Race.pitEntryTimes.ContainsKey(CarId))
						{
							Race.pitEntryTimes.Remove(CarId);
						}
					}
					// The car is set back to Racing only when the lap did not finish its race, so
					// a finish flag set by ProcessLapCrossing is not overwritten.
					if (!Race.ProcessLapCrossing(racer))
					{
						racer.StatusRacer = FlagStatus.Racing;
						Race.ApplyFlagStatus(racer, FlagStatus.Racing);
						Race.UpdateLastLapFlag(CarId, FlagStatus.Racing);
					}
					Race.RefreshRacersList();
				}
				else if (ExcludedStatuses.Contains(racer.StatusRacer))
				{
					// Moving the reference time keeps the next counted lap from being measured
					// from an older pass.
					racer.TiempoSensorAnterior = SensorData.tiempoSensor;
				}
				else
				{
					if (racer.StatusRacer != FlagStatus.Racing)
					{
						racer.StatusRacer = FlagStatus.Racing;
						Race.ApplyFlagStatus(racer, FlagStatus.Racing);
					}
					// Laps are counted only while raceState is Salida; in any other state the pass
					// only updates status and the reference time.
					if (Race.raceState == LinkStatus.Salida)
					{
						if (racer.TiempoSensorAnterior > 0.0 && SensorData.tiempoSensor > racer.TiempoSensorAnterior)
						{
							double lapTime = SensorData.tiempoSensor - racer.TiempoSensorAnterior;
							// Passes under 0.5 s apart are not laps, yet the reference time still
							// moves to this sample further down. Example: 10.0 then 10.3 is
							// skipped, and the next lap is timed from 10.3.
							if (lapTime > 0.5)
							{
								racer.Vueltas++;
								racer.TiempoVuelta = lapTime;
								racer.UltimoTiempoVuelta = lapTime;
								// Example: a 20 m track and a 4 s lap give 5 m/s, stored in
								// UltimaVelocidad, and 18 km/h, stored in VelocidadMediaKmh.
								double speedMs = VarGlobal.LongitudPistaMetros / lapTime;
								double speedKmh = speedMs * 3.6;
								racer.VelocidadMediaKmh = speedKmh;
								racer.UltimaVelocidad = speedMs;
								Race.lapCounts[racer.PosMem] = racer.Vueltas;
								Race.RecordLap(racer, lapTime, speedKmh, racer.Vueltas);
								// Status was set to Racing before this call, so a finish flag that
								// ProcessLapCrossing sets here is kept.
								Race.ProcessLapCrossing(racer);
								// MejorTiempo of 0 or less means no best yet, so the first counted
								// lap always becomes the best.
								if (racer.MejorTiempo <= 0.0 || lapTime < racer.MejorTiempo)
								{
									racer.MejorTiempo = lapTime;
									racer.ActualizarMejorTiempoPersonal(lapTime, VarGlobal.LongitudPistaMetros);
								}
								// The first counted lap time is kept both as TiempoPrimeraVuelta
								// and as the reference base.
								if (!racer.PrimeraVueltaCompletada)
								{
									racer.PrimeraVueltaCompletada = true;
									racer.TiempoPrimeraVuelta = lapTime;
									racer.TiempoBaseReferencia = lapTime;
								}
								Race.UpdateFuelAndTyreWear(racer, lapTime);
								Race.RefreshLapCounterText();
							}
						}
					}
					else
					{
						Race.ApplyStatusUpdate(racer, SensorData.tiempoSensor, racer.Gasolina, racer.Neumaticos, FlagStatus.Racing);
					}
					// This runs whether or not a lap was counted, so each pass becomes the start
					// of the next lap.
					racer.TiempoSensorAnterior = SensorData.tiempoSensor;
					Race.RebuildStandings();
					Race.CheckFinishConditions();
					Race.RefreshRacersList();
					Race.RefreshDisplay();
				}
			}

			internal bool IsSameCar(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		/// <summary>
		/// Sets TargetStatus on each car that is not in an off state and not already at the target.
		/// ChangedCount is never reset here, so it adds up across calls on the same instance.
		/// </summary>
		private sealed class FlagQueryInvoker
		{
			public Carreras Race;

			public FlagStatus TargetStatus;

			public int ChangedCount;

			internal void ApplyTargetStatusToAll()
			{
				IList<PosicionPistaModel> list = Race.positions;
				foreach (PosicionPistaModel racer in list)
				{
					FlagStatus statusRacer = racer.StatusRacer;
					if (!FlagStatusHelper.EsEstadoOff(statusRacer) && statusRacer != TargetStatus)
					{
						racer.StatusRacer = TargetStatus;
						Race.ApplyFlagStatus(racer, TargetStatus);
						ChangedCount++;
					}
				}
				if (ChangedCount > 0)
				{
					Race.RefreshRacersList();
				}
			}
		}

		private sealed class FlagQueryWithDefaultInvoker
		{
			public Carreras Race;

			public FlagStatus? FromStatus;

			public FlagStatus ExceptStatus;

			public FlagStatus ToStatus;

			public int ChangedCount;

			internal void ApplyStatusChange()
			{
				IList<PosicionPistaModel> list = Race.positions;
				foreach (PosicionPistaModel racer in list)
				{
					FlagStatus statusRacer = racer.StatusRacer;
					// With FromStatus null, every car except those in ExceptStatus is changed;
					// with FromStatus set, only cars in that status are. Cars already at ToStatus
					// are skipped, so none is counted twice.
					if (((!FromStatus.HasValue) ? (statusRacer != ExceptStatus) : (statusRacer == FromStatus.Value)) && statusRacer != ToStatus)
					{
						racer.StatusRacer = ToStatus;
						Race.ApplyFlagStatus(racer, ToStatus);
						ChangedCount++;
					}
				}
				if (ChangedCount > 0)
				{
					// The list is refreshed only when at least one car changed.
					Race.RefreshRacersList();
				}
			}
		}

		/// <summary>
		/// Clears lap, time and accumulator data for all cars. With ResetFuelAndTires set, it also
		/// restores fuel and tyres to 100, sets Racing, and resets car status when the pit lane is
		/// active and exists.
		/// </summary>
		private sealed class RaceResetContext
		{
			public Carreras Race;

			public bool ResetFuelAndTires;

			internal void ResetRace()
			{
				Race.StopAllFlashing();
				IList<PosicionPistaModel> list = Race.positions;
				foreach (PosicionPistaModel racer in list)
				{
					racer.TiempoSensorAnterior = 0.0;
					racer.TiempoVuelta = 0.0;
					racer.MejorTiempo = 0.0;
					racer.Vueltas = 0;
					racer.UltimoTiempoVuelta = 0.0;
					racer.VelocidadMediaKmh = 0.0;
					if (ResetFuelAndTires)
					{
						racer.Gasolina = 100;
						racer.Neumaticos = 100;
						racer.StatusRacer = FlagStatus.Racing;
						Race.ApplyFlagStatus(racer, FlagStatus.Racing);
					}
					racer.NotificadoPitsAl10 = false;
				}
				foreach (PosicionPistaModel racer2 in Race.positions)
				{
					racer2.AcumuladorGasolina = 0.0;
					racer2.AcumuladorNeumaticos = 0.0;
					racer2.AcumuladorRecargaGasolina = 0.0;
					racer2.AcumuladorRecargaNeumaticos = 0.0;
					racer2.DistanciaTotalRecorrida = 0.0;
					racer2.UltimaVelocidad = 0.0;
					racer2.SeAcaboGasolinaNotificado = false;
					racer2.SeAcaboNeumaticosNotificado = false;
					racer2.SecuenciaGasRedu = false;
				}
				try
				{
					// Any exception from the chronometer reset is swallowed, so the finish
					// conditions and averages below are still cleared.
					Race.chronometer.Reset();
				}
				catch (Exception)
				{
				}
				if (ResetFuelAndTires && Race.pitLaneActive && VarGlobal.PitLaneExiste)
				{
					Race.ResetCarStatus();
				}
				// Both finish conditions go back to not met with MinValue detection times, so the
				// finish checks can fire again in the next race.
				Race.hasResults = false;
				Race.fixedLapTarget = 0;
				Race.countdownSeconds = 0;
				Race.awardsWindowShown = false;
				Race.positionCondition.EstaCumplido = false;
				Race.positionCondition.MomentoDeteccion = DateTime.MinValue;
				Race.timeCondition.EstaCumplido = false;
				Race.timeCondition.MomentoDeteccion = DateTime.MinValue;
				Race.lapAverages.Clear();
				Race.RefreshRacersList();
			}
		}

		private sealed class RemoveCarContext
		{
			public Carreras Race;

			public int CarId;

			public Func<PosicionPistaModel, bool> CarIdPredicate;

			internal void RemoveCar()
			{
				// Removes only the first car whose PosMem matches; an unknown id changes nothing.
				PosicionPistaModel racer = Race.positions.FirstOrDefault(CarIdPredicate ?? (CarIdPredicate = IsCarWithId));
				if (racer != null)
				{
					Race.positions.Remove(racer);
				}
			}

			internal bool IsCarWithId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		private sealed class CountInvoker
		{
			public Carreras Race;

			public int RemovedCount;

			internal void RemoveOffCars()
			{
				try
				{
					// Returns early when no car is in an off state, so the list is not refreshed.
					if (Race.positions.Where(p => FlagStatusHelper.EsEstadoOff(p.StatusRacer)).Select(p => p.PosMem).ToList()
						.Count == 0)
					{
						return;
					}
					// Iterating from the end keeps RemoveAt from shifting the next element into
					// the index just checked.
					for (int index = Race.positions.Count - 1; index >= 0; index--)
					{
						if (FlagStatusHelper.EsEstadoOff(Race.positions[index].StatusRacer))
						{
							Race.positions.RemoveAt(index);
							RemovedCount++;
						}
					}
					if (RemovedCount > 0)
					{
						Race.RefreshRacersList();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private sealed class MarkCarOffContext
		{
			public Carreras Race;

			public int CarId;

			public Func<PosicionPistaModel, bool> CarIdPredicate;

			/// <summary>
			/// Finish and jump-start flags map to their Off variants, so the result stays visible.
			/// Any other status becomes RetiradoOff during a competition under green, otherwise
			/// MandoOff.
			/// </summary>
			internal void MarkCarOff()
			{
				PosicionPistaModel racer = Race.positions.FirstOrDefault(CarIdPredicate ?? (CarIdPredicate = IsCarWithId));
				if (racer != null)
				{
					FlagStatus flagStatus = FlagStatus.MandoOff;
					switch (racer.StatusRacer)
					{
					case FlagStatus.Meta1:
						flagStatus = FlagStatus.Meta1Off;
						break;
					case FlagStatus.Meta2:
						flagStatus = FlagStatus.Meta2Off;
						break;
					case FlagStatus.Meta3:
						flagStatus = FlagStatus.Meta3Off;
						break;
					case FlagStatus.Meta:
						flagStatus = FlagStatus.MetaOff;
						break;
					case FlagStatus.JumpStart:
						flagStatus = FlagStatus.JumpStartOff;
						break;
					default:
						flagStatus = ((EstadoGlobal.EstadoActual == EstadoAT.ModoCarreraCompetencia && EstadoGlobal.EstadoSemaforo == SemaforoStatus.Verde) ? FlagStatus.RetiradoOff : FlagStatus.MandoOff);
						break;
					}
					Race.ApplyFlagStatus(racer, flagStatus);
				}
			}

			internal bool IsCarWithId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		private sealed class SetCarStatusContext
		{
			public Carreras Race;

			public int CarId;

			public FlagStatus TargetStatus;

			public Func<PosicionPistaModel, bool> CarIdPredicate;

			internal void SetCarStatus()
			{
				PosicionPistaModel racer = Race.positions.FirstOrDefault(CarIdPredicate ?? (CarIdPredicate = IsCarWithId));
				// No call is made when the car already has the target status.
				if (racer != null && racer.StatusRacer != TargetStatus)
				{
					Race.ApplyFlagStatus(racer, TargetStatus);
				}
			}

			internal bool IsCarWithId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		private sealed class AnnouncementSequence
		{
			public int ReportStep;

			public int RemainingSeconds;

			public List<PosicionPistaModel> Cars;

			/// <summary>
			/// ReportStep selects the message: 0 means no results, 1 names the winner, 2 names two
			/// cars, and 3 or more reads the podium. Cars needs at least min(ReportStep, 3)
			/// entries. Any exception is swallowed, and each path ends with a 500 ms pause and the
			/// exclamation sound.
			/// </summary>
			internal async Task AnnounceResultsAsync()
			{
				try
				{
					if (ReportStep == 0)
					{
						if (RemainingSeconds > 0)
						{
							VoiceSynth.Instance.Speak(StringTable.NoResultsWithCountdown());
						}
						else
						{
							VoiceSynth.Instance.Speak(StringTable.NoResultsMessage());
						}
					}
					else if (ReportStep == 1)
					{
						PosicionPistaModel winner = Cars[0];
						VoiceSynth.Instance.Speak(StringTable.WinnerPrefix() + winner.NombrePiloto + StringTable.WinnerSuffix());
						if (RemainingSeconds > 0)
						{
							await Task.Delay(1500);
							VoiceSynth.Instance.Speak(RemainingSeconds + StringTable.SecondsSuffix());
						}
					}
					else if (ReportStep == 2)
					{
						PosicionPistaModel first = Cars[0];
						PosicionPistaModel second = Cars[1];
						VoiceSynth.Instance.Speak(StringTable.TwoFinishersPrefix() + first.NombrePiloto + StringTable.AndSeparator() + second.NombrePiloto + StringTable.TwoFinishersSuffix());
						if (RemainingSeconds > 0)
						{
							await Task.Delay(1500);
							VoiceSynth.Instance.Speak(RemainingSeconds + StringTable.SecondsLeftSuffix());
						}
					}
					else
					{
						PosicionPistaModel first = Cars[0];
						PosicionPistaModel second = Cars[1];
						PosicionPistaModel third = Cars[2];
						VoiceSynth.Instance.Speak(StringTable.PodiumPrefix() + first.NombrePiloto + StringTable.AndSeparator() + second.NombrePiloto + StringTable.PodiumThirdSeparator() + third.NombrePiloto + StringTable.CachedString31());
						// Above three, the finishers beyond the podium are read out as the others.
						if (ReportStep > 3)
						{
							await Task.Delay(1500);
							VoiceSynth.Instance.Speak(StringTable.OthersPrefix() + (ReportStep - 3) + StringTable.OthersSuffix());
						}
						await Task.Delay(1000);
						if (RemainingSeconds > 0)
						{
							VoiceSynth.Instance.Speak(RemainingSeconds + StringTable.SecondsSuffix());
						}
						else
						{
							VoiceSynth.Instance.Speak(StringTable.FinalAnnouncement());
						}
					}
					await Task.Delay(500);
					SystemSounds.Exclamation.Play();
				}
				catch (Exception)
				{
				}
			}
		}

		private sealed class ConfigCheck
		{
			public string[] ExcludedStatusNames;

			internal bool HasExcludedStatus(PosicionPistaModel c)
			{
				// Statuses are matched by their enum name string, so the names array must use the
				// exact member names.
				return ExcludedStatusNames.Contains(c.StatusRacer.ToString());
			}
		}

		private sealed class LapCheck
		{
			public int MinLaps;

			internal bool ReachedMinLaps(PosicionPistaModel c)
			{
				// The test is inclusive: MinLaps 10 matches a car with exactly 10 laps.
				return c.Vueltas >= MinLaps;
			}
		}

		private sealed class LapTargetFilter
		{
			public int LapTarget;

			internal bool ReachedLapTarget(PosicionPistaModel c)
			{
				// Inclusive like ReachedMinLaps: a LapTarget of 0 matches every car.
				return c.Vueltas >= LapTarget;
			}
		}

		private sealed class ModeStatusContext
		{
			public Carreras Race;

			public int CarId;

			internal void ApplyModeStatus()
			{
				// The current flag is saved as the last flag before any mode-specific change.
				Race.lastFlag = Race.currentFlag;
				switch (EstadoGlobal.EstadoActual)
				{
				case EstadoAT.ModoCarreraListado:
				case EstadoAT.ModoCarreraClasificacion:
					// In listing and qualifying the car stays in the list, marked MandoOff. In
					// practice it is removed. In a competition it is marked off under green and
					// removed otherwise. Any other mode only refreshes the display.
					Race.SetPositionStatusOnUi(CarId, FlagStatus.MandoOff);
					break;
				case EstadoAT.ModoCarreraPracticas:
					Race.RemoveCarOnUi(CarId);
					break;
				case EstadoAT.ModoCarreraCompetencia:
					if (EstadoGlobal.EstadoSemaforo == SemaforoStatus.Verde)
					{
						Race.MarkCarOffOnUi(CarId);
					}
					else
					{
						Race.RemoveCarOnUi(CarId);
					}
					break;
				}
				Race.RefreshDisplay();
			}
		}

		private sealed class RetireCarContext
		{
			public Carreras Race;

			public int CarId;

			public Func<PosicionPistaModel, bool> CarIdPredicate;

			internal void RetireCar()
			{
				// Sets Retirado on the first car whose PosMem matches; an unknown id changes
				// nothing.
				PosicionPistaModel racer = Race.positions.FirstOrDefault(CarIdPredicate ?? (CarIdPredicate = IsCarWithId));
				if (racer != null)
				{
					Race.ApplyFlagStatus(racer, FlagStatus.Retirado);
				}
			}

			internal bool IsCarWithId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		private sealed class RaceTimerHandler
		{
			public DispatcherTimer Timer;

			public Carreras Race;

			internal void OnTimerTick(object s, EventArgs c)
			{
				// The timer is stopped first, so each Start gives exactly one board sync.
				Timer.Stop();
				Race.SyncBoardWindow();
			}
		}

		private sealed class CarIdFilter
		{
			public int CarId;

			internal bool IsCarWithId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		private sealed class CarMatchContext
		{
			public PosicionPistaModel Car;

			internal bool IsSameCar(PosicionPistaModel c)
			{
				// Cars are compared by PosMem, not by reference, so a different model object for
				// the same slot still matches.
				return c.PosMem == Car.PosMem;
			}
		}

		private sealed class CarMatchContextB
		{
			public PosicionPistaModel Car;

			internal bool MatchesCar(PosicionPistaModel c)
			{
				return c.PosMem == Car.PosMem;
			}
		}

		private sealed class CarSameContext
		{
			public PosicionPistaModel Car;

			internal bool IsSameCarAsCar(PosicionPistaModel c)
			{
				return c.PosMem == Car.PosMem;
			}
		}

		private sealed class DelayedCheckContext
		{
			public int CarId;

			public Carreras Race;

			public Func<PosicionPistaModel, bool> CarIdPredicate;

			internal bool IsCarWithId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}

			internal void OnDelayedCheck(object s, EventArgs c)
			{
				// The snapshot object holds the found car for the lambda that the dispatcher runs.
				CarSnapshot snapshot = new CarSnapshot();
				snapshot.Car = Race.positions.FirstOrDefault(CarIdPredicate ?? (CarIdPredicate = MatchesCarId));
				// The background toggles only for a car still present and in qualifying. A missing
				// car, or one not in qualifying, stops the slot's flashing instead.
				if (snapshot.Car != null && snapshot.Car.EstaEnClasificacion)
				{
					Race.Dispatcher.Invoke(new Action(() => Carreras.ToggleBackground(snapshot.Car)));
				}
				else
				{
					Race.StopSlotFlashing(CarId);
				}
			}

			internal bool MatchesCarId(PosicionPistaModel c)
			{
				return c.PosMem == CarId;
			}
		}

		private sealed partial class CarSnapshot
		{
			public PosicionPistaModel Car;
		}
	}
}
