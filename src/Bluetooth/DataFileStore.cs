using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Localization;
using GalveTec.Models;

namespace Bluetooth
{
    /// <summary>
    /// All record types live in one JSON file. Every operation reads the whole file, and every
    /// change rewrites it completely.
    /// </summary>
    public class DataFileStore
    {
        private readonly string _filePath;
        private readonly object _fileLock = new object();

        public DataFileStore(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Carga todos los datos del archivo JSON. Si el archivo no existe, devuelve un modelo vacío; si no se puede leer, lanza la excepción.
        /// </summary>
        public DataModelMandosChoches LoadData()
        {
            // The same lock guards loading and saving, so a read never sees a half-written file
            // from another thread in this instance. Each public method loads, changes and saves in
            // separate locked steps, so the whole sequence is not one locked unit.
            lock (_fileLock)
            {
                try
                {
                    // GetDirectoryName returns null or an empty string for a bare file name, and
                    // the check skips directory creation in that case.
                    string directory = Path.GetDirectoryName(_filePath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // A missing file is a normal first run and yields an empty model. The
                    // directory is still created above so that a later save can write without that
                    // step.
                    if (!File.Exists(_filePath)) return new DataModelMandosChoches();

                    string jsonContent = File.ReadAllText(_filePath);
                    // DeserializeObject returns null for content such as an empty file or the
                    // literal null. The fallback below turns that into an empty model.
                    var data = JsonConvert.DeserializeObject<DataModelMandosChoches>(jsonContent);

                    // Garantizamos que el modelo devuelto nunca sea nulo
                    return data ?? new DataModelMandosChoches();
                }
                catch (Exception)
                {
                    // Si hay un fallo de lectura o el JSON está mal formado, se propaga el error para no sobrescribir el archivo
                    throw;
                }
            }
        }

        /// <summary>
        /// Guarda el estado completo de las listas en el archivo JSON.
        /// </summary>
        public OperationResult SaveData(DataModelMandosChoches datos)
        {
            lock (_fileLock)
            {
                try
                {
                    // 1. Asegurarse de que el directorio de destino existe
                    string directory = Path.GetDirectoryName(_filePath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // 2. Definir archivos temporales para la transacción
                    string tempFilePath = _filePath + StringTable.CachedString828();

                    // 3. Serializar y escribir en el archivo temporal primero (Indented para que sea legible a humanos)
                    string jsonContent = JsonConvert.SerializeObject(datos, Formatting.Indented);
                    File.WriteAllText(tempFilePath, jsonContent);

                    // 4. Intercambio: reemplazamos el original por el temporal
                    if (File.Exists(_filePath))
                    {
                        // File.Replace swaps the temporary file into place without first removing
                        // the original, so a failure leaves the previous data file intact.
                        File.Replace(tempFilePath, _filePath, null);
                    }
                    else
                    {
                        // The move happens only after the full JSON is on disk in the temporary file,
                        // so a failure while serializing or writing leaves no partial data file.
                        File.Move(tempFilePath, _filePath);
                    }

                    return new OperationResult { Success = true, Message = StringTable.CachedString821() };
                }
                catch (Exception ex)
                {
                    // En caso de error, nos aseguramos de limpiar el archivo temporal
                    string tempFilePath = _filePath + StringTable.CachedString828();
                    // Cleanup runs on any exception, so a later save never starts beside a stale
                    // temporary file. If this delete throws, the exception leaves the method
                    // instead of returning a result.
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }

                    // The failure message is a fixed prefix followed by the exception text.
                    // Callers get a result object rather than an exception for errors raised
                    // inside the try.
                    return new OperationResult { Success = false, Message = StringTable.CachedString501() + ex.Message };
                }
            }
        }

        // ==========================================
        // MÉTODOS AUXILIARES DE AUTO-INCREMENTO
        // ==========================================
        private int ObtenerSiguienteIdMando(DataModelMandosChoches datos)
        {
            // The counter lives inside the model and is only raised, never lowered, so removing a
            // record does not free its Id for reuse. It is persisted only when the caller saves
            // this same model afterwards.
            datos.UltimoIdMando += 1;
            return datos.UltimoIdMando;
        }

        private int ObtenerSiguienteIdCoche(DataModelMandosChoches datos)
        {
            datos.UltimoIdCoche += 1;
            return datos.UltimoIdCoche;
        }

        private int ObtenerSiguienteIdPiloto(DataModelMandosChoches datos)
        {
            datos.UltimoIdPiloto += 1;
            return datos.UltimoIdPiloto;
        }

        private int ObtenerSiguienteIdEscuderia(DataModelMandosChoches datos)
        {
            datos.UltimoIdEscuderia += 1;
            return datos.UltimoIdEscuderia;
        }

        /// <summary>
        /// Reinicia a 0 todas las ubicaciones de memoria (PosMem) de mandos y coches en el JSON.
        /// Retorna true si la operación de guardado fue exitosa y se modificaron registros.
        /// </summary>
        public bool ClearAllPositionMemory()
        {
            var datos = LoadData();
            bool huboCambios = false;

            // 1. Recorrer y resetear memorias de todos los mandos
            if (datos.Mandos?.Any() == true)
            {
                foreach (var mando in datos.Mandos)
                {
                    mando.PosMem = 0;
                }
                huboCambios = true;
            }

            // 2. Recorrer y resetear memorias de todos los coches
            if (datos.Coches?.Any() == true)
            {
                foreach (var coche in datos.Coches)
                {
                    coche.PosMem = 0;
                }
                huboCambios = true;
            }

            // Si la lista está completamente vacía, no malgastamos recursos escribiendo en disco
            if (!huboCambios) return false;

            // 3. Persistir los cambios en el archivo físico y retornar el resultado
            var resultado = SaveData(datos);
            return resultado.Success;
        }

        /// <summary>
        /// Reinicia a 0 la ubicación de memoria (PosMem) de TODOS los mandos registrados.
        /// </summary>
        public bool ClearMandoPositionMemory()
        {
            var datos = LoadData();

            // Returns false without writing when the list is empty, so false covers both the empty
            // case and a failed save.
            if (!datos.Mandos.Any()) return false;

            foreach (var mando in datos.Mandos)
            {
                mando.PosMem = 0;
            }

            var resultado = SaveData(datos);
            return resultado.Success;
        }

        /// <summary>
        /// Actualiza el campo Identificador de todos los mandos registrados en la base de datos.
        /// Retorna un objeto OperationResult con el resultado y un mensaje descriptivo.
        /// </summary>
        public OperationResult SetAllMandoIdentifiers(string nuevoIdentificador)
        {
            var datos = LoadData();

            if (!datos.Mandos.Any())
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString829() };
            }

            foreach (var mando in datos.Mandos)
            {
                mando.Identificador = nuevoIdentificador;
            }

            var resultado = SaveData(datos);
            if (resultado.Success)
            {
                // The success message replaces the generic save message and includes the number of
                // records changed and the new value.
                resultado.Message = StringTable.CachedString830() + datos.Mandos.Count + StringTable.CachedString831() + nuevoIdentificador;
            }

            return resultado;
        }

