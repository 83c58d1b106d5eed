/*
 * Keeps tracks, their pit-lane settings and their section piece lists in one JSON file, with each
 * record tied to a track by its MAC string. Each public method reloads the whole file, finds or
 * edits records in the in-memory model, and for changes writes the whole model back, so only the
 * path is kept between calls. Ids come from counters stored in the same file and are raised before
 * each insert. Adding a track also creates a default section and pit lane for that MAC when none
 * exist yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Localization;
using GalveTec.Models;

namespace Bluetooth;

public class TrackDataStore
{
    private readonly string filePath;

    public TrackDataStore(string path)
    {
        filePath = path;
    }

    /// <summary>
    /// A missing file, unreadable JSON or a null result all give an empty model, so the next
    /// successful save replaces whatever the file held.
    /// </summary>
    private DataModelPistas Load()
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return new DataModelPistas();
            }
            return JsonSerializer.Deserialize<DataModelPistas>(File.ReadAllText(filePath)) ?? new DataModelPistas();
        }
        catch (Exception)
        {
            return new DataModelPistas();
        }
    }

    /// <summary>
    /// Overwrites the whole file with indented JSON; any exception is returned as a failed result
    /// carrying its message instead of being thrown.
    /// </summary>
    private OperationResult Save(DataModelPistas data)
    {
        try
        {
            JsonSerializerOptions value = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            string contents = JsonSerializer.Serialize(data, value);
            File.WriteAllText(filePath, contents);
            return new OperationResult
            {
                Success = true,
                Message = StringTable.gbz()
            };
        }
        catch (Exception ex)
        {
            return new OperationResult
            {
                Success = false,
                Message = ex.Message
            };
        }
    }

    public Pista FindTrackByMac(string mac)
    {
        DataModelPistas obj = Load();
        // Gives null when no track matches; MACs are compared with exact, case-sensitive string
        // equality.
        return obj.Pistas.FirstOrDefault((Pista e) => e.MAC == mac);
    }

    public OperationResult AddTrack(Pista track)
    {
        DataModelPistas obj = Load();
        // A duplicate MAC is rejected before any counter is raised, so no id is used up.
        if (obj.Pistas.Any((Pista e) => e.MAC == track.MAC))
        {
            return new OperationResult
            {
                Success = false,
                Message = StringTable.gca()
            };
        }
        // Prefix increment: with UltimoIdPista at 4, the track gets id 5 and the counter is saved
        // as 5; any id the caller set is replaced.
        track.Id = ++obj.UltimoIdPista;
        obj.Pistas.Add(track);
        // A section or pit lane already stored for this MAC, for example one made earlier through
        // AddSection, is kept unchanged.
        Tramo tramo = obj.Tramos.FirstOrDefault((Tramo e) => e.PistaMAC == track.MAC);
        if (tramo == null)
        {
            // A new section starts with eight pieces, all zero.
            tramo = new Tramo
            {
                Id = ++obj.UltimoIdTramo,
                PistaMAC = track.MAC,
                Piezas = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0 }
            };
            obj.Tramos.Add(tramo);
        }
        Pitlane pitlane = obj.Pitlane.FirstOrDefault((Pitlane e) => e.PistaMAC == track.MAC);
        if (pitlane == null)
        {
            pitlane = new Pitlane
            {
                Id = ++obj.UltimoIdPitLan,
                PistaMAC = track.MAC
            };
            obj.Pitlane.Add(pitlane);
        }
        // The track, section and pit lane are written together in one save, so a failed write
        // stores none of them, though the caller's track object already has its new id.
        return Save(obj);
    }

    public OperationResult UpdateTrack(Pista track)
    {
        DataModelPistas obj = Load();
        Pista pista = obj.Pistas.FirstOrDefault((Pista e) => e.MAC == track.MAC);
        if (pista == null)
        {
            return new OperationResult
            {
                Success = false,
                Message = StringTable.gcb()
            };
        }
        // Only the name is copied; the other fields of the passed track are ignored.
        pista.Nombre = track.Nombre;
        return Save(obj);
    }

    public Pitlane FindPitlaneByMac(string mac)
    {
        DataModelPistas obj = Load();
        return obj.Pitlane.FirstOrDefault((Pitlane e) => e.PistaMAC == mac);
    }

    public OperationResult AddPitlane(Pitlane pitlaneData)
    {
        DataModelPistas obj = Load();
        if (obj.Pitlane.Any((Pitlane e) => e.PistaMAC == pitlaneData.PistaMAC))
        {
            return new OperationResult
            {
                Success = false,
                Message = StringTable.gcc()
            };
        }
        // Pit lanes share the UltimoIdPitLan counter with the ones AddTrack creates.
        pitlaneData.Id = ++obj.UltimoIdPitLan;
        obj.Pitlane.Add(pitlaneData);
        return Save(obj);
    }

    public OperationResult UpdatePitlane(Pitlane pitlaneData)
    {
        DataModelPistas obj = Load();
        Pitlane pitlane = obj.Pitlane.FirstOrDefault((Pitlane e) => e.PistaMAC == pitlaneData.PistaMAC);
        if (pitlane == null)
        {
            return new OperationResult
            {
                Success = false,
                Message = StringTable.gcd()
            };
        }
        // The matched record's Id and PistaMAC stay as stored; only these five settings change.
        pitlane.UsarPista = pitlaneData.UsarPista;
        pitlane.GasolinaSegundos = pitlaneData.GasolinaSegundos;
        pitlane.NeumaticosSegundos = pitlaneData.NeumaticosSegundos;
        pitlane.ComboGasolinaIndice = pitlaneData.ComboGasolinaIndice;
        pitlane.ComboNeumaticosIndice = pitlaneData.ComboNeumaticosIndice;
        return Save(obj);
    }

    public Tramo FindSectionByMac(string mac)
    {
        DataModelPistas obj = Load();
        return obj.Tramos.FirstOrDefault((Tramo e) => e.PistaMAC == mac);
    }

    public OperationResult AddSection(Tramo section)
    {
        DataModelPistas obj = Load();
        if (obj.Tramos.Any((Tramo e) => e.PistaMAC == section.PistaMAC))
        {
            return new OperationResult
            {
                Success = false,
                Message = StringTable.gce()
            };
        }
        section.Id = ++obj.UltimoIdTramo;
        obj.Tramos.Add(section);
        return Save(obj);
    }

    public OperationResult UpdateSection(Tramo section)
    {
        DataModelPistas obj = Load();
        Tramo tramo = obj.Tramos.FirstOrDefault((Tramo e) => e.PistaMAC == section.PistaMAC);
        if (tramo == null)
        {
            return new OperationResult
            {
                Success = false,
                Message = StringTable.gcf()
            };
        }
        // The caller's list object is placed in the model as is and serialized straight away.
        tramo.Piezas = section.Piezas;
        return Save(obj);
    }
}
