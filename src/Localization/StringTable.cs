/*
 * Serves a fixed table of strings decoded from one shared UTF-8 byte array, building each .NET
 * string only the first time it is requested. Each numbered accessor owns one slot of
 * CachedStrings and one byte span of EncodedData. On a miss it passes its slot, start offset and
 * byte length to DecodeAndCache, which decodes the span, stores the result in the slot and returns
 * it; later calls return the stored reference directly. The accessors' spans lie end to end from
 * offset 0 through 8132 with no gaps or overlaps, so both arrays must be set up before the first
 * call.
 */
using System.Text;

namespace Localization
{
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the UTF-8 bytes of the strings back to back; an accessor's string is the bytes
        /// from its offset for its length. The accessors here read up to index 8132 (the last
        /// starts at 8123 and reads 10 bytes), so the array needs at least 8133 bytes or that call
        /// throws ArgumentOutOfRangeException. A null array makes Encoding.GetString throw
        /// ArgumentNullException. The field is internal and not readonly, so replacing the bytes
        /// after some strings are cached leaves those cached strings holding the old text.
        /// </summary>
        internal static byte[] EncodedData;

        /// <summary>
        /// One slot per accessor, indexed by the accessor's number; null means not yet decoded. The
        /// highest slot used here is 348, so the array needs a length of at least 349. It must be
        /// allocated before any accessor runs, since reading a slot of a null array throws
        /// NullReferenceException. The accessors test only for null, so a string placed in a slot
        /// ahead of time is returned as is, and EncodedData is never read for it.
        /// </summary>
        internal static string[] CachedStrings;

        /// <summary>
        /// Decodes one span on a cache miss and records the result so the next call to the same
        /// accessor skips decoding. The index, offset and length arrive as constants from the
        /// calling accessor, and nothing here checks that they belong together; passing another
        /// accessor's slot would store this text under that index. Both static arrays are read as
        /// they stand at the moment of the call.
        /// </summary>
        private static string DecodeAndCache(int index, int offset, int length)
        {
            // length counts bytes, not characters, so a span holding multi-byte UTF-8 sequences
            // yields a string with fewer chars than its length. A sequence cut off at either end
            // of the span decodes to U+FFFD, because Encoding.UTF8 substitutes invalid bytes
            // rather than throwing. An offset or length that runs past the array throws
            // ArgumentOutOfRangeException before anything is cached.
            string value = Encoding.UTF8.GetString(EncodedData, offset, length);
            // The slot is written only after decoding succeeds, so a throwing decode leaves it
            // null and the next call tries again. Two threads that miss at the same moment can
            // both decode and both store; the slot ends up holding one of two strings with equal
            // contents.
            CachedStrings[index] = value;
            // Returns this decode's own instance rather than re-reading the slot, so the caller
            // gets its result even if another thread stored an equal string in between.
            return value;
        }

        /// <summary>
        /// Each accessor has the same shape: its number is both its cache slot and the first
        /// argument to DecodeAndCache, followed by the span's start offset and byte length. Index 0
        /// opens the layout at offset 0 and covers bytes 0 through 44, so the next accessor begins
        /// at 0 + 45 = 45.
        /// </summary>
        public static string CachedString0()
        {
            // The null-coalescing operator turns the first call into a decode and later calls into
            // a single array read. On the first call slot 0 is null, so DecodeAndCache(0, 0, 45)
            // runs and fills it; afterwards the slot is non-null and the right side is never
            // evaluated. A non-null slot is returned even if it no longer matches the bytes.
            return CachedStrings[0] ?? DecodeAndCache(0, 0, 45);
        }

        /// <summary>
        /// Starts at 45, where index 0 ends, and reads 84 bytes, covering 45 through 128; 45 + 84 =
        /// 129 is where index 2 starts. Each offset is the running sum of the lengths before it,
        /// which is what keeps the spans from overlapping.
        /// </summary>
        public static string CachedString1()
        {
            return CachedStrings[1] ?? DecodeAndCache(1, 45, 84);
        }

        /// <summary>
        /// Covers 129 through 194 (66 bytes). If this string's byte length changes, every later
        /// offset from 195 onward must move by the same amount, or later accessors decode slices
        /// that straddle two strings.
        /// </summary>
        public static string CachedString2()
        {
            return CachedStrings[2] ?? DecodeAndCache(2, 129, 66);
        }

        public static string CachedString3()
        {
            return CachedStrings[3] ?? DecodeAndCache(3, 195, 35);
        }

        /// <summary>
        /// One of the longer spans: 230 + 142 = 372, so it covers bytes 230 through 371 and index 5
        /// starts at 372.
        /// </summary>
        public static string CachedString4()
        {
            return CachedStrings[4] ?? DecodeAndCache(4, 230, 142);
        }

        /// <summary>
        /// Reads 147 bytes from 372, ending at 518; 372 + 147 = 519 is the offset index 6 uses.
        /// </summary>
        public static string CachedString5()
        {
            return CachedStrings[5] ?? DecodeAndCache(5, 372, 147);
        }

        /// <summary>
        /// After two long spans comes a stretch of short ones; this one covers 519 through 524 and
        /// hands 525 to index 7.
        /// </summary>
        public static string CachedString6()
        {
            return CachedStrings[6] ?? DecodeAndCache(6, 519, 6);
        }

        public static string CachedString7()
        {
            return CachedStrings[7] ?? DecodeAndCache(7, 525, 7);
        }

        public static string CachedString8()
        {
            return CachedStrings[8] ?? DecodeAndCache(8, 532, 10);
        }

        public static string CachedString9()
        {
            return CachedStrings[9] ?? DecodeAndCache(9, 542, 15);
        }

        /// <summary>
        /// 39 bytes from 557 through 595; index 11 starts at 557 + 39 = 596.
        /// </summary>
        public static string CachedString10()
        {
            return CachedStrings[10] ?? DecodeAndCache(10, 557, 39);
        }

        public static string CachedString11()
        {
            return CachedStrings[11] ?? DecodeAndCache(11, 596, 32);
        }

        public static string CachedString12()
        {
            return CachedStrings[12] ?? DecodeAndCache(12, 628, 33);
        }

        public static string CachedString13()
        {
            return CachedStrings[13] ?? DecodeAndCache(13, 661, 7);
        }

        public static string CachedString14()
        {
            return CachedStrings[14] ?? DecodeAndCache(14, 668, 6);
        }

        /// <summary>
        /// A one-byte span at 674. A single byte decodes to one character when it is below 0x80;
        /// any higher lone byte is not a complete UTF-8 sequence and decodes to U+FFFD. Index 16
        /// follows at 675.
        /// </summary>
        public static string CachedString15()
        {
            return CachedStrings[15] ?? DecodeAndCache(15, 674, 1);
        }

        public static string CachedString16()
        {
            return CachedStrings[16] ?? DecodeAndCache(16, 675, 22);
        }

        public static string CachedString17()
        {
            return CachedStrings[17] ?? DecodeAndCache(17, 697, 24);
        }

        public static string CachedString18()
        {
            return CachedStrings[18] ?? DecodeAndCache(18, 721, 22);
        }