        /// <summary>
        /// Actualiza el campo Identificador de todos los coches registrados en la base de datos.
        /// Retorna un objeto OperationResult con el resultado y un mensaje descriptivo.
        /// </summary>
        public OperationResult SetAllCocheIdentifiers(string nuevoIdentificador)
        {
            var datos = LoadData();

            if (!datos.Coches.Any())
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString832() };
            }

            foreach (var coche in datos.Coches)
            {
                coche.Identificador = nuevoIdentificador;
            }

            var resultado = SaveData(datos);
            if (resultado.Success)
            {
                resultado.Message = StringTable.CachedString830() + datos.Coches.Count + StringTable.CachedString833() + nuevoIdentificador;
            }

            return resultado;
        }

        /// <summary>
        /// Actualiza la ruta de la foto de todos los coches registrados en la base de datos.
        /// Retorna un objeto OperationResult con el resultado y un mensaje descriptivo.
        /// </summary>
        public OperationResult SetAllCocheFullPatchFotos(string nuevaRuta)
        {
            var datos = LoadData();

            if (!datos.Coches.Any())
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString832() };
            }

            foreach (var coche in datos.Coches)
            {
                coche.FullPatchFoto = nuevaRuta;
            }

            var resultado = SaveData(datos);
            if (resultado.Success)
            {
                resultado.Message = StringTable.CachedString834() + datos.Coches.Count + StringTable.CachedString835() + nuevaRuta;
            }

            return resultado;
        }

        // ==========================================
        // CRUD DE MANDOS
        // ==========================================
        public OperationResult AddMando(Mando mando)
        {
            var datos = LoadData();
            // Both the stored and the new identifier are normalized before comparing, so two
            // spellings that normalize to the same text count as duplicates. The normalized form
            // is what gets stored.
            string identificador = NormalizeIdentifier(mando.Identificador);
            
            // Validar Identificador
            if (datos.Mandos.Any(m => NormalizeIdentifier(m.Identificador) == identificador))
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString836() + mando.Identificador };
            }

            // The Id is assigned only after the duplicate check passes, so a rejected add does not
            // consume a number from the counter.
            mando.Identificador = identificador;
            mando.Id = ObtenerSiguienteIdMando(datos);
            datos.Mandos.Add(mando);
            return SaveData(datos);
        }

        public Mando FindMandoById(int id)
        {
            var datos = LoadData();
            return datos.Mandos.FirstOrDefault(m => m.Id == id);
        }

        public string NormalizeIdentifier(string cadena)
        {
            // Null, empty and whitespace-only input all map to the same fixed string, so they
            // count as equal to one another when checking for duplicates.
            if (string.IsNullOrWhiteSpace(cadena)) return StringTable.CachedString34();
            // Upper-casing uses the current culture. Trim runs before the replacement, then the
            // regex pass below and a final Trim clean up whatever the replacement leaves.
            string s_sin_espacios = cadena.ToUpper().Trim().Replace(StringTable.CachedString719(), StringTable.CachedString426());
            return System.Text.RegularExpressions.Regex.Replace(s_sin_espacios, StringTable.CachedString837(), StringTable.CachedString426()).Trim();
        }
        public Mando FindMandoByIdentifier(string identificador)
        {
            // A blank lookup returns null early, without reading the file.
            if (string.IsNullOrWhiteSpace(identificador)) return null;
            var datos = LoadData();
            string ident = NormalizeIdentifier(identificador);
            // Stored identifiers are normalized again on every comparison, so records saved before
            // normalization still match.
            return datos.Mandos.FirstOrDefault(m => NormalizeIdentifier(m.Identificador) == ident);
        }

        public Mando FindMandoByPosMem(int posicion)
        {
            var datos = LoadData();
            return datos.Mandos.FirstOrDefault(m => m.PosMem == posicion);
        }

        public OperationResult UpdateMando(Mando mando)
        {
            var datos = LoadData();
            var mandoExistente = datos.Mandos.FirstOrDefault(m => m.Id == mando.Id);
            if (mandoExistente == null)
                return new OperationResult { Success = false, Message = StringTable.CachedString838() + mando.Id };

            mandoExistente.Nombre = mando.Nombre;
            // PosMem is overwritten here as well as Nombre. The Identificador is left unchanged by
            // this method.
            mandoExistente.PosMem = mando.PosMem;
            
            return SaveData(datos);
        }

        public OperationResult UpdateMandoPosMem(Mando mando)
        {
            var datos = LoadData();
            var mandoExistente = datos.Mandos.FirstOrDefault(m => m.Id == mando.Id);
            if (mandoExistente == null)
                return new OperationResult { Success = false, Message = StringTable.CachedString839() };

            mandoExistente.PosMem = mando.PosMem;
            
            return SaveData(datos);
        }

        public OperationResult RemoveMando(int id)
        {
            var datos = LoadData();
            var mando = datos.Mandos.FirstOrDefault(m => m.Id == id);
            if (mando == null) 
                return new OperationResult { Success = false, Message = StringTable.CachedString838() + id };

            datos.Mandos.Remove(mando);
            return SaveData(datos);
        }

        public List<Mando> GetMandos() => LoadData().Mandos;

        // ==========================================
        // CRUD DE COCHES
        // ==========================================
        public OperationResult AddCoche(Coche coche)
        {
            var datos = LoadData();

            string identificador = NormalizeIdentifier(coche.Identificador);
            // Validar Identificador
            if (datos.Coches.Any(c => NormalizeIdentifier(c.Identificador) == identificador))
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString840() + coche.Identificador };
            }

            coche.Identificador = identificador;
            coche.Id = ObtenerSiguienteIdCoche(datos);
            datos.Coches.Add(coche);
            return SaveData(datos);
        }

        public Coche FindCocheById(int id)
        {
            var datos = LoadData();
            return datos.Coches.FirstOrDefault(c => c.Id == id);
        }

        public Coche FindCocheByIdentifier(string identificador)
        {
            if (string.IsNullOrWhiteSpace(identificador)) return null;
            var datos = LoadData();
            string ident = NormalizeIdentifier(identificador);
            return datos.Coches.FirstOrDefault(c => NormalizeIdentifier(c.Identificador) == ident);
        }

        public Coche FindCocheByPosMem(int posicion)
        {
            var datos = LoadData();
            return datos.Coches.FirstOrDefault(c => c.PosMem == posicion);
        }

        public OperationResult UpdateCoche(Coche coche)
        {
            var datos = LoadData();
            var cocheExistente = datos.Coches.FirstOrDefault(c => c.Id == coche.Id);
            if (cocheExistente == null)
                return new OperationResult { Success = false, Message = StringTable.CachedString841() + coche.Id };

            // Validar si el Identificador nuevo está duplicado por otro coche distinto
            string identificador = NormalizeIdentifier(coche.Identificador);
            if (datos.Coches.Any(c => c.Id != coche.Id && NormalizeIdentifier(c.Identificador) == identificador))
                return new OperationResult { Success = false, Message = StringTable.CachedString842() + coche.Identificador };

            // Validar integridad de claves foráneas (Piloto y Escudería existen)
            if (!datos.Pilotos.Any(p => p.Id == coche.PilotoID))
                return new OperationResult { Success = false, Message = StringTable.CachedString843() + coche.PilotoID };

            if (!datos.Escuderias.Any(e => e.Id == coche.EscuderiaID))
                return new OperationResult { Success = false, Message = StringTable.CachedString844() + coche.EscuderiaID };

            // Atualizar campos básicos directos
            cocheExistente.Identificador = identificador;
            cocheExistente.Nombre = coche.Nombre;
            cocheExistente.FullPatchFoto = coche.FullPatchFoto;
            cocheExistente.PilotoID = coche.PilotoID;
            cocheExistente.EscuderiaID = coche.EscuderiaID;

            return SaveData(datos);
        }

        public OperationResult UpdateCochePosMem(Coche coche)
        {
            var datos = LoadData();
            var cocheExistente = datos.Coches.FirstOrDefault(c => c.Id == coche.Id);
            if (cocheExistente == null)
                return new OperationResult { Success = false, Message = StringTable.CachedString845() };

            cocheExistente.PosMem = coche.PosMem;
            return SaveData(datos);
        }

        public OperationResult RemoveCoche(int id)
        {
            var datos = LoadData();
            var coche = datos.Coches.FirstOrDefault(c => c.Id == id);
            if (coche == null) 
                return new OperationResult { Success = false, Message = StringTable.CachedString841() + id };

            datos.Coches.Remove(coche);
            return SaveData(datos);
        }

        public List<Coche> GetCoches() => LoadData().Coches;
        public List<Piloto> GetPilotos() => LoadData().Pilotos;

        /// <summary>
        /// Busca la próxima cadena con el prefijo dado que no esté en uso en la lista proporcionada.
        /// </summary>
        public string GenerateFreeName<T>(string prefijo, List<T> items, Func<T, string> fnGetNombre) where T : class
        {
            var usedNumbers = new HashSet<int>();

            foreach (var item in items)
            {
                string nombre = fnGetNombre(item);
                if (!string.IsNullOrEmpty(nombre) && nombre.StartsWith(prefijo))
                {
                    // Only the text after the prefix counts. A suffix that does not parse as an
                    // integer is ignored and blocks no number. StartsWith here uses the current
                    // culture's comparison.
                    string sufijo = nombre.Substring(prefijo.Length).Trim();
                    if (int.TryParse(sufijo, out int num))
                    {
                        usedNumbers.Add(num);
                    }
                }
            }

            int siguienteDisponible = 1;
            while (usedNumbers.Contains(siguienteDisponible))
            {
                siguienteDisponible++;
            }

            // The number is the lowest positive integer not yet taken, so gaps are filled first.
            // For example, with names ending in 1, 2 and 4, the result ends in 3.
            return prefijo + siguienteDisponible.ToString(StringTable.CachedString641());
        }

        /// <summary>
        /// Sugiere el próximo nombre para un piloto nuevo, a partir del último Id asignado.
        /// </summary>
        public string NextPilotoName()
        {
            // The suggestion comes from the counter plus one and does not raise it, so repeated
            // calls return the same text until a piloto is added. For example, with UltimoIdPiloto
            // = 4 the number part is 5 formatted with the shared pattern.
            int nextId = LoadData().UltimoIdPiloto + 1;
            return $"{StringTable.CachedString613()}{nextId.ToString(StringTable.CachedString641())}";
        }

        /// <summary>
        /// Sugiere el próximo nombre para un mando nuevo, a partir del último Id asignado.
        /// </summary>
        public string NextMandoName()
        {
            int nextId = LoadData().UltimoIdMando + 1;
            return $"{StringTable.CachedString90()}{nextId.ToString(StringTable.CachedString641())}";
        }

        /// <summary>
        /// Sugiere el próximo nombre para un coche nuevo, a partir del último Id asignado.
        /// </summary>
        public string NextCocheName()
        {
            int nextId = LoadData().UltimoIdCoche + 1;
            return $"{StringTable.CachedString391()}{nextId.ToString(StringTable.CachedString641())}";
        }

        /// <summary>
        /// Sugiere el próximo Nombre libre para una escuderia nueva.
        /// </summary>
        public string NextEscuderiaName()
        {
            var datos = LoadData();
            return GenerateFreeName(StringTable.CachedString846(), datos.Escuderias, e => e.Nombre);
        }

        // ==========================================
        // CRUD DE PILOTOS
        // ==========================================
        public OperationResult AddPiloto(Piloto piloto)
        {
            var datos = LoadData();
            piloto.Id = ObtenerSiguienteIdPiloto(datos);
            datos.Pilotos.Add(piloto);
            return SaveData(datos);
        }

        public Piloto FindPilotoById(int id)
        {
            var datos = LoadData();
            return datos.Pilotos.FirstOrDefault(p => p.Id == id);
        }

        public Piloto FindPilotoByName(string nombre)
        {
            var datos = LoadData();
            return datos.Pilotos.FirstOrDefault(p => p.Nombre == nombre);
        }

        public OperationResult UpdatePiloto(Piloto piloto)
        {
            var datos = LoadData();
            var pilotoExistente = datos.Pilotos.FirstOrDefault(p => p.Id == piloto.Id);
            if (pilotoExistente == null) 
                return new OperationResult { Success = false, Message = StringTable.CachedString847() + piloto.Id };

            pilotoExistente.Nombre = piloto.Nombre;
            pilotoExistente.Nacionalidad = piloto.Nacionalidad;
            pilotoExistente.FotoPath = piloto.FotoPath;
            return SaveData(datos);
        }

        public OperationResult RemovePiloto(int id)
        {
            var datos = LoadData();
            var piloto = datos.Pilotos.FirstOrDefault(p => p.Id == id);
            if (piloto == null) 
                return new OperationResult { Success = false, Message = StringTable.CachedString847() + id };

            // A piloto still referenced by any car cannot be removed. This keeps the car-to-piloto
            // link that UpdateCoche checks.
            if (datos.Coches.Any(c => c.PilotoID == id))
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString848() };
            }

            datos.Pilotos.Remove(piloto);
            return SaveData(datos);
        }

        // ==========================================
        // CRUD DE ESCUDERIAS
        // ==========================================
        public OperationResult AddEscuderia(Escuderia escuderia)
        {
            var datos = LoadData();
            escuderia.Id = ObtenerSiguienteIdEscuderia(datos);
            datos.Escuderias.Add(escuderia);
            return SaveData(datos);
        }

        public Escuderia FindEscuderiaById(int id)
        {
            var datos = LoadData();
            return datos.Escuderias.FirstOrDefault(e => e.Id == id);
        }

        public Escuderia FindEscuderiaByName(string nombre)
        {
            var datos = LoadData();
            return datos.Escuderias.FirstOrDefault(e => e.Nombre == nombre);
        }

        public OperationResult UpdateEscuderia(Escuderia escuderia)
        {
            var datos = LoadData();
            var escuderiaExistente = datos.Escuderias.FirstOrDefault(e => e.Id == escuderia.Id);
            if (escuderiaExistente == null) 
                return new OperationResult { Success = false, Message = StringTable.CachedString849() + escuderia.Id };

            escuderiaExistente.Nombre = escuderia.Nombre;
            escuderiaExistente.Pais = escuderia.Pais;
            escuderiaExistente.LogoPath = escuderia.LogoPath;
            return SaveData(datos);
        }

        public OperationResult RemoveEscuderia(int id)
        {
            var datos = LoadData();
            var escuderia = datos.Escuderias.FirstOrDefault(e => e.Id == id);
            if (escuderia == null) 
                return new OperationResult { Success = false, Message = StringTable.CachedString849() + id };

            // Same rule for escuderias: removal is refused while any car still references this Id.
            if (datos.Coches.Any(c => c.EscuderiaID == id))
            {
                return new OperationResult { Success = false, Message = StringTable.CachedString850() };
            }

            datos.Escuderias.Remove(escuderia);
            return SaveData(datos);
        }

        public List<Escuderia> GetEscuderias() => LoadData().Escuderias;

        public List<Mando> GetMandosByIdentifier(string identificador)
        {
            var datos = LoadData();
            // This compares the exact stored text, without normalizing, unlike
            // FindMandoByIdentifier.
            return datos.Mandos?.Where(m => m.Identificador == identificador).ToList() ?? new List<Mando>();
        }

        public List<Coche> GetCochesByIdentifier(string identificador)
        {
            var datos = LoadData();
            return datos.Coches?.Where(c => c.Identificador == identificador).ToList() ?? new List<Coche>();
        }

        public string GenerateRandomColor()
        {
            var datos = LoadData();
            
            // Capturamos los colores utilizados por los mandos ya existentes en la BBDD (en Mayúsculas para comparación exacta insensible a caso)
            HashSet<string> coloresExistentes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (datos.Mandos != null)
            {
                foreach (var mando in datos.Mandos)
                {
                    if (!string.IsNullOrEmpty(mando.Color))
                    {
                        coloresExistentes.Add(mando.Color.ToUpper());
                    }
                }
            }

            // Colores base prioritarios
            List<string> coloresBase = new List<string>
            {
                StringTable.CachedString851(),
                StringTable.CachedString852(),
                StringTable.CachedString853(),
                StringTable.CachedString854(),
                StringTable.CachedString855(),
                StringTable.CachedString856(),
                StringTable.CachedString857(),
                StringTable.CachedString858(),
                StringTable.CachedString859(),
                StringTable.CachedString860(),
                StringTable.CachedString861(),
                StringTable.CachedString862(),
                StringTable.CachedString863(),
                StringTable.CachedString864(),
                StringTable.CachedString865(),
                StringTable.CachedString866(),
                StringTable.CachedString867(),
                StringTable.CachedString868(),
                StringTable.CachedString869(),
                StringTable.CachedString870()
            };

            // 1. Intentar devolver uno de los colores habituales que NO se usen en la BBDD
            foreach (var colorBase in coloresBase)
            {
                if (!coloresExistentes.Contains(colorBase.ToUpper()))
                {
                    return colorBase;
                }
            }

            // 2. Si todos los colores habituales están ocupados, generar uno aleatorio que no usen los mandos existentes
            Random rnd = new Random();
            return GenerarColorAleatorioDistante(rnd, coloresExistentes);
        }

        /// <summary>
        /// Genera un color aleatorio, evitando tonos casi blancos o casi negros y los códigos ya usados por los mandos existentes.
        /// </summary>
        private string GenerarColorAleatorioDistante(Random rnd, HashSet<string> coloresExistentes)
        {
            // The attempt cap bounds the loop. When every try is filtered out or already used, the
            // fixed fallback below is returned, and that value may already be in use.
            int intentosMaximos = 100;

            for (int intento = 0; intento < intentosMaximos; intento++)
            {
                int colorR = rnd.Next(256);
                int colorG = rnd.Next(256);
                int colorB = rnd.Next(256);

                // Filtro para evitar tonos demasiado pálidos (grises muy claros, donde R, G y B son > 240)
                if (colorR > 240 && colorG > 240 && colorB > 240) continue;

                // Filtro para evitar tonos demasiado oscuros (grises muy oscuros, donde R, G y B son < 30)
                if (colorR < 30 && colorG < 30 && colorB < 30) continue;

                // Each channel is formatted with the same shared pattern and appended after a
                // fixed prefix, and the result is compared against existing colours through the
                // case-insensitive set.
                string colorRGB = StringTable.CachedString169() + colorR.ToString(StringTable.CachedString170()) + colorG.ToString(StringTable.CachedString170()) + colorB.ToString(StringTable.CachedString170());

                // Evitar duplicar el color en caso de que el código RGB aleatorio coincida exactamente con uno ya usado
                if (coloresExistentes.Contains(colorRGB))
                {
                    continue;
                }

                return colorRGB;
            }

            // Contingencia: si no se encontró un color libre tras todos los intentos
            return StringTable.CachedString871();
        }

        /// <summary>
        /// Devuelve la cantidad de mandos registrados en la memoria / BBDD.
        /// </summary>
        public int CountMandos()
        {
            var datos = LoadData();
            return datos.Mandos.Count;
        }

        /// <summary>
        /// Devuelve la cantidad de coches registrados en la memoria / BBDD.
        /// </summary>
        public int CountCoches()
        {
            var datos = LoadData();
            return datos.Coches.Count;
        }

        /// <summary>
        /// Devuelve la cantidad de pilotos registrados en la memoria / BBDD.
        /// </summary>
        public int CountPilotos()
        {
            var datos = LoadData();
            return datos.Pilotos.Count;
        }

        /// <summary>
        /// Devuelve la cantidad de escuderias registradas en la memoria / BBDD.
        /// </summary>
        public int CountEscuderias()
        {
            var datos = LoadData();
            return datos.Escuderias.Count;
        }

        /// <summary>
        /// Elimina todos los registros de la base de datos.
        /// </summary>
        public OperationResult ResetData()
        {
            // A fresh model also resets the Id counters to their defaults, so Ids will be issued
            // again from the start.
            var datos = new DataModelMandosChoches();
            return SaveData(datos);
        }

        /// <summary>
        /// Obtiene el primer coche que usa el piloto 1.
        /// </summary>
        public Coche FindCocheWithPilotoOne()
        {
            var datos = LoadData();
            // Id 1 is simply the first Id the counter hands out after an empty start. This lookup
            // does not check that a piloto with that Id still exists.
            return datos.Coches.FirstOrDefault(c => c.PilotoID == 1);
        }

        /// <summary>
        /// Obtiene el primer coche que pertenece a la escudería 1.
        /// </summary>
        public Coche FindCocheWithEscuderiaOne()
        {
            var datos = LoadData();
            return datos.Coches.FirstOrDefault(c => c.EscuderiaID == 1);
        }


    }
}
