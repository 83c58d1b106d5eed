/*
 * Keeps section images in a folder under the application directory, and keeps a JSON list of saved
 * settings for those images in the user's local application data. Items come from image file
 * names: ListTramos builds one item for each file whose name matches a regular expression, and
 * GetTramosByMac adds the values saved for one track MAC, matched by file name. SaveTramo,
 * SaveTramosForMac and DeleteTramoFile each reload the whole JSON list, change it in memory and
 * rewrite the file, so no list is cached between calls. The constructor creates both folders
 * before any other method runs.
 */
using System.Linq;

namespace Bluetooth
{
    public class TramoStorage
    {
        /// <summary>
        /// Made from the application base directory plus two string-table segments and set once in
        /// the constructor; every image lookup, import and delete resolves names against it.
        /// </summary>
        private readonly string imageFolder;
        /// <summary>
        /// Full path of the JSON record file; EnsureDirectories creates its parent folder, not the
        /// file itself.
        /// </summary>
        private readonly string dataFilePath;
        public TramoStorage()
        {
            string baseDir = System.AppDomain.CurrentDomain.BaseDirectory;
            imageFolder = System.IO.Path.Combine(baseDir, Localization.StringTable.gdz(), Localization.StringTable.gea());
            dataFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Localization.StringTable.fpt(), Localization.StringTable.geb());
            // Creating both folders here means the WriteAllText calls in the save methods find the
            // JSON file's directory already present, unless something removes it later.
            EnsureDirectories();
            if (System.IO.File.Exists(dataFilePath))
            {
                System.IO.File.ReadAllText(dataFilePath);
            }
        }
        private void EnsureDirectories()
        {
            if (!System.IO.Directory.Exists(imageFolder))
            {
                System.IO.Directory.CreateDirectory(imageFolder);
            }
            string directorio = System.IO.Path.GetDirectoryName(dataFilePath);
            if (!System.IO.Directory.Exists(directorio))
            {
                System.IO.Directory.CreateDirectory(directorio);
            }
        }
        /// <summary>
        /// Builds one item per file in the image folder whose name ParseFileName accepts, and drops
        /// the others without notice. Each item has its description and centimetres from the name
        /// and Cantidad 0, but no PistaMAC or assigned Id.
        /// </summary>
        public System.Collections.Generic.List<GalveTec.Models.TramoItem> ListTramos()
        {
            System.Collections.Generic.List<GalveTec.Models.TramoItem> list = new System.Collections.Generic.List<GalveTec.Models.TramoItem>();
            // The folder may be removed after construction; in that case the result is an empty
            // list rather than an exception from GetFiles.
            if (!System.IO.Directory.Exists(imageFolder))
            {
                return list;
            }
            string[] files = System.IO.Directory.GetFiles(imageFolder, Localization.StringTable.gec());
            foreach (string filePath in files)
            {
                string fileName = System.IO.Path.GetFileName(filePath);
                // This one file name is skipped, with letter case ignored.
                if (fileName.Equals(Localization.StringTable.ged(), System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                GalveTec.Models.TramoItem tramoItem = ParseFileName(fileName);
                if (tramoItem != null)
                {
                    // Archivo keeps the name with its extension, and it is the key that
                    // GetTramosByMac, SaveTramo and DeleteTramoFile match on.
                    tramoItem.Archivo = fileName;
                    tramoItem.ImagePath = System.IO.Path.Combine(imageFolder, fileName);
                    list.Add(tramoItem);
                }
            }
            return list;
        }
        /// <summary>
        /// Reads the pattern's first group as the description and its second group as whole
        /// centimetres. A name that doesn't match, or whose second group isn't a valid int (empty,
        /// or too large so int.Parse overflows), returns null instead of throwing.
        /// </summary>
        private GalveTec.Models.TramoItem ParseFileName(string fileName)
        {
            try
            {
                // The extension is removed first, so the pattern sees only the base name.
                string input = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string pattern = Localization.StringTable.gee();
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(input, pattern);
                if (match.Success)
                {
                    string descripcion = match.Groups[1].Value.Trim();
                    int centimetros = int.Parse(match.Groups[2].Value);
                    return new GalveTec.Models.TramoItem
                    {
                        Descripcion = descripcion,
                        Centimetros = centimetros,
                        Cantidad = 0
                    };
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Combines the images on disk with the records saved for pistaMAC. An image with no saved
        /// record still appears, with Cantidad 0 and its Id left unassigned, so the result lists
        /// every parseable image and not just the saved ones. Any exception, including an
        /// unreadable JSON file rethrown by LoadTramos, gives an empty list.
        /// </summary>
        public System.Collections.Generic.List<GalveTec.Models.TramoItem> GetTramosByMac(string pistaMAC)
        {
            try
            {
                System.Collections.Generic.List<GalveTec.Models.TramoItem> list = ListTramos();
                // Filtering by MAC first means a record for the same file name under another track
                // is never used here.
                System.Collections.Generic.List<GalveTec.Models.TramoItem> guardados = LoadTramos().Where((GalveTec.Models.TramoItem item) => item.PistaMAC == pistaMAC).ToList();
                foreach (GalveTec.Models.TramoItem item2 in list)
                {
                    GalveTec.Models.TramoItem tramoItem = guardados.FirstOrDefault((GalveTec.Models.TramoItem tabla) => tabla.Archivo == item2.Archivo);
                    if (tramoItem != null)
                    {
                        // Saved values replace the ones parsed from the file name, so edits to the
                        // description or centimetres take precedence over the name.
                        item2.Descripcion = tramoItem.Descripcion;
                        item2.Centimetros = tramoItem.Centimetros;
                        item2.Cantidad = tramoItem.Cantidad;
                        item2.Id = tramoItem.Id;
                        item2.PistaMAC = pistaMAC;
                    }
                    else
                    {
                        item2.PistaMAC = pistaMAC;
                        item2.Cantidad = 0;
                    }
                }
                return list;
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<GalveTec.Models.TramoItem>();
            }
        }
        /// <summary>
        /// A missing file, or JSON null, gives an empty list. An unreadable or malformed file
        /// throws, so callers that save do not overwrite it.
        /// </summary>
        private System.Collections.Generic.List<GalveTec.Models.TramoItem> LoadTramos()
        {
            try
            {
                if (System.IO.File.Exists(dataFilePath))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<GalveTec.Models.TramoItem>>(System.IO.File.ReadAllText(dataFilePath)) ?? new System.Collections.Generic.List<GalveTec.Models.TramoItem>();
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return new System.Collections.Generic.List<GalveTec.Models.TramoItem>();
        }
        /// <summary>
        /// Inserts or updates one record, keyed on PistaMAC together with Archivo. An existing
        /// record gets the new description, centimetres and quantity and keeps its own Id.
        /// Otherwise the passed object itself is added to the list, and its Id is changed.
        /// </summary>
        public void SaveTramo(GalveTec.Models.TramoItem tramo)
        {
            try
            {
                System.Collections.Generic.List<GalveTec.Models.TramoItem> list = LoadTramos();
                GalveTec.Models.TramoItem tramoItem = list.FirstOrDefault((GalveTec.Models.TramoItem t) => t.PistaMAC == tramo.PistaMAC && t.Archivo == tramo.Archivo);
                if (tramoItem != null)
                {
                    tramoItem.Descripcion = tramo.Descripcion;
                    tramoItem.Centimetros = tramo.Centimetros;
                    tramoItem.Cantidad = tramo.Cantidad;
                }
                else
                {
                    // A new Id is one above the highest Id across all tracks: Ids 3 and 7 give 8,
                    // and an empty list gives 1.
                    tramo.Id = ((list.Count > 0) ? (list.Max((GalveTec.Models.TramoItem t) => t.Id) + 1) : 1);
                    list.Add(tramo);
                }
                string contents = Newtonsoft.Json.JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(dataFilePath, contents);
            }
            catch (System.Exception ex)
            {
                // Any failure is rethrown with a string-table prefix and the original message
                // text; the original exception is not attached.
                throw new System.Exception(Localization.StringTable.gef() + ex.Message);
            }
        }
        /// <summary>
        /// Replaces all records for pistaMAC with the given items and leaves other tracks' records
        /// alone. An empty list removes every record for that track. The passed items are changed
        /// in place, since their Id and PistaMAC are overwritten.
        /// </summary>
        public void SaveTramosForMac(string pistaMAC, System.Collections.Generic.List<GalveTec.Models.TramoItem> tramos)
        {
            try
            {
                System.Collections.Generic.List<GalveTec.Models.TramoItem> list = LoadTramos();
                list.RemoveAll((GalveTec.Models.TramoItem t) => t.PistaMAC == pistaMAC);
                // The maximum is taken after this track's old records are removed, so their Ids
                // can be given out again. For example, with a remaining maximum of 4 and three
                // items, the new Ids are 5, 6 and 7.
                int maxId = ((list.Count > 0) ? list.Max((GalveTec.Models.TramoItem t) => t.Id) : 0);
                foreach (GalveTec.Models.TramoItem tramo in tramos)
                {
                    tramo.Id = ++maxId;
                    tramo.PistaMAC = pistaMAC;
                    list.Add(tramo);
                }
                string contents = Newtonsoft.Json.JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(dataFilePath, contents);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(Localization.StringTable.geg() + ex.Message);
            }
        }
        /// <summary>
        /// Copies an image into the folder under its own file name. It throws with a string-table
        /// message if that name is already taken or doesn't parse, so it either returns true or
        /// throws.
        /// </summary>
        public bool ImportTramoFile(string rutaImagenOrigen)
        {
            try
            {
                string fileName = System.IO.Path.GetFileName(rutaImagenOrigen);
                string destino = System.IO.Path.Combine(imageFolder, fileName);
                if (System.IO.File.Exists(destino))
                {
                    throw new System.Exception(Localization.StringTable.geh() + fileName + Localization.StringTable.gei());
                }
                if (ParseFileName(fileName) == null)
                {
                    throw new System.Exception(Localization.StringTable.gej());
                }
                System.IO.File.Copy(rutaImagenOrigen, destino);
                return true;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Deletes an image and every saved record with that file name, for all tracks. If the file
        /// is absent it returns false and the JSON is untouched. The image is deleted before the
        /// JSON is loaded, so a failing load or write throws after the file is already gone.
        /// </summary>
        public bool DeleteTramoFile(string nombreArchivo)
        {
            try
            {
                string ruta = System.IO.Path.Combine(imageFolder, nombreArchivo);
                if (System.IO.File.Exists(ruta))
                {
                    System.IO.File.Delete(ruta);
                    System.Collections.Generic.List<GalveTec.Models.TramoItem> list = LoadTramos();
                    // ToList copies the matches first, so Remove doesn't change the list while it
                    // is being enumerated, which would throw.
                    foreach (GalveTec.Models.TramoItem item in list.Where((GalveTec.Models.TramoItem t) => t.Archivo == nombreArchivo).ToList())
                    {
                        list.Remove(item);
                    }
                    string contents = Newtonsoft.Json.JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.Indented);
                    System.IO.File.WriteAllText(dataFilePath, contents);
                    return true;
                }
                return false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        public string GetImageFolder()
        {
            return imageFolder;
        }
    }
}