        public static string CachedString19()
        {
            return CachedStrings[19] ?? DecodeAndCache(19, 743, 5);
        }

        public static string CachedString20()
        {
            return CachedStrings[20] ?? DecodeAndCache(20, 748, 6);
        }

        /// <summary>
        /// 13 bytes from 754 end at 766; 754 + 13 = 767 is where index 22 starts.
        /// </summary>
        public static string CachedString21()
        {
            return CachedStrings[21] ?? DecodeAndCache(21, 754, 13);
        }

        public static string CachedString22()
        {
            return CachedStrings[22] ?? DecodeAndCache(22, 767, 7);
        }

        public static string CachedString23()
        {
            return CachedStrings[23] ?? DecodeAndCache(23, 774, 8);
        }

        public static string CachedString24()
        {
            return CachedStrings[24] ?? DecodeAndCache(24, 782, 22);
        }

        public static string CachedString25()
        {
            return CachedStrings[25] ?? DecodeAndCache(25, 804, 9);
        }

        public static string CachedString26()
        {
            return CachedStrings[26] ?? DecodeAndCache(26, 813, 10);
        }

        public static string CachedString27()
        {
            return CachedStrings[27] ?? DecodeAndCache(27, 823, 24);
        }

        public static string CachedString28()
        {
            return CachedStrings[28] ?? DecodeAndCache(28, 847, 4);
        }

        /// <summary>
        /// Two bytes at 851 and 852. The span may hold two one-byte characters or a single two-byte
        /// character, so the resulting string has a length of 2 or 1.
        /// </summary>
        public static string CachedString29()
        {
            return CachedStrings[29] ?? DecodeAndCache(29, 851, 2);
        }

        /// <summary>
        /// Indices 30 and 31 are adjacent one-byte spans at 853 and 854, each decoded and cached on
        /// its own, so calling one does not fill the other's slot.
        /// </summary>
        public static string CachedString30()
        {
            return CachedStrings[30] ?? DecodeAndCache(30, 853, 1);
        }

        public static string CachedString31()
        {
            return CachedStrings[31] ?? DecodeAndCache(31, 854, 1);
        }

        public static string CachedString32()
        {
            return CachedStrings[32] ?? DecodeAndCache(32, 855, 3);
        }

        /// <summary>
        /// Covers 858 through 869, so 858 + 12 = 870 is the start offset shared by the next two
        /// accessors.
        /// </summary>
        public static string CachedString33()
        {
            return CachedStrings[33] ?? DecodeAndCache(33, 858, 12);
        }

        /// <summary>
        /// Length 0 at offset 870: GetString reads no bytes and returns a string with no
        /// characters, and since that result is not null it is cached like any other. The offset
        /// must still be no greater than the array's length for the call to succeed.
        /// </summary>
        public static string CachedString34()
        {
            return CachedStrings[34] ?? DecodeAndCache(34, 870, 0);
        }

        /// <summary>
        /// Starts at the same offset 870 as index 34 because the zero-length span before it took up
        /// no bytes; it covers 870 through 875.
        /// </summary>
        public static string CachedString35()
        {
            return CachedStrings[35] ?? DecodeAndCache(35, 870, 6);
        }

        public static string CachedString36()
        {
            return CachedStrings[36] ?? DecodeAndCache(36, 876, 10);
        }

        public static string CachedString37()
        {
            return CachedStrings[37] ?? DecodeAndCache(37, 886, 7);
        }

        public static string CachedString38()
        {
            return CachedStrings[38] ?? DecodeAndCache(38, 893, 9);
        }

        public static string CachedString39()
        {
            return CachedStrings[39] ?? DecodeAndCache(39, 902, 11);
        }

        public static string CachedString40()
        {
            return CachedStrings[40] ?? DecodeAndCache(40, 913, 8);
        }

        public static string CachedString41()
        {
            return CachedStrings[41] ?? DecodeAndCache(41, 921, 14);
        }

        public static string CachedString42()
        {
            return CachedStrings[42] ?? DecodeAndCache(42, 935, 11);
        }

        public static string CachedString43()
        {
            return CachedStrings[43] ?? DecodeAndCache(43, 946, 23);
        }

        public static string CachedString44()
        {
            return CachedStrings[44] ?? DecodeAndCache(44, 969, 17);
        }

        /// <summary>
        /// 43 bytes from 986, ending at 1028; 986 + 43 = 1029 opens index 46.
        /// </summary>
        public static string CachedString45()
        {
            return CachedStrings[45] ?? DecodeAndCache(45, 986, 43);
        }

        public static string CachedString46()
        {
            return CachedStrings[46] ?? DecodeAndCache(46, 1029, 9);
        }

        public static string CachedString47()
        {
            return CachedStrings[47] ?? DecodeAndCache(47, 1038, 42);
        }

        public static string CachedString48()
        {
            return CachedStrings[48] ?? DecodeAndCache(48, 1080, 7);
        }

        public static string CachedString49()
        {
            return CachedStrings[49] ?? DecodeAndCache(49, 1087, 21);
        }

        /// <summary>
        /// 45 bytes from 1108 through 1152; index 51 starts at 1153.
        /// </summary>
        public static string CachedString50()
        {
            return CachedStrings[50] ?? DecodeAndCache(50, 1108, 45);
        }

        public static string CachedString51()
        {
            return CachedStrings[51] ?? DecodeAndCache(51, 1153, 13);
        }

        public static string CachedString52()
        {
            return CachedStrings[52] ?? DecodeAndCache(52, 1166, 44);
        }

        public static string CachedString53()
        {
            return CachedStrings[53] ?? DecodeAndCache(53, 1210, 19);
        }

        public static string CachedString54()
        {
            return CachedStrings[54] ?? DecodeAndCache(54, 1229, 40);
        }

        public static string CachedString55()
        {
            return CachedStrings[55] ?? DecodeAndCache(55, 1269, 11);
        }

        /// <summary>
        /// Two bytes at 1280 and 1281; index 57 then takes three bytes, 1282 through 1284.
        /// </summary>
        public static string CachedString56()
        {
            return CachedStrings[56] ?? DecodeAndCache(56, 1280, 2);
        }

        public static string CachedString57()
        {
            return CachedStrings[57] ?? DecodeAndCache(57, 1282, 3);
        }

        public static string CachedString58()
        {
            return CachedStrings[58] ?? DecodeAndCache(58, 1285, 39);
        }

        public static string CachedString59()
        {
            return CachedStrings[59] ?? DecodeAndCache(59, 1324, 7);
        }

        public static string CachedString60()
        {
            return CachedStrings[60] ?? DecodeAndCache(60, 1331, 6);
        }

        public static string CachedString61()
        {
            return CachedStrings[61] ?? DecodeAndCache(61, 1337, 16);
        }

        public static string CachedString62()
        {
            return CachedStrings[62] ?? DecodeAndCache(62, 1353, 5);
        }

        /// <summary>
        /// Indices 62, 63 and 64 each take five bytes in a row, at 1353, 1358 and 1363, so each
        /// start is the previous one plus 5 and the run ends at 1367.
        /// </summary>
        public static string CachedString63()
        {
            return CachedStrings[63] ?? DecodeAndCache(63, 1358, 5);
        }

