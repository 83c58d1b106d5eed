using System;
using System.Collections.Generic;
using Localization;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// The program's texts are a blank placeholder block. A test that needs a hidden text to hold
    /// something puts a made-up marker of its own into that slot and restores the slot afterwards.
    /// Every test class that does so joins the "StringTable" collection, so they never overlap.
    /// </summary>
    internal sealed class TextMarkers : IDisposable
    {
        // Slots of the texts the stores read: the temporary-file suffix and the identifier
        // normalisation (DataFileStore), the section folders, file names and pattern (TramoStorage).
        public const int TempSuffix = 828, IdentifierSpace = 719, IdentifierPattern = 837;
        public const int SectionImageRoot = 1565, SectionImageFolder = 1566, SectionDataFolder = 1377,
            SectionDataFile = 1567, SectionImageGlob = 1568, SectionSkippedFile = 1569, SectionNamePattern = 1570;

        private readonly List<(int Slot, string Old)> saved = new List<(int, string)>();

        public static TextMarkers Use(params (int Slot, string Text)[] markers)
        {
            var m = new TextMarkers();
            foreach (var (slot, text) in markers)
            {
                m.saved.Add((slot, StringTable.CachedStrings[slot]));
                StringTable.CachedStrings[slot] = text;
            }
            return m;
        }

        /// <summary>Markers that let DataFileStore save and normalise identifiers.</summary>
        public static TextMarkers ForDataFileStore()
        {
            return Use((TempSuffix, ".marker-tmp"), (IdentifierSpace, "|"), (IdentifierPattern, "#"));
        }

        public void Dispose()
        {
            for (int i = saved.Count - 1; i >= 0; i--)
            {
                StringTable.CachedStrings[saved[i].Slot] = saved[i].Old;
            }
        }
    }

    [CollectionDefinition("StringTable", DisableParallelization = true)]
    public class StringTableCollection
    {
    }
}
