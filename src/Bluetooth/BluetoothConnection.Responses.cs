/*
 * Turns batched text replies from the Bluetooth device into stored memory positions for cars and
 * controllers, and starts a reset round when positions clash. ProcessResponseAsync regroups the
 * raw text with NormalizeResponse, zeroes every stored position, writes each parsed line back
 * through UpdateCochePosition or UpdateMandoPosition, then runs FindClashingSlots on the same
 * text. On clashes it fills pendingPositions and pendingSlots, sets awaitingAck and sends a
 * command for the lowest slot under EstadoAT.PARE_Paso1. On a clean reply it saves, reports the
 * last clashing list to linkConflictHandlers if a round was open, and raises the success and
 * finish handlers. Delay persistence, line parsers, a marker-sequence detector keeping state in
 * notifying and endSeen, and a once-only teardown complete the file.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Localization;
using GalveTec.Common;
using GalveTec.Models;
using GalveTec.Properties;

namespace Bluetooth
{
    public partial class BluetoothConnection : IDisposable
    {
        /// <summary>
        /// Both identifiers are parsed once, when the type is first used; if a table entry is not a
        /// valid GUID, Guid.Parse throws and the type fails to initialize.
        /// </summary>
        private static readonly Guid ServiceUuid = Guid.Parse(StringTable.gbh());
        private static readonly Guid CharacteristicUuid = Guid.Parse(StringTable.gbi());

        /// <summary>
        /// Obtiene una copia de la cola de resets pendientes sin extraerlos
        /// </summary>
        public List<int> GetPendingPositions()
        {
            // Returns a new list, so the caller can change it without touching the queue that
            // ProcessResponseAsync fills and ClearPendingPositions empties.
            return new List<int>(pendingPositions);
        }

        /// <summary>
        /// Indica si hay un reset pendiente
        /// </summary>
        public bool HasPendingSteps()
        {
            // Reads only awaitingAck, which ProcessResponseAsync sets when it finds clashes and
            // clears after a clean reply; it does not check whether pendingPositions is empty.
            return awaitingAck;
        }

        /// <summary>
        /// Limpia la cola de resets pendientes y desactiva el flag
        /// </summary>
        public void ClearPendingPositions()
        {
            // Both are cleared together; leaving awaitingAck set would keep HasPendingSteps true
            // while the list is empty.
            pendingPositions.Clear();
            awaitingAck = false;
        }

        private Task RunReaderAsync()
        {
            // The token is read when the runner is called, so readerCancel must exist by then;
            // Dispose cancels and disposes it, as it does dispatchCancel for the writer.
            return ReadLoopAsync(readerCancel.Token);
        }

        private Task RunWriterAsync()
        {
            return DispatchLoopAsync(dispatchCancel.Token);
        }

        private async Task RunPumpAsync()
        {
            await RestartPumpAsync();
        }

        public void SaveDelaySettings()
        {
            try
            {
                // Any exception from assigning or saving is swallowed, so a failed save leaves the
                // previously stored delay in place with no report.
                Settings.Default.DelayEntreComandos = OptimizedDelay;
                Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        public void LoadDelaySettings()
        {
            try
            {
                // Only a positive stored value is applied; zero or a negative value leaves
                // OptimizedDelay and the shared field as they were.
                if (Settings.Default.DelayEntreComandos > 0)
                {
                    OptimizedDelay = Settings.Default.DelayEntreComandos;
                    // The value is published to the shared VarGlobal field with
                    // Interlocked.Exchange, so other threads reading it get either the old or the
                    // new delay in full.
                    Interlocked.Exchange(ref VarGlobal.intTiempoRespuestaBT, OptimizedDelay);
                }
            }
            catch (Exception)
            {
            }
        }

        public void ResetDelay()
        {
            // Inicializar valor por defecto
            OptimizedDelay = 100;
            // The stored setting is left untouched; it keeps the old value until SaveDelaySettings
            // runs.
            Interlocked.Exchange(ref VarGlobal.intTiempoRespuestaBT, 100);
        }

        private Task ProcessResponseAsync(string c)
        {
            try
            {
                // A null c throws on Trim inside the try, so the method returns a completed task
                // without changing anything.
                string normalized = NormalizeResponse(c.Trim());
                lastResponse = normalized;
                // Every stored position is zeroed before the new lines are applied, so any car or
                // controller missing from this reply ends up with PosMem 0.
                ClearStoredPositions();
                string[] lines = lastResponse.Split(new string[] { StringTable.fli(), StringTable.CachedString189() }, StringSplitOptions.RemoveEmptyEntries);
                var conflictos = new List<int>();
                foreach (string line in lines)
                {
                    // A usable line looks like "<kind> <number>,<text>": exactly one comma, and a
                    // space after a non-empty kind. The text after the comma is what gets stored
                    // as the identifier of the car or controller; lines with more commas are
                    // skipped.
                    string[] pj = line.Split(',');
                    if (pj.Length != 2)
                    {
                        continue;
                    }
                    string part = pj[0].Trim();
                    string state = pj[1].Trim();
                    int idxSpace = part.IndexOf(' ');
                    if (idxSpace <= 0)
                    {
                        continue;
                    }
                    string ident = part.Substring(0, idxSpace);
                    // The whole remainder after the first space must parse as an int; for example
                    // "<kind> 3a" is skipped.
                    if (!int.TryParse(part.Substring(idxSpace + 1), out var mem))
                    {
                        continue;
                    }
                    // Lines whose text equals this table entry are skipped, so they neither update
                    // the database nor reach the update calls below.
                    if (state == StringTable.fln())
                    {
                        continue;
                    }
                    // Unlike FindClashingSlots, this comparison is case-sensitive and uses
                    // different table entries to tell the two kinds apart.
                    if (ident == StringTable.flx())
                    {
                        // Coche: guardar en base de datos
                        UpdateCochePosition(mem, state);
                    }
                    else if (ident == StringTable.flr())
                    {
                        // Mando: guardar en base de datos
                        UpdateMandoPosition(mem, state);
                    }
                }

                // Clash detection works on the same normalized text, after the positions above
                // were already written, so clashing entries are in the database when the reset
                // round starts.
                List<int> repetidos = FindClashingSlots(lastResponse);
                if (repetidos.Count > 0)
                {
                    // calibrationRunning stays set across replies, so the next clean reply closes
                    // the round and reports it through linkConflictHandlers.
                    calibrationRunning = true;
                    pendingPositions = new List<int>(repetidos);
                    pareDuplicatesHandler?.Invoke();
                    awaitingAck = true;
                    // attemptCount grows with each consecutive reply that has clashes and only
                    // returns to 0 in the clean branch below.
                    attemptCount++;
                    if (repetidos.Count > 0)
                    {
                        int first = repetidos[0];
                        // The rest are reset one by one from pendingSlots, which the PARE_Paso1
                        // step consumes; pendingPositions keeps the whole list.
                        pendingSlots = repetidos.Skip(1).ToList();
                        EstadoGlobal.EstadoActual = EstadoAT.PARE_Paso1;
                        // The send is not awaited; the discard lets this method return while it
                        // runs with a 1000 ms timeout. The lowest slot goes into the command
                        // twice, once with the table format and once with default formatting. For
                        // example, clashes [2, 5, 7] send for 2 and leave [5, 7] in pendingSlots.
                        _ = SendWithTimeoutAsync(StringTable.CachedString169() + first.ToString(StringTable.fva()) + StringTable.gao() + first.ToString(), 1000);
                    }
                    // Returning here skips the save and the success handlers, so those run only
                    // for replies without clashes.
                    return Task.CompletedTask;
                }

                try
                {
                    // Reloads the model and writes it back; a failure here is ignored and the
                    // handlers below still run.
                    var model = dataRepository.LoadData();
                    dataRepository.SaveData(model);
                }
                catch (Exception)
                {
                }

                // This block runs only on the first clean reply after one or more replies with
                // clashes.
                if (calibrationRunning)
                {
                    // The handler gets the slots that clashed in this round.
                    conflictos.AddRange(pendingPositions);
                    // pendingPositions holds the list from the most recent reply that had clashes,
                    // since each such reply replaces it, unless ClearPendingPositions emptied it
                    // since.
                    linkConflictHandlers?.Invoke(conflictos);

                    // Resetear estado
                    calibrationRunning = false;
                    awaitingAck = false;
                    pendingPositions.Clear();
                    // Resetting the counter here keeps it counting only consecutive rounds with
                    // clashes.
                    attemptCount = 0;
                }

                // Llamar al callback para que el ViewModel actualice la UI
                pareOkHandlers?.Invoke();
                // pareOkHandlers runs before finishHandler, and both run on every clean reply,
                // whether or not a round was closed.
                finishHandler?.Invoke();
                return Task.CompletedTask;
            }
            catch (Exception)
            {
                // Any exception ends processing silently, leaving the database as far as the
                // earlier steps got.
                return Task.CompletedTask;
            }
        }

        // Normaliza un batch de líneas: une en un registro las líneas que no empiezan un registro nuevo
        private string NormalizeResponse(string c)
        {
            try
            {
                // Empty entries are kept by this split but skipped in the loop, so the result is
                // as if they had been removed.
                string[] lines = c.Split(new string[] { StringTable.fli(), StringTable.CachedString189() }, StringSplitOptions.None);

                var normalizedLines = new List<string>();
                var currentRecord = new List<string>();

                foreach (string raw in lines)
                {
                    if (string.IsNullOrWhiteSpace(raw))
                    {
                        continue;
                    }
                    string trimmed = raw.Trim();
                    // A line starting with either table prefix opens a new record, and the lines
                    // after it that match no prefix are joined onto it with the table separator.
                    // For example, lines "A1", "b", "c", "A2", where A is a record prefix, give
                    // two records: "A1<sep>b<sep>c" and "A2".
                    bool isNewRecord = trimmed.StartsWith(StringTable.fll()) ||
                                      trimmed.StartsWith(StringTable.CachedString90());
                    if (isNewRecord)
                    {
                        if (currentRecord.Count > 0)
                        {
                            normalizedLines.Add(string.Join(StringTable.CachedString34(), currentRecord).Trim());
                            currentRecord.Clear();
                        }
                        currentRecord.Add(trimmed);
                        continue;
                    }
                    // A line with this prefix closes any open record and is kept on its own line,
                    // never joined with its neighbours.
                    if (trimmed.StartsWith(StringTable.gap()))
                    {
                        if (currentRecord.Count > 0)
                        {
                            normalizedLines.Add(string.Join(StringTable.CachedString34(), currentRecord).Trim());
                            currentRecord.Clear();
                        }
                        normalizedLines.Add(trimmed);
                        continue;
                    }
                    // A continuation line that comes before any record has opened is dropped.
                    if (currentRecord.Count > 0)
                    {
                        currentRecord.Add(trimmed);
                    }
                }
                // The last record has no following record start to close it, so it is flushed
                // here.
                if (currentRecord.Count > 0)
                {
                    normalizedLines.Add(string.Join(StringTable.CachedString34(), currentRecord).Trim());
                }

                // Records are rejoined with fli(), so ProcessResponseAsync can split the result on
                // the same separator.
                string normalized = string.Join(StringTable.fli(), normalizedLines);
                return normalized;
            }
            catch (Exception)
            {
                // On any exception the input is returned unchanged.
                return c;
            }
        }

        // Pone a cero la posición de memoria de todos los coches y mandos
        private void ClearStoredPositions()
        {
            try
            {
                // Load, modify and save act on the whole model; if any step throws, nothing is
                // reported and the positions may stay as they were.
                var model = dataRepository.LoadData();
                foreach (var coche in model.Coches)
                {
                    coche.PosMem = 0;
                }
                foreach (var mando in model.Mandos)
                {
                    mando.PosMem = 0;
                }
                // Escribir cambios en BBDD
                dataRepository.SaveData(model);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gathers the non-zero positions of the car and controller named by
        /// VarGlobal.identificadorCocheTem and identificadorMandoTem, in ascending order. The
        /// HashSet drops a shared value: car 4 and controller 2 give the queue 2, 4, while both at
        /// 3 give just 3.
        /// </summary>
        private Queue<int> BuildPositionQueue()
        {
            var posiciones = new HashSet<int>();
            Coche coche = dataRepository.FindCocheByIdentifier(VarGlobal.identificadorCocheTem);
            if (coche != null && coche.PosMem != 0)
            {
                posiciones.Add(coche.PosMem);
            }
            Mando mando = dataRepository.FindMandoByIdentifier(VarGlobal.identificadorMandoTem);
            if (mando != null && mando.PosMem != 0)
            {
                posiciones.Add(mando.PosMem);
            }
            return new Queue<int>(posiciones.OrderBy(p => p));
        }

        // Asegura que el mando y el coche por defecto existan
        private void EnsureDefaultEntities()
        {
            // The controller is created with PosMem 0, a generated name and a random color only
            // when the lookup finds none.
            if (dataRepository.FindMandoByIdentifier(VarGlobal.identificadorMandoTem) == null)
            {
                dataRepository.AddMando(new Mando
                {
                    PosMem = 0,
                    Identificador = VarGlobal.identificadorMandoTem,
                    Nombre = dataRepository.NextMandoName(),
                    Color = dataRepository.GenerateRandomColor()
                });
            }

            if (dataRepository.FindCocheByIdentifier(VarGlobal.identificadorCocheTem) == null)
            {
                // The Coche is built after AddPiloto and AddEscuderia, so it reads the pilot and
                // team Id values after those calls.
                var pilotoNuevo = new Piloto
                {
                    Nombre = dataRepository.NextPilotoName(),
                    Nacionalidad = StringTable.flz(),
                    FotoPath = StringTable.fma()
                };
                dataRepository.AddPiloto(pilotoNuevo);

                var escuderiaNueva = new Escuderia
                {
                    Nombre = dataRepository.NextEscuderiaName(),
                    Pais = StringTable.fmb(),
                    LogoPath = StringTable.fmc()
                };
                dataRepository.AddEscuderia(escuderiaNueva);

                var cocheNuevo = new Coche
                {
                    PosMem = 0,
                    Identificador = VarGlobal.identificadorCocheTem,
                    Nombre = dataRepository.NextCocheName(),
                    Velocidad = 100,
                    Freno = 50,
                    Luces = true,
                    PilotoID = pilotoNuevo.Id,
                    EscuderiaID = escuderiaNueva.Id,
                    FullPatchFoto = StringTable.fmd()
                };
                dataRepository.AddCoche(cocheNuevo);
            }

            try
            {
                // Only this reload-and-save is guarded; an exception from the Add calls above
                // reaches the caller.
                var model = dataRepository.LoadData();
                dataRepository.SaveData(model);
            }
            catch (Exception)
            {
            }
        }

        // Devuelve true solo cuando se completa la secuencia de marcadores
        private bool MatchSequenceEnd(string c)
        {
            // State is kept across calls in notifying and endSeen, so the result depends on
            // earlier inputs, not only on c.
            if (string.IsNullOrEmpty(c))
            {
                return false;
            }

            string s = c.Trim().ToUpper();

            // Until one of the two start markers arrives, every input returns false and leaves the
            // state unchanged.
            if (!notifying)
            {
                if (s == StringTable.gaq() || s == StringTable.gar())
                {
                    // Comenzar la secuencia
                    notifying = true;
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Any number of other lines may come between this marker and the closing one,
                // because endSeen stays set. For example, the inputs start, gas, x, gat return
                // false, false, false and true, while start followed by gat returns false twice
                // and keeps waiting.
                if (s == StringTable.gas())
                {
                    endSeen = true;
                    return false;
                }
                else if (s == StringTable.gat() && endSeen)
                {
                    // Terminó completamente la secuencia
                    notifying = false;
                    endSeen = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool StartsWithAny(string c, params string[] patrones)
        {
            PatternMatcher matcher = new PatternMatcher();
            matcher.Prefix = c;
            // Prefix is set first and then read back for the empty check; null or empty c, or no
            // patterns, gives false before MatchesPrefix is called.
            if (string.IsNullOrEmpty(matcher.Prefix) || patrones == null || patrones.Length == 0)
            {
                return false;
            }
            return patrones.Any(matcher.MatchesPrefix);
        }

        public bool IsKnownMessage(string c)
        {
            // Checks c against ten table entries; it is true when MatchesPrefix holds for any one
            // of them.
            return StartsWithAny(c, new string[]
            {
                StringTable.gau(), StringTable.gav(), StringTable.gaw(), StringTable.gax(), StringTable.gay(),
                StringTable.gaz(), StringTable.gba(), StringTable.gbb(), StringTable.gbc(), StringTable.gbd()
            });
        }

        private int ParseTrailingInt(string c)
        {
            try
            {
                int idxSpace = c.IndexOf(' ');
                // The space must be neither the first nor the last character. For example, "X 12"
                // gives 12, while " 12", "X " and "X 1.5" give 0, so 0 is also what a failed parse
                // returns.
                if (idxSpace > 0 && idxSpace < c.Length - 1 && int.TryParse(c.Substring(idxSpace + 1).Trim(), out var valor))
                {
                    return valor;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Expects "[pos] lane stamp" and fills the fields step by step, so a later failure keeps
        /// the earlier ones. For example, "[3] L1 12,5" gives PosMem 3, Carril "L1", Stampa "12,5"
        /// and tiempoSensor 12.5.
        /// </summary>
        public DatosCocheSensor ParseSensorLine(string c)
        {
            var datos = new DatosCocheSensor();
            try
            {
                if (string.IsNullOrEmpty(c))
                {
                    return datos;
                }
                int inicio = c.IndexOf('[');
                if (inicio < 0)
                {
                    return datos;
                }
                inicio++;
                int fin = c.IndexOf(']', inicio);
                // Catches both a missing ']' (index -1) and empty brackets "[]".
                if (fin <= inicio)
                {
                    return datos;
                }
                if (!int.TryParse(c.Substring(inicio, fin - inicio), out var posMem))
                {
                    return datos;
                }
                datos.PosMem = posMem;
                if (fin + 1 >= c.Length)
                {
                    return datos;
                }
                string resto = c.Substring(fin + 1).Trim();
                if (string.IsNullOrEmpty(resto))
                {
                    return datos;
                }
                int idxSpace = resto.IndexOf(' ');
                // The lane must be followed by a space; "[3] L1" returns with only PosMem set.
                if (idxSpace <= 0)
                {
                    return datos;
                }
                datos.Carril = resto.Substring(0, idxSpace).Trim();
                string stampa = resto.Substring(idxSpace + 1).Trim();
                datos.Stampa = stampa;
                // The comma is replaced by a dot and parsed with the invariant culture, so both
                // "12,5" and "12.5" give 12.5; if parsing fails, tiempoSensor keeps its default
                // while Stampa still holds the text.
                if (double.TryParse(stampa.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var tiempo))
                {
                    datos.tiempoSensor = tiempo;
                }
            }
            catch (Exception)
            {
            }
            return datos;
        }

        private string? ExtractCommandKeyword(string c)
        {
            if (string.IsNullOrWhiteSpace(c))
            {
                return null;
            }
            // Only the first space-separated word counts, uppercased; the value returned is the
            // table entry, not the input.
            string keyword = c.Trim().Split(' ')[0].ToUpper();
            if (keyword == StringTable.gah())
            {
                return StringTable.gah();
            }
            if (keyword == StringTable.gai())
            {
                return StringTable.gai();
            }
            // Two keywords map to the same result, gaj().
            if (keyword == StringTable.gak() || keyword == StringTable.gaj())
            {
                return StringTable.gaj();
            }
            if (keyword == StringTable.gal())
            {
                return StringTable.gal();
            }
            if (keyword == StringTable.gam())
            {
                return StringTable.gam();
            }
            if (keyword == StringTable.gbe())
            {
                return StringTable.gbe();
            }
            return null;
        }

        public static List<int> FindClashingSlots(string c)
        {
            var repetidos = new HashSet<int>();
            var mandosPorEstado = new Dictionary<string, List<int>>();
            var cochesPorEstado = new Dictionary<string, List<int>>();
            foreach (string line in c.Split(new string[] { StringTable.fli(), StringTable.CachedString189() }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                string[] pj = line.Split(',');
                if (pj.Length != 2)
                {
                    continue;
                }
                // Both parts are uppercased here, so matching is case-insensitive on the input
                // side, unlike in ProcessResponseAsync.
                string part = pj[0].Trim().ToUpper();
                string state = pj[1].Trim().ToUpper();
                if (state == StringTable.fln())
                {
                    continue;
                }
                int idxSpace = part.IndexOf(' ');
                if (idxSpace <= 0)
                {
                    continue;
                }
                string ident = part.Substring(0, idxSpace);
                if (!int.TryParse(part.Substring(idxSpace + 1), out var mem))
                {
                    continue;
                }
                if (ident == StringTable.gbf())
                {
                    if (!mandosPorEstado.ContainsKey(state))
                    {
                        mandosPorEstado[state] = new List<int>();
                    }
                    mandosPorEstado[state].Add(mem);
                }
                else if (ident == StringTable.gbg())
                {
                    if (!cochesPorEstado.ContainsKey(state))
                    {
                        cochesPorEstado[state] = new List<int>();
                    }
                    cochesPorEstado[state].Add(mem);
                }
            }
            foreach (List<int> posiciones in mandosPorEstado.Values)
            {
                if (posiciones.Count > 1)
                {
                    foreach (int pos in posiciones)
                    {
                        repetidos.Add(pos);
                    }
                }
            }
            foreach (List<int> posiciones in cochesPorEstado.Values)
            {
                if (posiciones.Count > 1)
                {
                    foreach (int pos in posiciones)
                    {
                        repetidos.Add(pos);
                    }
                }
            }
            return repetidos.OrderBy(p => p).ToList();
        }

        private void UpdateMandoPosition(int posMem, string identificador)
        {
            try
            {
                // The identifier is normalized through the repository before the lookup, so the
                // stored value comes from NormalizeIdentifier, not the raw text.
                string ident = dataRepository.NormalizeIdentifier(identificador);
                Mando mando = dataRepository.FindMandoByIdentifier(ident);
                if (mando == null)
                {
                    string color = dataRepository.GenerateRandomColor();
                    string nombre = dataRepository.NextMandoName();
                    // An unknown identifier creates a controller with the next name and a random
                    // color; a known one has only PosMem changed. Exceptions are swallowed either
                    // way.
                    dataRepository.AddMando(new Mando
                    {
                        PosMem = posMem,
                        Identificador = ident,
                        Nombre = nombre,
                        Color = color
                    });
                }
                else
                {
                    mando.PosMem = posMem;
                    dataRepository.UpdateMandoPosMem(mando);
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateCochePosition(int posMem, string identificador)
        {
            try
            {
                string ident = dataRepository.NormalizeIdentifier(identificador);
                Coche coche = dataRepository.FindCocheByIdentifier(ident);
                // Each unknown car gets its own new pilot and team, with defaults of speed 100,
                // brake 50 and lights on; pilotoId and escuderiaId are read after the Add calls.
                if (coche == null)
                {
                    string nombrePiloto = dataRepository.NextPilotoName();
                    var piloto = new Piloto
                    {
                        Nombre = nombrePiloto,
                        Nacionalidad = StringTable.flz(),
                        FotoPath = StringTable.fma()
                    };
                    dataRepository.AddPiloto(piloto);
                    int pilotoId = piloto.Id;

                    string nombreEscuderia = dataRepository.NextEscuderiaName();
                    var escuderia = new Escuderia
                    {
                        Nombre = nombreEscuderia,
                        Pais = StringTable.fmb(),
                        LogoPath = StringTable.fmc()
                    };
                    dataRepository.AddEscuderia(escuderia);
                    int escuderiaId = escuderia.Id;

                    string nombreCoche = dataRepository.NextCocheName();
                    dataRepository.AddCoche(new Coche
                    {
                        PosMem = posMem,
                        Identificador = ident,
                        Nombre = nombreCoche,
                        Velocidad = 100,
                        Freno = 50,
                        Luces = true,
                        PilotoID = pilotoId,
                        EscuderiaID = escuderiaId,
                        FullPatchFoto = StringTable.fmd()
                    });
                }
                else
                {
                    coche.PosMem = posMem;
                    dataRepository.UpdateCochePosMem(coche);
                }
            }
            catch (Exception)
            {
            }
        }

        // Libera las posiciones de memoria indicadas en mandos y coches
        private void ClearPositionsFor(List<int> posiciones)
        {
            try
            {
                // The loaded model is only checked for both lists; the lookups below go straight
                // to dataRepository.
                var model = dataRepository.LoadData();
                // The model is only used to check that both lists exist; the lookups below go
                // through dataRepository directly.
                if (model?.Mandos == null || model?.Coches == null)
                {
                    return;
                }
                // Each position clears at most one controller and one car, the ones the lookups
                // return; a null list throws and is swallowed.
                foreach (int pos in posiciones)
                {
                    Mando mando = dataRepository.FindMandoByPosMem(pos);
                    if (mando != null && mando.PosMem != 0)
                    {
                        mando.PosMem = 0;
                        dataRepository.UpdateMandoPosMem(mando);
                    }
                }
                foreach (int pos in posiciones)
                {
                    Coche coche = dataRepository.FindCocheByPosMem(pos);
                    if (coche != null && coche.PosMem != 0)
                    {
                        coche.PosMem = 0;
                        dataRepository.UpdateCochePosMem(coche);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // delayMs is swapped from 0 to 1, so only the first call runs the teardown and later
            // calls return at once.
            if (Interlocked.CompareExchange(ref delayMs, 1, 0) != 0)
            {
                return;
            }
            // All steps share one try, so an exception in any step silently skips the ones after
            // it.
            try
            {
                StopScan();
                Disconnect(true);
                advertisementWatcher?.Stop();
                retryTimer?.Stop();
                CloseSession();
                // Each channel writer is completed and then the loop reading it is cancelled, and
                // each cancellation source is disposed right after Cancel.
                receivedChunks.Writer.TryComplete(null);
                readerCancel?.Cancel();
                readerCancel?.Dispose();
                receivedLines.Writer.TryComplete(null);
                dispatchCancel?.Cancel();
                dispatchCancel?.Dispose();
                commandLock?.Dispose();
                commandLock2?.Dispose();
                commandLock3?.Dispose();
                connectCancel?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private sealed partial class ResponseCollector
        {
            /// <summary>
            /// Plain public fields with no initializers here, so each stays null or false until
            /// something assigns it.
            /// </summary>
            public StringBuilder Received;
            public bool MarkerSeen;
            public TaskCompletionSource<bool> MarkerCompletion;
            public BluetoothConnection Owner;
            public TaskCompletionSource<bool> DoneCompletion;
            public Action<string> DataHandler;
        }
    }
}