        public static string CachedString64()
        {
            return CachedStrings[64] ?? DecodeAndCache(64, 1363, 5);
        }

        public static string CachedString65()
        {
            return CachedStrings[65] ?? DecodeAndCache(65, 1368, 4);
        }

        public static string CachedString66()
        {
            return CachedStrings[66] ?? DecodeAndCache(66, 1372, 8);
        }

        public static string CachedString67()
        {
            return CachedStrings[67] ?? DecodeAndCache(67, 1380, 11);
        }

        public static string CachedString68()
        {
            return CachedStrings[68] ?? DecodeAndCache(68, 1391, 13);
        }

        public static string CachedString69()
        {
            return CachedStrings[69] ?? DecodeAndCache(69, 1404, 9);
        }

        public static string CachedString70()
        {
            return CachedStrings[70] ?? DecodeAndCache(70, 1413, 8);
        }

        /// <summary>
        /// The longest span since index 5: 101 bytes from 1421 through 1521, after which index 72
        /// starts at 1522.
        /// </summary>
        public static string CachedString71()
        {
            return CachedStrings[71] ?? DecodeAndCache(71, 1421, 101);
        }

        public static string CachedString72()
        {
            return CachedStrings[72] ?? DecodeAndCache(72, 1522, 9);
        }

        public static string CachedString73()
        {
            return CachedStrings[73] ?? DecodeAndCache(73, 1531, 8);
        }

        /// <summary>
        /// A single byte at 1539; index 75 starts right after it at 1540.
        /// </summary>
        public static string CachedString74()
        {
            return CachedStrings[74] ?? DecodeAndCache(74, 1539, 1);
        }

        public static string CachedString75()
        {
            return CachedStrings[75] ?? DecodeAndCache(75, 1540, 31);
        }

        public static string CachedString76()
        {
            return CachedStrings[76] ?? DecodeAndCache(76, 1571, 15);
        }

        public static string CachedString77()
        {
            return CachedStrings[77] ?? DecodeAndCache(77, 1586, 19);
        }

        public static string CachedString78()
        {
            return CachedStrings[78] ?? DecodeAndCache(78, 1605, 14);
        }

        public static string CachedString79()
        {
            return CachedStrings[79] ?? DecodeAndCache(79, 1619, 5);
        }

        public static string CachedString80()
        {
            return CachedStrings[80] ?? DecodeAndCache(80, 1624, 13);
        }

        public static string CachedString81()
        {
            return CachedStrings[81] ?? DecodeAndCache(81, 1637, 7);
        }

        public static string CachedString82()
        {
            return CachedStrings[82] ?? DecodeAndCache(82, 1644, 17);
        }

        public static string CachedString83()
        {
            return CachedStrings[83] ?? DecodeAndCache(83, 1661, 6);
        }

        public static string CachedString84()
        {
            return CachedStrings[84] ?? DecodeAndCache(84, 1667, 17);
        }

        public static string CachedString85()
        {
            return CachedStrings[85] ?? DecodeAndCache(85, 1684, 9);
        }

        /// <summary>
        /// One byte at 1693. EncodedData is read for it only on the first call; later calls return
        /// the cached reference even if that byte has since been changed.
        /// </summary>
        public static string CachedString86()
        {
            return CachedStrings[86] ?? DecodeAndCache(86, 1693, 1);
        }

        public static string CachedString87()
        {
            return CachedStrings[87] ?? DecodeAndCache(87, 1694, 10);
        }

        public static string CachedString88()
        {
            return CachedStrings[88] ?? DecodeAndCache(88, 1704, 5);
        }

        public static string CachedString89()
        {
            return CachedStrings[89] ?? DecodeAndCache(89, 1709, 16);
        }

        public static string CachedString90()
        {
            return CachedStrings[90] ?? DecodeAndCache(90, 1725, 6);
        }

        public static string CachedString91()
        {
            return CachedStrings[91] ?? DecodeAndCache(91, 1731, 17);
        }

        public static string CachedString92()
        {
            return CachedStrings[92] ?? DecodeAndCache(92, 1748, 15);
        }

        /// <summary>
        /// 35 bytes from 1763 through 1797; 1763 + 35 = 1798 is index 94's offset.
        /// </summary>
        public static string CachedString93()
        {
            return CachedStrings[93] ?? DecodeAndCache(93, 1763, 35);
        }

        public static string CachedString94()
        {
            return CachedStrings[94] ?? DecodeAndCache(94, 1798, 4);
        }

        public static string CachedString95()
        {
            return CachedStrings[95] ?? DecodeAndCache(95, 1802, 8);
        }

        public static string CachedString96()
        {
            return CachedStrings[96] ?? DecodeAndCache(96, 1810, 18);
        }

        public static string CachedString97()
        {
            return CachedStrings[97] ?? DecodeAndCache(97, 1828, 41);
        }

        public static string CachedString98()
        {
            return CachedStrings[98] ?? DecodeAndCache(98, 1869, 6);
        }

        public static string CachedString99()
        {
            return CachedStrings[99] ?? DecodeAndCache(99, 1875, 7);
        }

        /// <summary>
        /// 18 bytes from 1882 through 1899; 1882 + 18 = 1900 is the start of the 93-byte span of
        /// index 101.
        /// </summary>
        public static string CachedString100()
        {
            return CachedStrings[100] ?? DecodeAndCache(100, 1882, 18);
        }

        /// <summary>
        /// 93 bytes, 1900 through 1992. Because the span is measured in bytes, the decoded string's
        /// Length is 93 only if every byte is a one-byte character, and smaller if it holds
        /// multi-byte ones.
        /// </summary>
        public static string CachedString101()
        {
            return CachedStrings[101] ?? DecodeAndCache(101, 1900, 93);
        }

        public static string CachedString102()
        {
            return CachedStrings[102] ?? DecodeAndCache(102, 1993, 34);
        }

        public static string CachedString103()
        {
            return CachedStrings[103] ?? DecodeAndCache(103, 2027, 8);
        }

        public static string CachedString104()
        {
            return CachedStrings[104] ?? DecodeAndCache(104, 2035, 10);
        }

        public static string CachedString105()
        {
            return CachedStrings[105] ?? DecodeAndCache(105, 2045, 11);
        }

        public static string CachedString106()
        {
            return CachedStrings[106] ?? DecodeAndCache(106, 2056, 15);
        }

        /// <summary>
        /// 157 bytes from 2071 through 2227, the longest span up to this point; 2071 + 157 = 2228
        /// is index 108's offset.
        /// </summary>
        public static string CachedString107()
        {
            return CachedStrings[107] ?? DecodeAndCache(107, 2071, 157);
        }

        public static string CachedString108()
        {
            return CachedStrings[108] ?? DecodeAndCache(108, 2228, 39);
        }

        public static string CachedString109()
        {
            return CachedStrings[109] ?? DecodeAndCache(109, 2267, 12);
        }

        public static string CachedString110()
        {
            return CachedStrings[110] ?? DecodeAndCache(110, 2279, 29);
        }

        public static string CachedString111()
        {
            return CachedStrings[111] ?? DecodeAndCache(111, 2308, 38);
        }

        /// <summary>
        /// 63 bytes from 2346 end at 2408, leading straight into the 146-byte span of index 113.
        /// </summary>
        public static string CachedString112()
        {
            return CachedStrings[112] ?? DecodeAndCache(112, 2346, 63);
        }

        /// <summary>
        /// Covers 2409 through 2554; 2409 + 146 = 2555 is the offset of index 114.
        /// </summary>
        public static string CachedString113()
        {
            return CachedStrings[113] ?? DecodeAndCache(113, 2409, 146);
        }

        public static string CachedString114()
        {
            return CachedStrings[114] ?? DecodeAndCache(114, 2555, 23);
        }

        public static string CachedString115()
        {
            return CachedStrings[115] ?? DecodeAndCache(115, 2578, 25);
        }

        public static string CachedString116()
        {
            return CachedStrings[116] ?? DecodeAndCache(116, 2603, 22);
        }

        public static string CachedString117()
        {
            return CachedStrings[117] ?? DecodeAndCache(117, 2625, 62);
        }

        public static string CachedString118()
        {
            return CachedStrings[118] ?? DecodeAndCache(118, 2687, 21);
        }

        public static string CachedString119()
        {
            return CachedStrings[119] ?? DecodeAndCache(119, 2708, 26);
        }

        public static string CachedString120()
        {
            return CachedStrings[120] ?? DecodeAndCache(120, 2734, 14);
        }

        public static string CachedString121()
        {
            return CachedStrings[121] ?? DecodeAndCache(121, 2748, 16);
        }

        public static string CachedString122()
        {
            return CachedStrings[122] ?? DecodeAndCache(122, 2764, 10);
        }

        public static string CachedString123()
        {
            return CachedStrings[123] ?? DecodeAndCache(123, 2774, 19);
        }

        public static string CachedString124()
        {
            return CachedStrings[124] ?? DecodeAndCache(124, 2793, 10);
        }

        /// <summary>
        /// Two bytes at 2803 and 2804; index 128 is another two-byte span, at 2844.
        /// </summary>
        public static string CachedString125()
        {
            return CachedStrings[125] ?? DecodeAndCache(125, 2803, 2);
        }

        public static string CachedString126()
        {
            return CachedStrings[126] ?? DecodeAndCache(126, 2805, 16);
        }

        public static string CachedString127()
        {
            return CachedStrings[127] ?? DecodeAndCache(127, 2821, 23);
        }

        public static string CachedString128()
        {
            return CachedStrings[128] ?? DecodeAndCache(128, 2844, 2);
        }

        public static string CachedString129()
        {
            return CachedStrings[129] ?? DecodeAndCache(129, 2846, 18);
        }

        public static string CachedString130()
        {
            return CachedStrings[130] ?? DecodeAndCache(130, 2864, 23);
        }

        public static string CachedString131()
        {
            return CachedStrings[131] ?? DecodeAndCache(131, 2887, 5);
        }

        public static string CachedString132()
        {
            return CachedStrings[132] ?? DecodeAndCache(132, 2892, 23);
        }

        public static string CachedString133()
        {
            return CachedStrings[133] ?? DecodeAndCache(133, 2915, 31);
        }

        /// <summary>
        /// One byte at 2946, directly followed by the 59-byte span of index 135, which runs from
        /// 2947 through 3005.
        /// </summary>
        public static string CachedString134()
        {
            return CachedStrings[134] ?? DecodeAndCache(134, 2946, 1);
        }

        public static string CachedString135()
        {
            return CachedStrings[135] ?? DecodeAndCache(135, 2947, 59);
        }

        public static string CachedString136()
        {
            return CachedStrings[136] ?? DecodeAndCache(136, 3006, 13);
        }

        /// <summary>
        /// 60 bytes from 3019 through 3078; index 138 begins at 3079.
        /// </summary>
        public static string CachedString137()
        {
            return CachedStrings[137] ?? DecodeAndCache(137, 3019, 60);
        }

        public static string CachedString138()
        {
            return CachedStrings[138] ?? DecodeAndCache(138, 3079, 44);
        }

        public static string CachedString139()
        {
            return CachedStrings[139] ?? DecodeAndCache(139, 3123, 31);
        }

        public static string CachedString140()
        {
            return CachedStrings[140] ?? DecodeAndCache(140, 3154, 27);
        }

        public static string CachedString141()
        {
            return CachedStrings[141] ?? DecodeAndCache(141, 3181, 25);
        }

        public static string CachedString142()
        {
            return CachedStrings[142] ?? DecodeAndCache(142, 3206, 27);
        }

        public static string CachedString143()
        {
            return CachedStrings[143] ?? DecodeAndCache(143, 3233, 33);
        }

        public static string CachedString144()
        {
            return CachedStrings[144] ?? DecodeAndCache(144, 3266, 31);
        }

        public static string CachedString145()
        {
            return CachedStrings[145] ?? DecodeAndCache(145, 3297, 24);
        }

        public static string CachedString146()
        {
            return CachedStrings[146] ?? DecodeAndCache(146, 3321, 23);
        }

        public static string CachedString147()
        {
            return CachedStrings[147] ?? DecodeAndCache(147, 3344, 23);
        }

        public static string CachedString148()
        {
            return CachedStrings[148] ?? DecodeAndCache(148, 3367, 23);
        }

        public static string CachedString149()
        {
            return CachedStrings[149] ?? DecodeAndCache(149, 3390, 22);
        }

        public static string CachedString150()
        {
            return CachedStrings[150] ?? DecodeAndCache(150, 3412, 25);
        }

        public static string CachedString151()
        {
            return CachedStrings[151] ?? DecodeAndCache(151, 3437, 27);
        }

        /// <summary>
        /// Indices 152, 153 and 154 are three 26-byte spans in a row, at 3464, 3490 and 3516,
        /// together covering 3464 through 3541.
        /// </summary>
        public static string CachedString152()
        {
            return CachedStrings[152] ?? DecodeAndCache(152, 3464, 26);
        }

        public static string CachedString153()
        {
            return CachedStrings[153] ?? DecodeAndCache(153, 3490, 26);
        }

        public static string CachedString154()
        {
            return CachedStrings[154] ?? DecodeAndCache(154, 3516, 26);
        }

        public static string CachedString155()
        {
            return CachedStrings[155] ?? DecodeAndCache(155, 3542, 25);
        }

        public static string CachedString156()
        {
            return CachedStrings[156] ?? DecodeAndCache(156, 3567, 30);
        }

        public static string CachedString157()
        {
            return CachedStrings[157] ?? DecodeAndCache(157, 3597, 29);
        }

        public static string CachedString158()
        {
            return CachedStrings[158] ?? DecodeAndCache(158, 3626, 26);
        }

        /// <summary>
        /// 26 bytes from 3652 end at 3677; after it the lengths drop to 9, 5 and 4 for indices 160
        /// through 162.
        /// </summary>
        public static string CachedString159()
        {
            return CachedStrings[159] ?? DecodeAndCache(159, 3652, 26);
        }

        public static string CachedString160()
        {
            return CachedStrings[160] ?? DecodeAndCache(160, 3678, 9);
        }

        public static string CachedString161()
        {
            return CachedStrings[161] ?? DecodeAndCache(161, 3687, 5);
        }

        public static string CachedString162()
        {
            return CachedStrings[162] ?? DecodeAndCache(162, 3692, 4);
        }

        public static string CachedString163()
        {
            return CachedStrings[163] ?? DecodeAndCache(163, 3696, 11);
        }

        public static string CachedString164()
        {
            return CachedStrings[164] ?? DecodeAndCache(164, 3707, 8);
        }

        public static string CachedString165()
        {
            return CachedStrings[165] ?? DecodeAndCache(165, 3715, 36);
        }

        public static string CachedString166()
        {
            return CachedStrings[166] ?? DecodeAndCache(166, 3751, 37);
        }

        public static string CachedString167()
        {
            return CachedStrings[167] ?? DecodeAndCache(167, 3788, 40);
        }

        public static string CachedString168()
        {
            return CachedStrings[168] ?? DecodeAndCache(168, 3828, 36);
        }

        /// <summary>
        /// Begins a run of mostly one-byte spans: index 169 at 3864, a two-byte span for index 170
        /// at 3865 and 3866, then one byte each for indices 171 through 176, from 3867 to 3872.
        /// </summary>
        public static string CachedString169()
        {
            return CachedStrings[169] ?? DecodeAndCache(169, 3864, 1);
        }

        public static string CachedString170()
        {
            return CachedStrings[170] ?? DecodeAndCache(170, 3865, 2);
        }

        public static string CachedString171()
        {
            return CachedStrings[171] ?? DecodeAndCache(171, 3867, 1);
        }

        /// <summary>
        /// One byte at 3868. Each of these single-byte accessors caches in its own slot, so the run
        /// costs one decode per accessor on first use.
        /// </summary>
        public static string CachedString172()
        {
            return CachedStrings[172] ?? DecodeAndCache(172, 3868, 1);
        }

        public static string CachedString173()
        {
            return CachedStrings[173] ?? DecodeAndCache(173, 3869, 1);
        }

        public static string CachedString174()
        {
            return CachedStrings[174] ?? DecodeAndCache(174, 3870, 1);
        }

        public static string CachedString175()
        {
            return CachedStrings[175] ?? DecodeAndCache(175, 3871, 1);
        }

        /// <summary>
        /// The last one-byte span of the run, at 3872; index 177 starts at 3873.
        /// </summary>
        public static string CachedString176()
        {
            return CachedStrings[176] ?? DecodeAndCache(176, 3872, 1);
        }

        public static string CachedString177()
        {
            return CachedStrings[177] ?? DecodeAndCache(177, 3873, 13);
        }

        public static string CachedString178()
        {
            return CachedStrings[178] ?? DecodeAndCache(178, 3886, 11);
        }

        /// <summary>
        /// 54 bytes from 3897 through 3950; index 180 then reads 179 bytes from 3951.
        /// </summary>
        public static string CachedString179()
        {
            return CachedStrings[179] ?? DecodeAndCache(179, 3897, 54);
        }

        /// <summary>
        /// Covers 3951 through 4129; 3951 + 179 = 4130 is where the next, longer span begins.
        /// </summary>
        public static string CachedString180()
        {
            return CachedStrings[180] ?? DecodeAndCache(180, 3951, 179);
        }

        /// <summary>
        /// The longest span among these accessors: 210 bytes from 4130 through 4339. All of it is
        /// decoded into a new string on the first call only, and the cache spares later calls that
        /// work.
        /// </summary>
        public static string CachedString181()
        {
            return CachedStrings[181] ?? DecodeAndCache(181, 4130, 210);
        }

        public static string CachedString182()
        {
            return CachedStrings[182] ?? DecodeAndCache(182, 4340, 49);
        }

        /// <summary>
        /// 104 bytes from 4389 through 4492, followed by short spans of 7, 3 and 2 bytes for
        /// indices 184 through 186.
        /// </summary>
        public static string CachedString183()
        {
            return CachedStrings[183] ?? DecodeAndCache(183, 4389, 104);
        }

        public static string CachedString184()
        {
            return CachedStrings[184] ?? DecodeAndCache(184, 4493, 7);
        }

        public static string CachedString185()
        {
            return CachedStrings[185] ?? DecodeAndCache(185, 4500, 3);
        }

        public static string CachedString186()
        {
            return CachedStrings[186] ?? DecodeAndCache(186, 4503, 2);
        }

        public static string CachedString187()
        {
            return CachedStrings[187] ?? DecodeAndCache(187, 4505, 8);
        }

        public static string CachedString188()
        {
            return CachedStrings[188] ?? DecodeAndCache(188, 4513, 7);
        }

        /// <summary>
        /// One byte at 4520, between the 7-byte span of index 188 and the 52-byte span of index
        /// 190.
        /// </summary>
        public static string CachedString189()
        {
            return CachedStrings[189] ?? DecodeAndCache(189, 4520, 1);
        }

        /// <summary>
        /// 52 bytes from 4521. It opens a run of longer spans of 32, 45, 46, 34, 35, 52 and 46
        /// bytes for indices 191 through 197, which ends at 4862.
        /// </summary>
        public static string CachedString190()
        {
            return CachedStrings[190] ?? DecodeAndCache(190, 4521, 52);
        }

        public static string CachedString191()
        {
            return CachedStrings[191] ?? DecodeAndCache(191, 4573, 32);
        }

        public static string CachedString192()
        {
            return CachedStrings[192] ?? DecodeAndCache(192, 4605, 45);
        }

        public static string CachedString193()
        {
            return CachedStrings[193] ?? DecodeAndCache(193, 4650, 46);
        }

        public static string CachedString194()
        {
            return CachedStrings[194] ?? DecodeAndCache(194, 4696, 34);
        }

        public static string CachedString195()
        {
            return CachedStrings[195] ?? DecodeAndCache(195, 4730, 35);
        }

        public static string CachedString196()
        {
            return CachedStrings[196] ?? DecodeAndCache(196, 4765, 52);
        }

        public static string CachedString197()
        {
            return CachedStrings[197] ?? DecodeAndCache(197, 4817, 46);
        }

        public static string CachedString198()
        {
            return CachedStrings[198] ?? DecodeAndCache(198, 4863, 8);
        }

        /// <summary>
        /// One byte at 4871; index 200 follows at 4872.
        /// </summary>
        public static string CachedString199()
        {
            return CachedStrings[199] ?? DecodeAndCache(199, 4871, 1);
        }

        public static string CachedString200()
        {
            return CachedStrings[200] ?? DecodeAndCache(200, 4872, 16);
        }

        public static string CachedString201()
        {
            return CachedStrings[201] ?? DecodeAndCache(201, 4888, 13);
        }

        public static string CachedString202()
        {
            return CachedStrings[202] ?? DecodeAndCache(202, 4901, 8);
        }

        public static string CachedString203()
        {
            return CachedStrings[203] ?? DecodeAndCache(203, 4909, 10);
        }

        public static string CachedString204()
        {
            return CachedStrings[204] ?? DecodeAndCache(204, 4919, 28);
        }

        public static string CachedString205()
        {
            return CachedStrings[205] ?? DecodeAndCache(205, 4947, 15);
        }

        public static string CachedString206()
        {
            return CachedStrings[206] ?? DecodeAndCache(206, 4962, 4);
        }

        public static string CachedString207()
        {
            return CachedStrings[207] ?? DecodeAndCache(207, 4966, 11);
        }

        public static string CachedString208()
        {
            return CachedStrings[208] ?? DecodeAndCache(208, 4977, 5);
        }

        /// <summary>
        /// 42 bytes from 4982 through 5023; index 210 starts at 5024.
        /// </summary>
        public static string CachedString209()
        {
            return CachedStrings[209] ?? DecodeAndCache(209, 4982, 42);
        }

        public static string CachedString210()
        {
            return CachedStrings[210] ?? DecodeAndCache(210, 5024, 41);
        }

        public static string CachedString211()
        {
            return CachedStrings[211] ?? DecodeAndCache(211, 5065, 29);
        }

        public static string CachedString212()
        {
            return CachedStrings[212] ?? DecodeAndCache(212, 5094, 31);
        }

        public static string CachedString213()
        {
            return CachedStrings[213] ?? DecodeAndCache(213, 5125, 38);
        }

        public static string CachedString214()
        {
            return CachedStrings[214] ?? DecodeAndCache(214, 5163, 5);
        }

        public static string CachedString215()
        {
            return CachedStrings[215] ?? DecodeAndCache(215, 5168, 18);
        }

        public static string CachedString216()
        {
            return CachedStrings[216] ?? DecodeAndCache(216, 5186, 5);
        }

        public static string CachedString217()
        {
            return CachedStrings[217] ?? DecodeAndCache(217, 5191, 10);
        }

        public static string CachedString218()
        {
            return CachedStrings[218] ?? DecodeAndCache(218, 5201, 24);
        }

        /// <summary>
        /// 37 bytes from 5225 through 5261; 5225 + 37 = 5262 is index 220's offset.
        /// </summary>
        public static string CachedString219()
        {
            return CachedStrings[219] ?? DecodeAndCache(219, 5225, 37);
        }

        public static string CachedString220()
        {
            return CachedStrings[220] ?? DecodeAndCache(220, 5262, 11);
        }

        public static string CachedString221()
        {
            return CachedStrings[221] ?? DecodeAndCache(221, 5273, 27);
        }

        public static string CachedString222()
        {
            return CachedStrings[222] ?? DecodeAndCache(222, 5300, 13);
        }

        public static string CachedString223()
        {
            return CachedStrings[223] ?? DecodeAndCache(223, 5313, 5);
        }

        public static string CachedString224()
        {
            return CachedStrings[224] ?? DecodeAndCache(224, 5318, 9);
        }

        public static string CachedString225()
        {
            return CachedStrings[225] ?? DecodeAndCache(225, 5327, 25);
        }

        public static string CachedString226()
        {
            return CachedStrings[226] ?? DecodeAndCache(226, 5352, 30);
        }

        /// <summary>
        /// A single byte at 5382 between two longer spans; 5382 + 1 = 5383 is index 228's offset.
        /// </summary>
        public static string CachedString227()
        {
            return CachedStrings[227] ?? DecodeAndCache(227, 5382, 1);
        }

        public static string CachedString228()
        {
            return CachedStrings[228] ?? DecodeAndCache(228, 5383, 47);
        }

        public static string CachedString229()
        {
            return CachedStrings[229] ?? DecodeAndCache(229, 5430, 24);
        }

        public static string CachedString230()
        {
            return CachedStrings[230] ?? DecodeAndCache(230, 5454, 11);
        }

        public static string CachedString231()
        {
            return CachedStrings[231] ?? DecodeAndCache(231, 5465, 17);
        }

        public static string CachedString232()
        {
            return CachedStrings[232] ?? DecodeAndCache(232, 5482, 31);
        }

        /// <summary>
        /// 33 bytes from 5513 through 5545; indices 234 and 235 then take 10 bytes each, at 5546
        /// and 5556.
        /// </summary>
        public static string CachedString233()
        {
            return CachedStrings[233] ?? DecodeAndCache(233, 5513, 33);
        }

        public static string CachedString234()
        {
            return CachedStrings[234] ?? DecodeAndCache(234, 5546, 10);
        }

        public static string CachedString235()
        {
            return CachedStrings[235] ?? DecodeAndCache(235, 5556, 10);
        }

        public static string CachedString236()
        {
            return CachedStrings[236] ?? DecodeAndCache(236, 5566, 5);
        }

        /// <summary>
        /// Indices 237 and 238 are four-byte spans at 5571 and 5575. Four bytes can encode one
        /// character above U+FFFF, which becomes a surrogate pair, so the string's Length is 2 in
        /// that case, not 1.
        /// </summary>
        public static string CachedString237()
        {
            return CachedStrings[237] ?? DecodeAndCache(237, 5571, 4);
        }

        public static string CachedString238()
        {
            return CachedStrings[238] ?? DecodeAndCache(238, 5575, 4);
        }

        public static string CachedString239()
        {
            return CachedStrings[239] ?? DecodeAndCache(239, 5579, 5);
        }

        public static string CachedString240()
        {
            return CachedStrings[240] ?? DecodeAndCache(240, 5584, 27);
        }

        public static string CachedString241()
        {
            return CachedStrings[241] ?? DecodeAndCache(241, 5611, 14);
        }

        public static string CachedString242()
        {
            return CachedStrings[242] ?? DecodeAndCache(242, 5625, 11);
        }

        public static string CachedString243()
        {
            return CachedStrings[243] ?? DecodeAndCache(243, 5636, 29);
        }

        public static string CachedString244()
        {
            return CachedStrings[244] ?? DecodeAndCache(244, 5665, 27);
        }

        /// <summary>
        /// 73 bytes from 5692 through 5764; 5692 + 73 = 5765 starts index 246.
        /// </summary>
        public static string CachedString245()
        {
            return CachedStrings[245] ?? DecodeAndCache(245, 5692, 73);
        }

        public static string CachedString246()
        {
            return CachedStrings[246] ?? DecodeAndCache(246, 5765, 45);
        }

        /// <summary>
        /// One byte at 5810, right after index 246's 45 bytes end at 5809.
        /// </summary>
        public static string CachedString247()
        {
            return CachedStrings[247] ?? DecodeAndCache(247, 5810, 1);
        }

        public static string CachedString248()
        {
            return CachedStrings[248] ?? DecodeAndCache(248, 5811, 25);
        }

        public static string CachedString249()
        {
            return CachedStrings[249] ?? DecodeAndCache(249, 5836, 16);
        }

        public static string CachedString250()
        {
            return CachedStrings[250] ?? DecodeAndCache(250, 5852, 27);
        }

        public static string CachedString251()
        {
            return CachedStrings[251] ?? DecodeAndCache(251, 5879, 43);
        }

        /// <summary>
        /// 64 bytes from 5922 through 5985; index 253 starts at 5986.
        /// </summary>
        public static string CachedString252()
        {
            return CachedStrings[252] ?? DecodeAndCache(252, 5922, 64);
        }

        public static string CachedString253()
        {
            return CachedStrings[253] ?? DecodeAndCache(253, 5986, 22);
        }

        public static string CachedString254()
        {
            return CachedStrings[254] ?? DecodeAndCache(254, 6008, 31);
        }

        public static string CachedString255()
        {
            return CachedStrings[255] ?? DecodeAndCache(255, 6039, 6);
        }

        public static string CachedString256()
        {
            return CachedStrings[256] ?? DecodeAndCache(256, 6045, 26);
        }

        public static string CachedString257()
        {
            return CachedStrings[257] ?? DecodeAndCache(257, 6071, 48);
        }

        public static string CachedString258()
        {
            return CachedStrings[258] ?? DecodeAndCache(258, 6119, 11);
        }

        public static string CachedString259()
        {
            return CachedStrings[259] ?? DecodeAndCache(259, 6130, 16);
        }

        /// <summary>
        /// Indices 260, 261 and 262 take 2, 3 and 5 bytes from 6146, together covering 6146 through
        /// 6155.
        /// </summary>
        public static string CachedString260()
        {
            return CachedStrings[260] ?? DecodeAndCache(260, 6146, 2);
        }

        public static string CachedString261()
        {
            return CachedStrings[261] ?? DecodeAndCache(261, 6148, 3);
        }

        public static string CachedString262()
        {
            return CachedStrings[262] ?? DecodeAndCache(262, 6151, 5);
        }

        public static string CachedString263()
        {
            return CachedStrings[263] ?? DecodeAndCache(263, 6156, 22);
        }

        public static string CachedString264()
        {
            return CachedStrings[264] ?? DecodeAndCache(264, 6178, 33);
        }

        /// <summary>
        /// 37 bytes from 6211 through 6247; index 266 begins at 6248.
        /// </summary>
        public static string CachedString265()
        {
            return CachedStrings[265] ?? DecodeAndCache(265, 6211, 37);
        }

        public static string CachedString266()
        {
            return CachedStrings[266] ?? DecodeAndCache(266, 6248, 16);
        }

        public static string CachedString267()
        {
            return CachedStrings[267] ?? DecodeAndCache(267, 6264, 18);
        }

        public static string CachedString268()
        {
            return CachedStrings[268] ?? DecodeAndCache(268, 6282, 17);
        }

        public static string CachedString269()
        {
            return CachedStrings[269] ?? DecodeAndCache(269, 6299, 27);
        }

        public static string CachedString270()
        {
            return CachedStrings[270] ?? DecodeAndCache(270, 6326, 8);
        }

        public static string CachedString271()
        {
            return CachedStrings[271] ?? DecodeAndCache(271, 6334, 38);
        }

        public static string CachedString272()
        {
            return CachedStrings[272] ?? DecodeAndCache(272, 6372, 28);
        }

        public static string CachedString273()
        {
            return CachedStrings[273] ?? DecodeAndCache(273, 6400, 20);
        }

        /// <summary>
        /// 50 bytes from 6420 through 6469; index 275 begins at 6470.
        /// </summary>
        public static string CachedString274()
        {
            return CachedStrings[274] ?? DecodeAndCache(274, 6420, 50);
        }

        public static string CachedString275()
        {
            return CachedStrings[275] ?? DecodeAndCache(275, 6470, 14);
        }

        public static string CachedString276()
        {
            return CachedStrings[276] ?? DecodeAndCache(276, 6484, 34);
        }

        public static string CachedString277()
        {
            return CachedStrings[277] ?? DecodeAndCache(277, 6518, 36);
        }

        public static string CachedString278()
        {
            return CachedStrings[278] ?? DecodeAndCache(278, 6554, 35);
        }

        public static string CachedString279()
        {
            return CachedStrings[279] ?? DecodeAndCache(279, 6589, 20);
        }

        public static string CachedString280()
        {
            return CachedStrings[280] ?? DecodeAndCache(280, 6609, 18);
        }

        public static string CachedString281()
        {
            return CachedStrings[281] ?? DecodeAndCache(281, 6627, 34);
        }

        public static string CachedString282()
        {
            return CachedStrings[282] ?? DecodeAndCache(282, 6661, 18);
        }

        /// <summary>
        /// 47 bytes from 6679 through 6725; 6679 + 47 = 6726 is index 284's offset.
        /// </summary>
        public static string CachedString283()
        {
            return CachedStrings[283] ?? DecodeAndCache(283, 6679, 47);
        }

        public static string CachedString284()
        {
            return CachedStrings[284] ?? DecodeAndCache(284, 6726, 20);
        }

        public static string CachedString285()
        {
            return CachedStrings[285] ?? DecodeAndCache(285, 6746, 50);
        }

        public static string CachedString286()
        {
            return CachedStrings[286] ?? DecodeAndCache(286, 6796, 26);
        }

        public static string CachedString287()
        {
            return CachedStrings[287] ?? DecodeAndCache(287, 6822, 31);
        }

        public static string CachedString288()
        {
            return CachedStrings[288] ?? DecodeAndCache(288, 6853, 21);
        }

        /// <summary>
        /// Six bytes at 6874 through 6879, then two bytes at 6880 and 6881 for index 290.
        /// </summary>
        public static string CachedString289()
        {
            return CachedStrings[289] ?? DecodeAndCache(289, 6874, 6);
        }

        public static string CachedString290()
        {
            return CachedStrings[290] ?? DecodeAndCache(290, 6880, 2);
        }

        public static string CachedString291()
        {
            return CachedStrings[291] ?? DecodeAndCache(291, 6882, 33);
        }

        public static string CachedString292()
        {
            return CachedStrings[292] ?? DecodeAndCache(292, 6915, 21);
        }

        public static string CachedString293()
        {
            return CachedStrings[293] ?? DecodeAndCache(293, 6936, 27);
        }

        public static string CachedString294()
        {
            return CachedStrings[294] ?? DecodeAndCache(294, 6963, 30);
        }

        /// <summary>
        /// 46 bytes from 6993 through 7038; index 296 starts at 7039.
        /// </summary>
        public static string CachedString295()
        {
            return CachedStrings[295] ?? DecodeAndCache(295, 6993, 46);
        }

        public static string CachedString296()
        {
            return CachedStrings[296] ?? DecodeAndCache(296, 7039, 33);
        }

        public static string CachedString297()
        {
            return CachedStrings[297] ?? DecodeAndCache(297, 7072, 40);
        }

        /// <summary>
        /// 52 bytes from 7112; 7112 + 52 = 7164 is index 299's start.
        /// </summary>
        public static string CachedString298()
        {
            return CachedStrings[298] ?? DecodeAndCache(298, 7112, 52);
        }

        public static string CachedString299()
        {
            return CachedStrings[299] ?? DecodeAndCache(299, 7164, 16);
        }

        public static string CachedString300()
        {
            return CachedStrings[300] ?? DecodeAndCache(300, 7180, 32);
        }

        public static string CachedString301()
        {
            return CachedStrings[301] ?? DecodeAndCache(301, 7212, 43);
        }

        public static string CachedString302()
        {
            return CachedStrings[302] ?? DecodeAndCache(302, 7255, 17);
        }

        public static string CachedString303()
        {
            return CachedStrings[303] ?? DecodeAndCache(303, 7272, 15);
        }

        public static string CachedString304()
        {
            return CachedStrings[304] ?? DecodeAndCache(304, 7287, 18);
        }

        public static string CachedString305()
        {
            return CachedStrings[305] ?? DecodeAndCache(305, 7305, 46);
        }

        /// <summary>
        /// 56 bytes from 7351 through 7406, the longest span between index 252 and index 336.
        /// </summary>
        public static string CachedString306()
        {
            return CachedStrings[306] ?? DecodeAndCache(306, 7351, 56);
        }

        public static string CachedString307()
        {
            return CachedStrings[307] ?? DecodeAndCache(307, 7407, 33);
        }

        public static string CachedString308()
        {
            return CachedStrings[308] ?? DecodeAndCache(308, 7440, 12);
        }

        public static string CachedString309()
        {
            return CachedStrings[309] ?? DecodeAndCache(309, 7452, 13);
        }

        public static string CachedString310()
        {
            return CachedStrings[310] ?? DecodeAndCache(310, 7465, 13);
        }

        public static string CachedString311()
        {
            return CachedStrings[311] ?? DecodeAndCache(311, 7478, 15);
        }

        /// <summary>
        /// 42 bytes from 7493 through 7534, ahead of a run of 10- to 12-byte spans for indices 313
        /// through 317.
        /// </summary>
        public static string CachedString312()
        {
            return CachedStrings[312] ?? DecodeAndCache(312, 7493, 42);
        }

        public static string CachedString313()
        {
            return CachedStrings[313] ?? DecodeAndCache(313, 7535, 11);
        }

        public static string CachedString314()
        {
            return CachedStrings[314] ?? DecodeAndCache(314, 7546, 12);
        }

        public static string CachedString315()
        {
            return CachedStrings[315] ?? DecodeAndCache(315, 7558, 10);
        }

        public static string CachedString316()
        {
            return CachedStrings[316] ?? DecodeAndCache(316, 7568, 12);
        }

        public static string CachedString317()
        {
            return CachedStrings[317] ?? DecodeAndCache(317, 7580, 12);
        }

        public static string CachedString318()
        {
            return CachedStrings[318] ?? DecodeAndCache(318, 7592, 8);
        }

        public static string CachedString319()
        {
            return CachedStrings[319] ?? DecodeAndCache(319, 7600, 7);
        }

        /// <summary>
        /// Five bytes at 7607 through 7611; index 321 starts at 7612.
        /// </summary>
        public static string CachedString320()
        {
            return CachedStrings[320] ?? DecodeAndCache(320, 7607, 5);
        }

        public static string CachedString321()
        {
            return CachedStrings[321] ?? DecodeAndCache(321, 7612, 11);
        }

        public static string CachedString322()
        {
            return CachedStrings[322] ?? DecodeAndCache(322, 7623, 13);
        }

        public static string CachedString323()
        {
            return CachedStrings[323] ?? DecodeAndCache(323, 7636, 13);
        }

        public static string CachedString324()
        {
            return CachedStrings[324] ?? DecodeAndCache(324, 7649, 15);
        }

        public static string CachedString325()
        {
            return CachedStrings[325] ?? DecodeAndCache(325, 7664, 17);
        }

        public static string CachedString326()
        {
            return CachedStrings[326] ?? DecodeAndCache(326, 7681, 7);
        }

        public static string CachedString327()
        {
            return CachedStrings[327] ?? DecodeAndCache(327, 7688, 9);
        }

        public static string CachedString328()
        {
            return CachedStrings[328] ?? DecodeAndCache(328, 7697, 10);
        }

        public static string CachedString329()
        {
            return CachedStrings[329] ?? DecodeAndCache(329, 7707, 13);
        }

        public static string CachedString330()
        {
            return CachedStrings[330] ?? DecodeAndCache(330, 7720, 11);
        }

        public static string CachedString331()
        {
            return CachedStrings[331] ?? DecodeAndCache(331, 7731, 15);
        }

        /// <summary>
        /// 45 bytes from 7746 through 7790; index 333 starts at 7791.
        /// </summary>
        public static string CachedString332()
        {
            return CachedStrings[332] ?? DecodeAndCache(332, 7746, 45);
        }

        public static string CachedString333()
        {
            return CachedStrings[333] ?? DecodeAndCache(333, 7791, 24);
        }

        public static string CachedString334()
        {
            return CachedStrings[334] ?? DecodeAndCache(334, 7815, 30);
        }

        public static string CachedString335()
        {
            return CachedStrings[335] ?? DecodeAndCache(335, 7845, 35);
        }

        /// <summary>
        /// 73 bytes from 7880 through 7952, the longest span among indices 329 through 348.
        /// </summary>
        public static string CachedString336()
        {
            return CachedStrings[336] ?? DecodeAndCache(336, 7880, 73);
        }

        public static string CachedString337()
        {
            return CachedStrings[337] ?? DecodeAndCache(337, 7953, 10);
        }

        public static string CachedString338()
        {
            return CachedStrings[338] ?? DecodeAndCache(338, 7963, 14);
        }

        /// <summary>
        /// Three bytes at 7977 through 7979. They can hold one character from U+0800 to U+FFFF, or
        /// up to three one-byte characters.
        /// </summary>
        public static string CachedString339()
        {
            return CachedStrings[339] ?? DecodeAndCache(339, 7977, 3);
        }

        public static string CachedString340()
        {
            return CachedStrings[340] ?? DecodeAndCache(340, 7980, 35);
        }

        /// <summary>
        /// One byte at 8015, between index 340's 35 bytes (7980 through 8014) and index 342's 9
        /// bytes from 8016.
        /// </summary>
        public static string CachedString341()
        {
            return CachedStrings[341] ?? DecodeAndCache(341, 8015, 1);
        }

        public static string CachedString342()
        {
            return CachedStrings[342] ?? DecodeAndCache(342, 8016, 9);
        }

        public static string CachedString343()
        {
            return CachedStrings[343] ?? DecodeAndCache(343, 8025, 20);
        }

        /// <summary>
        /// 28 bytes from 8045 through 8072; index 345 begins at 8073.
        /// </summary>
        public static string CachedString344()
        {
            return CachedStrings[344] ?? DecodeAndCache(344, 8045, 28);
        }

        public static string CachedString345()
        {
            return CachedStrings[345] ?? DecodeAndCache(345, 8073, 32);
        }

        public static string CachedString346()
        {
            return CachedStrings[346] ?? DecodeAndCache(346, 8105, 11);
        }

        /// <summary>
        /// Seven bytes, 8116 through 8122, ending one byte before the last accessor's span.
        /// </summary>
        public static string CachedString347()
        {
            return CachedStrings[347] ?? DecodeAndCache(347, 8116, 7);
        }

        /// <summary>
        /// The highest index here and the end of the layout: 10 bytes from 8123 through 8132. 8123
        /// + 10 = 8133 is the minimum EncodedData length, and 348 + 1 = 349 the minimum
        /// CachedStrings length, for all of these accessors to succeed.
        /// </summary>
        public static string CachedString348()
        {
            // A string added after this one would take index 349 and offset 8133, and both arrays
            // would have to grow to match.
            return CachedStrings[348] ?? DecodeAndCache(348, 8123, 10);
        }
    }
}
