namespace Localization
{
    internal partial class StringTable
    {
        /// <summary>
        /// The text block is not in the project: EncodedData is a blank placeholder of
        /// 31243 zero bytes, the length the ranges reach, and CachedStrings has a slot for every
        /// accessor (0 to 1711).
        /// </summary>
        static StringTable()
        {
            EncodedData = new byte[31243];
            CachedStrings = new string[1712];
        }

        /// <summary>
        /// Accessors that the program calls and the recovered code did not hold. Their texts are not
        /// in the project: each reads the empty range at the end of the block (offset 31243,
        /// length 0). A CachedStringN takes slot N; a named one takes the next free slot after 1252.
        /// </summary>
        public static string CachedString349()
        {
            return CachedStrings[349] ?? DecodeAndCache(349, 31243, 0);
        }

        public static string CachedString350()
        {
            return CachedStrings[350] ?? DecodeAndCache(350, 31243, 0);
        }

        public static string CachedString351()
        {
            return CachedStrings[351] ?? DecodeAndCache(351, 31243, 0);
        }

        public static string CachedString352()
        {
            return CachedStrings[352] ?? DecodeAndCache(352, 31243, 0);
        }

        public static string CachedString353()
        {
            return CachedStrings[353] ?? DecodeAndCache(353, 31243, 0);
        }

        public static string CachedString354()
        {
            return CachedStrings[354] ?? DecodeAndCache(354, 31243, 0);
        }

        public static string CachedString355()
        {
            return CachedStrings[355] ?? DecodeAndCache(355, 31243, 0);
        }

        public static string CachedString356()
        {
            return CachedStrings[356] ?? DecodeAndCache(356, 31243, 0);
        }

        public static string CachedString357()
        {
            return CachedStrings[357] ?? DecodeAndCache(357, 31243, 0);
        }

        public static string CachedString358()
        {
            return CachedStrings[358] ?? DecodeAndCache(358, 31243, 0);
        }

        public static string CachedString359()
        {
            return CachedStrings[359] ?? DecodeAndCache(359, 31243, 0);
        }

        public static string CachedString360()
        {
            return CachedStrings[360] ?? DecodeAndCache(360, 31243, 0);
        }

        public static string CachedString361()
        {
            return CachedStrings[361] ?? DecodeAndCache(361, 31243, 0);
        }

        public static string CachedString362()
        {
            return CachedStrings[362] ?? DecodeAndCache(362, 31243, 0);
        }

        public static string CachedString363()
        {
            return CachedStrings[363] ?? DecodeAndCache(363, 31243, 0);
        }

        public static string CachedString391()
        {
            return CachedStrings[391] ?? DecodeAndCache(391, 31243, 0);
        }

        public static string CachedString395()
        {
            return CachedStrings[395] ?? DecodeAndCache(395, 31243, 0);
        }

        public static string CachedString426()
        {
            return CachedStrings[426] ?? DecodeAndCache(426, 31243, 0);
        }

        public static string CachedString501()
        {
            return CachedStrings[501] ?? DecodeAndCache(501, 31243, 0);
        }

        public static string CachedString613()
        {
            return CachedStrings[613] ?? DecodeAndCache(613, 31243, 0);
        }

        public static string CachedString641()
        {
            return CachedStrings[641] ?? DecodeAndCache(641, 31243, 0);
        }

        public static string CachedString719()
        {
            return CachedStrings[719] ?? DecodeAndCache(719, 31243, 0);
        }

        public static string CachedString811()
        {
            return CachedStrings[811] ?? DecodeAndCache(811, 31243, 0);
        }

        public static string CachedString812()
        {
            return CachedStrings[812] ?? DecodeAndCache(812, 31243, 0);
        }

        public static string CachedString814()
        {
            return CachedStrings[814] ?? DecodeAndCache(814, 31243, 0);
        }

        public static string CachedString821()
        {
            return CachedStrings[821] ?? DecodeAndCache(821, 31243, 0);
        }

        public static string CachedString828()
        {
            return CachedStrings[828] ?? DecodeAndCache(828, 31243, 0);
        }

        public static string CachedString829()
        {
            return CachedStrings[829] ?? DecodeAndCache(829, 31243, 0);
        }

        public static string CachedString830()
        {
            return CachedStrings[830] ?? DecodeAndCache(830, 31243, 0);
        }

        public static string CachedString831()
        {
            return CachedStrings[831] ?? DecodeAndCache(831, 31243, 0);
        }

        public static string CachedString832()
        {
            return CachedStrings[832] ?? DecodeAndCache(832, 31243, 0);
        }

        public static string CachedString833()
        {
            return CachedStrings[833] ?? DecodeAndCache(833, 31243, 0);
        }

        public static string CachedString834()
        {
            return CachedStrings[834] ?? DecodeAndCache(834, 31243, 0);
        }

        public static string CachedString835()
        {
            return CachedStrings[835] ?? DecodeAndCache(835, 31243, 0);
        }

        public static string CachedString836()
        {
            return CachedStrings[836] ?? DecodeAndCache(836, 31243, 0);
        }

        public static string CachedString837()
        {
            return CachedStrings[837] ?? DecodeAndCache(837, 31243, 0);
        }

        public static string CachedString838()
        {
            return CachedStrings[838] ?? DecodeAndCache(838, 31243, 0);
        }

        public static string CachedString839()
        {
            return CachedStrings[839] ?? DecodeAndCache(839, 31243, 0);
        }

        public static string CachedString840()
        {
            return CachedStrings[840] ?? DecodeAndCache(840, 31243, 0);
        }

        public static string CachedString841()
        {
            return CachedStrings[841] ?? DecodeAndCache(841, 31243, 0);
        }

        public static string CachedString842()
        {
            return CachedStrings[842] ?? DecodeAndCache(842, 31243, 0);
        }

        public static string CachedString843()
        {
            return CachedStrings[843] ?? DecodeAndCache(843, 31243, 0);
        }

        public static string CachedString844()
        {
            return CachedStrings[844] ?? DecodeAndCache(844, 31243, 0);
        }

        public static string CachedString845()
        {
            return CachedStrings[845] ?? DecodeAndCache(845, 31243, 0);
        }

        public static string CachedString846()
        {
            return CachedStrings[846] ?? DecodeAndCache(846, 31243, 0);
        }

        public static string CachedString847()
        {
            return CachedStrings[847] ?? DecodeAndCache(847, 31243, 0);
        }

        public static string CachedString848()
        {
            return CachedStrings[848] ?? DecodeAndCache(848, 31243, 0);
        }

        public static string CachedString849()
        {
            return CachedStrings[849] ?? DecodeAndCache(849, 31243, 0);
        }

        public static string CachedString850()
        {
            return CachedStrings[850] ?? DecodeAndCache(850, 31243, 0);
        }

        public static string CachedString851()
        {
            return CachedStrings[851] ?? DecodeAndCache(851, 31243, 0);
        }

        public static string CachedString852()
        {
            return CachedStrings[852] ?? DecodeAndCache(852, 31243, 0);
        }

        public static string CachedString853()
        {
            return CachedStrings[853] ?? DecodeAndCache(853, 31243, 0);
        }

        public static string CachedString854()
        {
            return CachedStrings[854] ?? DecodeAndCache(854, 31243, 0);
        }

        public static string CachedString855()
        {
            return CachedStrings[855] ?? DecodeAndCache(855, 31243, 0);
        }

        public static string CachedString856()
        {
            return CachedStrings[856] ?? DecodeAndCache(856, 31243, 0);
        }

        public static string CachedString857()
        {
            return CachedStrings[857] ?? DecodeAndCache(857, 31243, 0);
        }

        public static string CachedString858()
        {
            return CachedStrings[858] ?? DecodeAndCache(858, 31243, 0);
        }

        public static string CachedString859()
        {
            return CachedStrings[859] ?? DecodeAndCache(859, 31243, 0);
        }

        public static string CachedString860()
        {
            return CachedStrings[860] ?? DecodeAndCache(860, 31243, 0);
        }

        public static string CachedString861()
        {
            return CachedStrings[861] ?? DecodeAndCache(861, 31243, 0);
        }

        public static string CachedString862()
        {
            return CachedStrings[862] ?? DecodeAndCache(862, 31243, 0);
        }

        public static string CachedString863()
        {
            return CachedStrings[863] ?? DecodeAndCache(863, 31243, 0);
        }

        public static string CachedString864()
        {
            return CachedStrings[864] ?? DecodeAndCache(864, 31243, 0);
        }

        public static string CachedString865()
        {
            return CachedStrings[865] ?? DecodeAndCache(865, 31243, 0);
        }

        public static string CachedString866()
        {
            return CachedStrings[866] ?? DecodeAndCache(866, 31243, 0);
        }

        public static string CachedString867()
        {
            return CachedStrings[867] ?? DecodeAndCache(867, 31243, 0);
        }

        public static string CachedString868()
        {
            return CachedStrings[868] ?? DecodeAndCache(868, 31243, 0);
        }

        public static string CachedString869()
        {
            return CachedStrings[869] ?? DecodeAndCache(869, 31243, 0);
        }

        public static string CachedString870()
        {
            return CachedStrings[870] ?? DecodeAndCache(870, 31243, 0);
        }

        public static string CachedString871()
        {
            return CachedStrings[871] ?? DecodeAndCache(871, 31243, 0);
        }

        public static string CachedString936()
        {
            return CachedStrings[936] ?? DecodeAndCache(936, 31243, 0);
        }

        public static string CachedString993()
        {
            return CachedStrings[993] ?? DecodeAndCache(993, 31243, 0);
        }

        public static string CachedString994()
        {
            return CachedStrings[994] ?? DecodeAndCache(994, 31243, 0);
        }

        public static string CachedString995()
        {
            return CachedStrings[995] ?? DecodeAndCache(995, 31243, 0);
        }

        public static string CachedString996()
        {
            return CachedStrings[996] ?? DecodeAndCache(996, 31243, 0);
        }

        public static string CachedString997()
        {
            return CachedStrings[997] ?? DecodeAndCache(997, 31243, 0);
        }

        public static string CachedString998()
        {
            return CachedStrings[998] ?? DecodeAndCache(998, 31243, 0);
        }

        public static string CachedString999()
        {
            return CachedStrings[999] ?? DecodeAndCache(999, 31243, 0);
        }

        public static string CachedString1000()
        {
            return CachedStrings[1000] ?? DecodeAndCache(1000, 31243, 0);
        }

        public static string CachedString1001()
        {
            return CachedStrings[1001] ?? DecodeAndCache(1001, 31243, 0);
        }

        public static string CachedString1002()
        {
            return CachedStrings[1002] ?? DecodeAndCache(1002, 31243, 0);
        }

        public static string CachedString1003()
        {
            return CachedStrings[1003] ?? DecodeAndCache(1003, 31243, 0);
        }

        public static string CachedString1004()
        {
            return CachedStrings[1004] ?? DecodeAndCache(1004, 31243, 0);
        }

        public static string CachedString1005()
        {
            return CachedStrings[1005] ?? DecodeAndCache(1005, 31243, 0);
        }

        public static string CachedString1006()
        {
            return CachedStrings[1006] ?? DecodeAndCache(1006, 31243, 0);
        }

        public static string CachedString1007()
        {
            return CachedStrings[1007] ?? DecodeAndCache(1007, 31243, 0);
        }

        public static string CachedString1008()
        {
            return CachedStrings[1008] ?? DecodeAndCache(1008, 31243, 0);
        }

        public static string CachedString1009()
        {
            return CachedStrings[1009] ?? DecodeAndCache(1009, 31243, 0);
        }

        public static string CachedString1010()
        {
            return CachedStrings[1010] ?? DecodeAndCache(1010, 31243, 0);
        }

        public static string CachedString1011()
        {
            return CachedStrings[1011] ?? DecodeAndCache(1011, 31243, 0);
        }

        public static string CachedString1012()
        {
            return CachedStrings[1012] ?? DecodeAndCache(1012, 31243, 0);
        }

        public static string CachedString1013()
        {
            return CachedStrings[1013] ?? DecodeAndCache(1013, 31243, 0);
        }

        public static string CachedString1014()
        {
            return CachedStrings[1014] ?? DecodeAndCache(1014, 31243, 0);
        }

        public static string CachedString1015()
        {
            return CachedStrings[1015] ?? DecodeAndCache(1015, 31243, 0);
        }

        public static string CachedString1016()
        {
            return CachedStrings[1016] ?? DecodeAndCache(1016, 31243, 0);
        }

        public static string CachedString1017()
        {
            return CachedStrings[1017] ?? DecodeAndCache(1017, 31243, 0);
        }

        public static string CachedString1018()
        {
            return CachedStrings[1018] ?? DecodeAndCache(1018, 31243, 0);
        }

        public static string CachedString1019()
        {
            return CachedStrings[1019] ?? DecodeAndCache(1019, 31243, 0);
        }

        public static string CachedString1020()
        {
            return CachedStrings[1020] ?? DecodeAndCache(1020, 31243, 0);
        }

        public static string CachedString1021()
        {
            return CachedStrings[1021] ?? DecodeAndCache(1021, 31243, 0);
        }

        public static string CachedString1022()
        {
            return CachedStrings[1022] ?? DecodeAndCache(1022, 31243, 0);
        }

        public static string CachedString1023()
        {
            return CachedStrings[1023] ?? DecodeAndCache(1023, 31243, 0);
        }

        public static string CachedString1024()
        {
            return CachedStrings[1024] ?? DecodeAndCache(1024, 31243, 0);
        }

        public static string CachedString1025()
        {
            return CachedStrings[1025] ?? DecodeAndCache(1025, 31243, 0);
        }

        public static string CachedString1026()
        {
            return CachedStrings[1026] ?? DecodeAndCache(1026, 31243, 0);
        }

        public static string CachedString1027()
        {
            return CachedStrings[1027] ?? DecodeAndCache(1027, 31243, 0);
        }

        public static string CachedString1028()
        {
            return CachedStrings[1028] ?? DecodeAndCache(1028, 31243, 0);
        }

        public static string CachedString1029()
        {
            return CachedStrings[1029] ?? DecodeAndCache(1029, 31243, 0);
        }

        public static string CachedString1030()
        {
            return CachedStrings[1030] ?? DecodeAndCache(1030, 31243, 0);
        }

        public static string CachedString1031()
        {
            return CachedStrings[1031] ?? DecodeAndCache(1031, 31243, 0);
        }

        public static string CachedString1032()
        {
            return CachedStrings[1032] ?? DecodeAndCache(1032, 31243, 0);
        }

        public static string CachedString1033()
        {
            return CachedStrings[1033] ?? DecodeAndCache(1033, 31243, 0);
        }

        public static string CachedString1034()
        {
            return CachedStrings[1034] ?? DecodeAndCache(1034, 31243, 0);
        }

        public static string CachedString1035()
        {
            return CachedStrings[1035] ?? DecodeAndCache(1035, 31243, 0);
        }

        public static string CachedString1036()
        {
            return CachedStrings[1036] ?? DecodeAndCache(1036, 31243, 0);
        }

        public static string CachedString1037()
        {
            return CachedStrings[1037] ?? DecodeAndCache(1037, 31243, 0);
        }

        public static string CachedString1038()
        {
            return CachedStrings[1038] ?? DecodeAndCache(1038, 31243, 0);
        }

        public static string AbortEMPA()
        {
            return CachedStrings[1253] ?? DecodeAndCache(1253, 31243, 0);
        }

        public static string AdminConfirmarEliminarTramo()
        {
            return CachedStrings[1254] ?? DecodeAndCache(1254, 31243, 0);
        }

        public static string AdminDialogoAgregarTrazado()
        {
            return CachedStrings[1255] ?? DecodeAndCache(1255, 31243, 0);
        }

        public static string AdminErrorAgregarTramo()
        {
            return CachedStrings[1256] ?? DecodeAndCache(1256, 31243, 0);
        }

        public static string AdminErrorEliminarTramo()
        {
            return CachedStrings[1257] ?? DecodeAndCache(1257, 31243, 0);
        }

        public static string AdminPreguntaEliminarForzado()
        {
            return CachedStrings[1258] ?? DecodeAndCache(1258, 31243, 0);
        }

        public static string AdminSeleccioneTramoEliminar()
        {
            return CachedStrings[1259] ?? DecodeAndCache(1259, 31243, 0);
        }

        public static string AdminTramoAgregadoExito()
        {
            return CachedStrings[1260] ?? DecodeAndCache(1260, 31243, 0);
        }

        public static string AndSeparator()
        {
            return CachedStrings[1261] ?? DecodeAndCache(1261, 31243, 0);
        }

        public static string AppPrefijo()
        {
            return CachedStrings[1262] ?? DecodeAndCache(1262, 31243, 0);
        }

        public static string AudioThreadName()
        {
            return CachedStrings[1263] ?? DecodeAndCache(1263, 31243, 0);
        }

        public static string BosIpPrefix()
        {
            return CachedStrings[1264] ?? DecodeAndCache(1264, 31243, 0);
        }

        public static string CasIpPrefix()
        {
            return CachedStrings[1265] ?? DecodeAndCache(1265, 31243, 0);
        }

        public static string CharacteristicPrefix()
        {
            return CachedStrings[1266] ?? DecodeAndCache(1266, 31243, 0);
        }

        public static string CharacteristicSeparator()
        {
            return CachedStrings[1267] ?? DecodeAndCache(1267, 31243, 0);
        }

        public static string ChunkResetPrefix()
        {
            return CachedStrings[1268] ?? DecodeAndCache(1268, 31243, 0);
        }

        public static string ChunkResetSuffix()
        {
            return CachedStrings[1269] ?? DecodeAndCache(1269, 31243, 0);
        }

        public static string CmdOk()
        {
            return CachedStrings[1270] ?? DecodeAndCache(1270, 31243, 0);
        }

        public static string ColorAdvertenciaName()
        {
            return CachedStrings[1271] ?? DecodeAndCache(1271, 31243, 0);
        }

        public static string ColorFondoName()
        {
            return CachedStrings[1272] ?? DecodeAndCache(1272, 31243, 0);
        }

        public static string ColorSegmentoBajoName()
        {
            return CachedStrings[1273] ?? DecodeAndCache(1273, 31243, 0);
        }

        public static string ColorSegmentoLlenoName()
        {
            return CachedStrings[1274] ?? DecodeAndCache(1274, 31243, 0);
        }

        public static string ColorSegmentoVacioName()
        {
            return CachedStrings[1275] ?? DecodeAndCache(1275, 31243, 0);
        }

        public static string ColorTextoName()
        {
            return CachedStrings[1276] ?? DecodeAndCache(1276, 31243, 0);
        }

        public static string CommandTerminator()
        {
            return CachedStrings[1277] ?? DecodeAndCache(1277, 31243, 0);
        }

        public static string ConnectCaption()
        {
            return CachedStrings[1278] ?? DecodeAndCache(1278, 31243, 0);
        }

        public static string ConnectionCategory()
        {
            return CachedStrings[1279] ?? DecodeAndCache(1279, 31243, 0);
        }

        public static string DefaultStartPhrase()
        {
            return CachedStrings[1280] ?? DecodeAndCache(1280, 31243, 0);
        }

        public static string DefaultStoppedPhrase()
        {
            return CachedStrings[1281] ?? DecodeAndCache(1281, 31243, 0);
        }

        public static string EmpaBeginCaption()
        {
            return CachedStrings[1282] ?? DecodeAndCache(1282, 31243, 0);
        }

        public static string EmpaBeginError()
        {
            return CachedStrings[1283] ?? DecodeAndCache(1283, 31243, 0);
        }

        public static string EmpaBeginMessage()
        {
            return CachedStrings[1284] ?? DecodeAndCache(1284, 31243, 0);
        }

        public static string EmpaResetMessage()
        {
            return CachedStrings[1285] ?? DecodeAndCache(1285, 31243, 0);
        }

        public static string EnRecargaName()
        {
            return CachedStrings[1286] ?? DecodeAndCache(1286, 31243, 0);
        }

        public static string ExplorerCmd()
        {
            return CachedStrings[1287] ?? DecodeAndCache(1287, 31243, 0);
        }

        public static string FiltroArchivoPlano()
        {
            return CachedStrings[1288] ?? DecodeAndCache(1288, 31243, 0);
        }

        public static string FinalAnnouncement()
        {
            return CachedStrings[1289] ?? DecodeAndCache(1289, 31243, 0);
        }

        public static string ImagenNoEncontrada()
        {
            return CachedStrings[1290] ?? DecodeAndCache(1290, 31243, 0);
        }

        public static string ImagenPilotoDefault()
        {
            return CachedStrings[1291] ?? DecodeAndCache(1291, 31243, 0);
        }

        public static string LapIpPrefix()
        {
            return CachedStrings[1292] ?? DecodeAndCache(1292, 31243, 0);
        }

        public static string LapsLimitMessage()
        {
            return CachedStrings[1293] ?? DecodeAndCache(1293, 31243, 0);
        }

        public static string MaxTimeMinSegText()
        {
            return CachedStrings[1294] ?? DecodeAndCache(1294, 31243, 0);
        }

        public static string MaxTimeSegTotalText()
        {
            return CachedStrings[1295] ?? DecodeAndCache(1295, 31243, 0);
        }

        public static string MostrarPorcentajeName()
        {
            return CachedStrings[1296] ?? DecodeAndCache(1296, 31243, 0);
        }

        public static string NoPopupAssigned()
        {
            return CachedStrings[1297] ?? DecodeAndCache(1297, 31243, 0);
        }

        public static string NoResultsMessage()
        {
            return CachedStrings[1298] ?? DecodeAndCache(1298, 31243, 0);
        }

        public static string NoResultsWithCountdown()
        {
            return CachedStrings[1299] ?? DecodeAndCache(1299, 31243, 0);
        }

        public static string NumericPattern()
        {
            return CachedStrings[1300] ?? DecodeAndCache(1300, 31243, 0);
        }

        public static string OrderIndexFormat()
        {
            return CachedStrings[1301] ?? DecodeAndCache(1301, 31243, 0);
        }

        public static string OrderSeparator()
        {
            return CachedStrings[1302] ?? DecodeAndCache(1302, 31243, 0);
        }

        public static string OthersPrefix()
        {
            return CachedStrings[1303] ?? DecodeAndCache(1303, 31243, 0);
        }

        public static string OthersSuffix()
        {
            return CachedStrings[1304] ?? DecodeAndCache(1304, 31243, 0);
        }

        public static string PareActivityText()
        {
            return CachedStrings[1305] ?? DecodeAndCache(1305, 31243, 0);
        }

        public static string PareCaption()
        {
            return CachedStrings[1306] ?? DecodeAndCache(1306, 31243, 0);
        }

        public static string PareMessage()
        {
            return CachedStrings[1307] ?? DecodeAndCache(1307, 31243, 0);
        }

        public static string PdiIp()
        {
            return CachedStrings[1308] ?? DecodeAndCache(1308, 31243, 0);
        }

        public static string PercentSuffix()
        {
            return CachedStrings[1309] ?? DecodeAndCache(1309, 31243, 0);
        }

        public static string PercentageSuffix()
        {
            return CachedStrings[1310] ?? DecodeAndCache(1310, 31243, 0);
        }

        public static string PitLaneEntryCode()
        {
            return CachedStrings[1311] ?? DecodeAndCache(1311, 31243, 0);
        }

        public static string PitLaneExitCode()
        {
            return CachedStrings[1312] ?? DecodeAndCache(1312, 31243, 0);
        }

        public static string PitlaneCommand()
        {
            return CachedStrings[1313] ?? DecodeAndCache(1313, 31243, 0);
        }

        public static string PitlaneErrorPrefix()
        {
            return CachedStrings[1314] ?? DecodeAndCache(1314, 31243, 0);
        }

        public static string PlaceholderBOS()
        {
            return CachedStrings[1315] ?? DecodeAndCache(1315, 31243, 0);
        }

        public static string PlaceholderCAS()
        {
            return CachedStrings[1316] ?? DecodeAndCache(1316, 31243, 0);
        }

        public static string PlaceholderEMPA()
        {
            return CachedStrings[1317] ?? DecodeAndCache(1317, 31243, 0);
        }

        public static string PlaceholderEMPAId()
        {
            return CachedStrings[1318] ?? DecodeAndCache(1318, 31243, 0);
        }

        public static string PlaceholderLAP()
        {
            return CachedStrings[1319] ?? DecodeAndCache(1319, 31243, 0);
        }

        public static string PlaceholderPC()
        {
            return CachedStrings[1320] ?? DecodeAndCache(1320, 31243, 0);
        }

        public static string PlaceholderPDI()
        {
            return CachedStrings[1321] ?? DecodeAndCache(1321, 31243, 0);
        }

        public static string PodiumPrefix()
        {
            return CachedStrings[1322] ?? DecodeAndCache(1322, 31243, 0);
        }

        public static string PodiumThirdSeparator()
        {
            return CachedStrings[1323] ?? DecodeAndCache(1323, 31243, 0);
        }

        public static string PopupActivityText()
        {
            return CachedStrings[1324] ?? DecodeAndCache(1324, 31243, 0);
        }

        public static string PopupTimeoutError()
        {
            return CachedStrings[1325] ?? DecodeAndCache(1325, 31243, 0);
        }

        public static string PropertiesLabel()
        {
            return CachedStrings[1326] ?? DecodeAndCache(1326, 31243, 0);
        }

        public static string RaceSoundFile()
        {
            return CachedStrings[1327] ?? DecodeAndCache(1327, 31243, 0);
        }

        public static string ReduceNotice()
        {
            return CachedStrings[1328] ?? DecodeAndCache(1328, 31243, 0);
        }

        public static string RetireNotice()
        {
            return CachedStrings[1329] ?? DecodeAndCache(1329, 31243, 0);
        }

        public static string SecondsLeftSuffix()
        {
            return CachedStrings[1330] ?? DecodeAndCache(1330, 31243, 0);
        }

        public static string SecondsSuffix()
        {
            return CachedStrings[1331] ?? DecodeAndCache(1331, 31243, 0);
        }

        public static string Segment10ColorName()
        {
            return CachedStrings[1332] ?? DecodeAndCache(1332, 31243, 0);
        }

        public static string Segment1ColorName()
        {
            return CachedStrings[1333] ?? DecodeAndCache(1333, 31243, 0);
        }

        public static string Segment2ColorName()
        {
            return CachedStrings[1334] ?? DecodeAndCache(1334, 31243, 0);
        }

        public static string Segment3ColorName()
        {
            return CachedStrings[1335] ?? DecodeAndCache(1335, 31243, 0);
        }

        public static string Segment4ColorName()
        {
            return CachedStrings[1336] ?? DecodeAndCache(1336, 31243, 0);
        }

        public static string Segment5ColorName()
        {
            return CachedStrings[1337] ?? DecodeAndCache(1337, 31243, 0);
        }

        public static string Segment6ColorName()
        {
            return CachedStrings[1338] ?? DecodeAndCache(1338, 31243, 0);
        }

        public static string Segment7ColorName()
        {
            return CachedStrings[1339] ?? DecodeAndCache(1339, 31243, 0);
        }

        public static string Segment8ColorName()
        {
            return CachedStrings[1340] ?? DecodeAndCache(1340, 31243, 0);
        }

        public static string Segment9ColorName()
        {
            return CachedStrings[1341] ?? DecodeAndCache(1341, 31243, 0);
        }

        public static string SequenceStatus()
        {
            return CachedStrings[1342] ?? DecodeAndCache(1342, 31243, 0);
        }

        public static string StartSoundFile()
        {
            return CachedStrings[1343] ?? DecodeAndCache(1343, 31243, 0);
        }

        public static string SyncErrorPrefix()
        {
            return CachedStrings[1344] ?? DecodeAndCache(1344, 31243, 0);
        }

        public static string TestIdPorDefecto()
        {
            return CachedStrings[1345] ?? DecodeAndCache(1345, 31243, 0);
        }

        public static string TestingIdResultados()
        {
            return CachedStrings[1346] ?? DecodeAndCache(1346, 31243, 0);
        }

        public static string TextoPorcentajeName()
        {
            return CachedStrings[1347] ?? DecodeAndCache(1347, 31243, 0);
        }

        public static string TramosPropertyPath()
        {
            return CachedStrings[1348] ?? DecodeAndCache(1348, 31243, 0);
        }

        public static string TwoFinishersPrefix()
        {
            return CachedStrings[1349] ?? DecodeAndCache(1349, 31243, 0);
        }

        public static string TwoFinishersSuffix()
        {
            return CachedStrings[1350] ?? DecodeAndCache(1350, 31243, 0);
        }

        public static string UploadsPrefijo()
        {
            return CachedStrings[1351] ?? DecodeAndCache(1351, 31243, 0);
        }

        public static string UploadsWebPrefijo()
        {
            return CachedStrings[1352] ?? DecodeAndCache(1352, 31243, 0);
        }

        public static string ValueName()
        {
            return CachedStrings[1353] ?? DecodeAndCache(1353, 31243, 0);
        }

        public static string VersionCommand()
        {
            return CachedStrings[1354] ?? DecodeAndCache(1354, 31243, 0);
        }

        public static string VersionErrorPrefix()
        {
            return CachedStrings[1355] ?? DecodeAndCache(1355, 31243, 0);
        }

        public static string VersionTransitionText()
        {
            return CachedStrings[1356] ?? DecodeAndCache(1356, 31243, 0);
        }

        public static string WinnerPrefix()
        {
            return CachedStrings[1357] ?? DecodeAndCache(1357, 31243, 0);
        }

        public static string WinnerSuffix()
        {
            return CachedStrings[1358] ?? DecodeAndCache(1358, 31243, 0);
        }

        public static string fef()
        {
            return CachedStrings[1359] ?? DecodeAndCache(1359, 31243, 0);
        }

        public static string fli()
        {
            return CachedStrings[1360] ?? DecodeAndCache(1360, 31243, 0);
        }

        public static string fll()
        {
            return CachedStrings[1361] ?? DecodeAndCache(1361, 31243, 0);
        }

        public static string fln()
        {
            return CachedStrings[1362] ?? DecodeAndCache(1362, 31243, 0);
        }

        public static string flp()
        {
            return CachedStrings[1363] ?? DecodeAndCache(1363, 31243, 0);
        }

        public static string flr()
        {
            return CachedStrings[1364] ?? DecodeAndCache(1364, 31243, 0);
        }

        public static string flx()
        {
            return CachedStrings[1365] ?? DecodeAndCache(1365, 31243, 0);
        }

        public static string flz()
        {
            return CachedStrings[1366] ?? DecodeAndCache(1366, 31243, 0);
        }

        public static string fma()
        {
            return CachedStrings[1367] ?? DecodeAndCache(1367, 31243, 0);
        }

        public static string fmb()
        {
            return CachedStrings[1368] ?? DecodeAndCache(1368, 31243, 0);
        }

        public static string fmc()
        {
            return CachedStrings[1369] ?? DecodeAndCache(1369, 31243, 0);
        }

        public static string fmd()
        {
            return CachedStrings[1370] ?? DecodeAndCache(1370, 31243, 0);
        }

        public static string fmu()
        {
            return CachedStrings[1371] ?? DecodeAndCache(1371, 31243, 0);
        }

        public static string fmz()
        {
            return CachedStrings[1372] ?? DecodeAndCache(1372, 31243, 0);
        }

        public static string fom()
        {
            return CachedStrings[1373] ?? DecodeAndCache(1373, 31243, 0);
        }

        public static string fon()
        {
            return CachedStrings[1374] ?? DecodeAndCache(1374, 31243, 0);
        }

        public static string fop()
        {
            return CachedStrings[1375] ?? DecodeAndCache(1375, 31243, 0);
        }

        public static string fpj()
        {
            return CachedStrings[1376] ?? DecodeAndCache(1376, 31243, 0);
        }

        public static string fpt()
        {
            return CachedStrings[1377] ?? DecodeAndCache(1377, 31243, 0);
        }

        public static string fsg()
        {
            return CachedStrings[1378] ?? DecodeAndCache(1378, 31243, 0);
        }

        public static string fsy()
        {
            return CachedStrings[1379] ?? DecodeAndCache(1379, 31243, 0);
        }

        public static string fty()
        {
            return CachedStrings[1380] ?? DecodeAndCache(1380, 31243, 0);
        }

        public static string ftz()
        {
            return CachedStrings[1381] ?? DecodeAndCache(1381, 31243, 0);
        }

        public static string ful()
        {
            return CachedStrings[1382] ?? DecodeAndCache(1382, 31243, 0);
        }

        public static string fup()
        {
            return CachedStrings[1383] ?? DecodeAndCache(1383, 31243, 0);
        }

        public static string fuq()
        {
            return CachedStrings[1384] ?? DecodeAndCache(1384, 31243, 0);
        }

        public static string fur()
        {
            return CachedStrings[1385] ?? DecodeAndCache(1385, 31243, 0);
        }

        public static string fus()
        {
            return CachedStrings[1386] ?? DecodeAndCache(1386, 31243, 0);
        }

        public static string fut()
        {
            return CachedStrings[1387] ?? DecodeAndCache(1387, 31243, 0);
        }

        public static string fuu()
        {
            return CachedStrings[1388] ?? DecodeAndCache(1388, 31243, 0);
        }

        public static string fuv()
        {
            return CachedStrings[1389] ?? DecodeAndCache(1389, 31243, 0);
        }

        public static string fuw()
        {
            return CachedStrings[1390] ?? DecodeAndCache(1390, 31243, 0);
        }

        public static string fux()
        {
            return CachedStrings[1391] ?? DecodeAndCache(1391, 31243, 0);
        }

        public static string fuy()
        {
            return CachedStrings[1392] ?? DecodeAndCache(1392, 31243, 0);
        }

        public static string fuz()
        {
            return CachedStrings[1393] ?? DecodeAndCache(1393, 31243, 0);
        }

        public static string fva()
        {
            return CachedStrings[1394] ?? DecodeAndCache(1394, 31243, 0);
        }

        public static string fvb()
        {
            return CachedStrings[1395] ?? DecodeAndCache(1395, 31243, 0);
        }

        public static string fvc()
        {
            return CachedStrings[1396] ?? DecodeAndCache(1396, 31243, 0);
        }

        public static string fvd()
        {
            return CachedStrings[1397] ?? DecodeAndCache(1397, 31243, 0);
        }

        public static string fve()
        {
            return CachedStrings[1398] ?? DecodeAndCache(1398, 31243, 0);
        }

        public static string fvf()
        {
            return CachedStrings[1399] ?? DecodeAndCache(1399, 31243, 0);
        }

        public static string fvg()
        {
            return CachedStrings[1400] ?? DecodeAndCache(1400, 31243, 0);
        }

        public static string fvh()
        {
            return CachedStrings[1401] ?? DecodeAndCache(1401, 31243, 0);
        }

        public static string fvi()
        {
            return CachedStrings[1402] ?? DecodeAndCache(1402, 31243, 0);
        }

        public static string fvj()
        {
            return CachedStrings[1403] ?? DecodeAndCache(1403, 31243, 0);
        }

        public static string fvk()
        {
            return CachedStrings[1404] ?? DecodeAndCache(1404, 31243, 0);
        }

        public static string fvl()
        {
            return CachedStrings[1405] ?? DecodeAndCache(1405, 31243, 0);
        }

        public static string fvm()
        {
            return CachedStrings[1406] ?? DecodeAndCache(1406, 31243, 0);
        }

        public static string fvn()
        {
            return CachedStrings[1407] ?? DecodeAndCache(1407, 31243, 0);
        }

        public static string fvo()
        {
            return CachedStrings[1408] ?? DecodeAndCache(1408, 31243, 0);
        }

        public static string fvp()
        {
            return CachedStrings[1409] ?? DecodeAndCache(1409, 31243, 0);
        }

        public static string fvq()
        {
            return CachedStrings[1410] ?? DecodeAndCache(1410, 31243, 0);
        }

        public static string fvr()
        {
            return CachedStrings[1411] ?? DecodeAndCache(1411, 31243, 0);
        }

        public static string fvs()
        {
            return CachedStrings[1412] ?? DecodeAndCache(1412, 31243, 0);
        }

        public static string fvt()
        {
            return CachedStrings[1413] ?? DecodeAndCache(1413, 31243, 0);
        }

        public static string fvu()
        {
            return CachedStrings[1414] ?? DecodeAndCache(1414, 31243, 0);
        }

        public static string fvv()
        {
            return CachedStrings[1415] ?? DecodeAndCache(1415, 31243, 0);
        }

        public static string fvw()
        {
            return CachedStrings[1416] ?? DecodeAndCache(1416, 31243, 0);
        }

        public static string fvx()
        {
            return CachedStrings[1417] ?? DecodeAndCache(1417, 31243, 0);
        }

        public static string fvy()
        {
            return CachedStrings[1418] ?? DecodeAndCache(1418, 31243, 0);
        }

        public static string fvz()
        {
            return CachedStrings[1419] ?? DecodeAndCache(1419, 31243, 0);
        }

        public static string fwa()
        {
            return CachedStrings[1420] ?? DecodeAndCache(1420, 31243, 0);
        }

        public static string fwb()
        {
            return CachedStrings[1421] ?? DecodeAndCache(1421, 31243, 0);
        }

        public static string fwc()
        {
            return CachedStrings[1422] ?? DecodeAndCache(1422, 31243, 0);
        }

        public static string fwd()
        {
            return CachedStrings[1423] ?? DecodeAndCache(1423, 31243, 0);
        }

        public static string fwe()
        {
            return CachedStrings[1424] ?? DecodeAndCache(1424, 31243, 0);
        }

        public static string fwf()
        {
            return CachedStrings[1425] ?? DecodeAndCache(1425, 31243, 0);
        }

        public static string fwg()
        {
            return CachedStrings[1426] ?? DecodeAndCache(1426, 31243, 0);
        }

        public static string fwh()
        {
            return CachedStrings[1427] ?? DecodeAndCache(1427, 31243, 0);
        }

        public static string fwi()
        {
            return CachedStrings[1428] ?? DecodeAndCache(1428, 31243, 0);
        }

        public static string fwj()
        {
            return CachedStrings[1429] ?? DecodeAndCache(1429, 31243, 0);
        }

        public static string fwk()
        {
            return CachedStrings[1430] ?? DecodeAndCache(1430, 31243, 0);
        }

        public static string fwl()
        {
            return CachedStrings[1431] ?? DecodeAndCache(1431, 31243, 0);
        }

        public static string fwm()
        {
            return CachedStrings[1432] ?? DecodeAndCache(1432, 31243, 0);
        }

        public static string fwn()
        {
            return CachedStrings[1433] ?? DecodeAndCache(1433, 31243, 0);
        }

        public static string fwo()
        {
            return CachedStrings[1434] ?? DecodeAndCache(1434, 31243, 0);
        }

        public static string fwp()
        {
            return CachedStrings[1435] ?? DecodeAndCache(1435, 31243, 0);
        }

        public static string fwq()
        {
            return CachedStrings[1436] ?? DecodeAndCache(1436, 31243, 0);
        }

        public static string fwr()
        {
            return CachedStrings[1437] ?? DecodeAndCache(1437, 31243, 0);
        }

        public static string fws()
        {
            return CachedStrings[1438] ?? DecodeAndCache(1438, 31243, 0);
        }

        public static string fwt()
        {
            return CachedStrings[1439] ?? DecodeAndCache(1439, 31243, 0);
        }

        public static string fwu()
        {
            return CachedStrings[1440] ?? DecodeAndCache(1440, 31243, 0);
        }

        public static string fwv()
        {
            return CachedStrings[1441] ?? DecodeAndCache(1441, 31243, 0);
        }

        public static string fww()
        {
            return CachedStrings[1442] ?? DecodeAndCache(1442, 31243, 0);
        }

        public static string fwx()
        {
            return CachedStrings[1443] ?? DecodeAndCache(1443, 31243, 0);
        }

        public static string fwy()
        {
            return CachedStrings[1444] ?? DecodeAndCache(1444, 31243, 0);
        }

        public static string fwz()
        {
            return CachedStrings[1445] ?? DecodeAndCache(1445, 31243, 0);
        }

        public static string fxa()
        {
            return CachedStrings[1446] ?? DecodeAndCache(1446, 31243, 0);
        }

        public static string fxb()
        {
            return CachedStrings[1447] ?? DecodeAndCache(1447, 31243, 0);
        }

        public static string fxc()
        {
            return CachedStrings[1448] ?? DecodeAndCache(1448, 31243, 0);
        }

        public static string fxd()
        {
            return CachedStrings[1449] ?? DecodeAndCache(1449, 31243, 0);
        }

        public static string fxe()
        {
            return CachedStrings[1450] ?? DecodeAndCache(1450, 31243, 0);
        }

        public static string fxf()
        {
            return CachedStrings[1451] ?? DecodeAndCache(1451, 31243, 0);
        }

        public static string fxg()
        {
            return CachedStrings[1452] ?? DecodeAndCache(1452, 31243, 0);
        }

        public static string fxh()
        {
            return CachedStrings[1453] ?? DecodeAndCache(1453, 31243, 0);
        }

        public static string fxi()
        {
            return CachedStrings[1454] ?? DecodeAndCache(1454, 31243, 0);
        }

        public static string fxj()
        {
            return CachedStrings[1455] ?? DecodeAndCache(1455, 31243, 0);
        }

        public static string fxk()
        {
            return CachedStrings[1456] ?? DecodeAndCache(1456, 31243, 0);
        }

        public static string fxl()
        {
            return CachedStrings[1457] ?? DecodeAndCache(1457, 31243, 0);
        }

        public static string fxm()
        {
            return CachedStrings[1458] ?? DecodeAndCache(1458, 31243, 0);
        }

        public static string fxn()
        {
            return CachedStrings[1459] ?? DecodeAndCache(1459, 31243, 0);
        }

        public static string fxo()
        {
            return CachedStrings[1460] ?? DecodeAndCache(1460, 31243, 0);
        }

        public static string fxp()
        {
            return CachedStrings[1461] ?? DecodeAndCache(1461, 31243, 0);
        }

        public static string fxq()
        {
            return CachedStrings[1462] ?? DecodeAndCache(1462, 31243, 0);
        }

        public static string fxr()
        {
            return CachedStrings[1463] ?? DecodeAndCache(1463, 31243, 0);
        }

        public static string fxs()
        {
            return CachedStrings[1464] ?? DecodeAndCache(1464, 31243, 0);
        }

        public static string fxt()
        {
            return CachedStrings[1465] ?? DecodeAndCache(1465, 31243, 0);
        }

        public static string fxu()
        {
            return CachedStrings[1466] ?? DecodeAndCache(1466, 31243, 0);
        }

        public static string fxv()
        {
            return CachedStrings[1467] ?? DecodeAndCache(1467, 31243, 0);
        }

        public static string fxw()
        {
            return CachedStrings[1468] ?? DecodeAndCache(1468, 31243, 0);
        }

        public static string fxx()
        {
            return CachedStrings[1469] ?? DecodeAndCache(1469, 31243, 0);
        }

        public static string fxy()
        {
            return CachedStrings[1470] ?? DecodeAndCache(1470, 31243, 0);
        }

        public static string fxz()
        {
            return CachedStrings[1471] ?? DecodeAndCache(1471, 31243, 0);
        }

        public static string fya()
        {
            return CachedStrings[1472] ?? DecodeAndCache(1472, 31243, 0);
        }

        public static string fyb()
        {
            return CachedStrings[1473] ?? DecodeAndCache(1473, 31243, 0);
        }

        public static string fyc()
        {
            return CachedStrings[1474] ?? DecodeAndCache(1474, 31243, 0);
        }

        public static string fyd()
        {
            return CachedStrings[1475] ?? DecodeAndCache(1475, 31243, 0);
        }

        public static string fye()
        {
            return CachedStrings[1476] ?? DecodeAndCache(1476, 31243, 0);
        }

        public static string fyf()
        {
            return CachedStrings[1477] ?? DecodeAndCache(1477, 31243, 0);
        }

        public static string fyg()
        {
            return CachedStrings[1478] ?? DecodeAndCache(1478, 31243, 0);
        }

        public static string fyh()
        {
            return CachedStrings[1479] ?? DecodeAndCache(1479, 31243, 0);
        }

        public static string fyi()
        {
            return CachedStrings[1480] ?? DecodeAndCache(1480, 31243, 0);
        }

        public static string fyj()
        {
            return CachedStrings[1481] ?? DecodeAndCache(1481, 31243, 0);
        }

        public static string fyk()
        {
            return CachedStrings[1482] ?? DecodeAndCache(1482, 31243, 0);
        }

        public static string fyl()
        {
            return CachedStrings[1483] ?? DecodeAndCache(1483, 31243, 0);
        }

        public static string fym()
        {
            return CachedStrings[1484] ?? DecodeAndCache(1484, 31243, 0);
        }

        public static string fyn()
        {
            return CachedStrings[1485] ?? DecodeAndCache(1485, 31243, 0);
        }

        public static string fyo()
        {
            return CachedStrings[1486] ?? DecodeAndCache(1486, 31243, 0);
        }

        public static string fyp()
        {
            return CachedStrings[1487] ?? DecodeAndCache(1487, 31243, 0);
        }

        public static string fyq()
        {
            return CachedStrings[1488] ?? DecodeAndCache(1488, 31243, 0);
        }

        public static string fyr()
        {
            return CachedStrings[1489] ?? DecodeAndCache(1489, 31243, 0);
        }

        public static string fys()
        {
            return CachedStrings[1490] ?? DecodeAndCache(1490, 31243, 0);
        }

        public static string fyt()
        {
            return CachedStrings[1491] ?? DecodeAndCache(1491, 31243, 0);
        }

        public static string fyu()
        {
            return CachedStrings[1492] ?? DecodeAndCache(1492, 31243, 0);
        }

        public static string fyv()
        {
            return CachedStrings[1493] ?? DecodeAndCache(1493, 31243, 0);
        }

        public static string fyw()
        {
            return CachedStrings[1494] ?? DecodeAndCache(1494, 31243, 0);
        }

        public static string fyx()
        {
            return CachedStrings[1495] ?? DecodeAndCache(1495, 31243, 0);
        }

        public static string fyy()
        {
            return CachedStrings[1496] ?? DecodeAndCache(1496, 31243, 0);
        }

        public static string fyz()
        {
            return CachedStrings[1497] ?? DecodeAndCache(1497, 31243, 0);
        }

        public static string fza()
        {
            return CachedStrings[1498] ?? DecodeAndCache(1498, 31243, 0);
        }

        public static string fzb()
        {
            return CachedStrings[1499] ?? DecodeAndCache(1499, 31243, 0);
        }

        public static string fzc()
        {
            return CachedStrings[1500] ?? DecodeAndCache(1500, 31243, 0);
        }

        public static string fzd()
        {
            return CachedStrings[1501] ?? DecodeAndCache(1501, 31243, 0);
        }

        public static string fze()
        {
            return CachedStrings[1502] ?? DecodeAndCache(1502, 31243, 0);
        }

        public static string fzf()
        {
            return CachedStrings[1503] ?? DecodeAndCache(1503, 31243, 0);
        }

        public static string fzg()
        {
            return CachedStrings[1504] ?? DecodeAndCache(1504, 31243, 0);
        }

        public static string fzh()
        {
            return CachedStrings[1505] ?? DecodeAndCache(1505, 31243, 0);
        }

        public static string fzi()
        {
            return CachedStrings[1506] ?? DecodeAndCache(1506, 31243, 0);
        }

        public static string fzj()
        {
            return CachedStrings[1507] ?? DecodeAndCache(1507, 31243, 0);
        }

        public static string fzk()
        {
            return CachedStrings[1508] ?? DecodeAndCache(1508, 31243, 0);
        }

        public static string fzl()
        {
            return CachedStrings[1509] ?? DecodeAndCache(1509, 31243, 0);
        }

        public static string fzm()
        {
            return CachedStrings[1510] ?? DecodeAndCache(1510, 31243, 0);
        }

        public static string fzn()
        {
            return CachedStrings[1511] ?? DecodeAndCache(1511, 31243, 0);
        }

        public static string fzo()
        {
            return CachedStrings[1512] ?? DecodeAndCache(1512, 31243, 0);
        }

        public static string fzp()
        {
            return CachedStrings[1513] ?? DecodeAndCache(1513, 31243, 0);
        }

        public static string fzq()
        {
            return CachedStrings[1514] ?? DecodeAndCache(1514, 31243, 0);
        }

        public static string fzr()
        {
            return CachedStrings[1515] ?? DecodeAndCache(1515, 31243, 0);
        }

        public static string fzs()
        {
            return CachedStrings[1516] ?? DecodeAndCache(1516, 31243, 0);
        }

        public static string fzt()
        {
            return CachedStrings[1517] ?? DecodeAndCache(1517, 31243, 0);
        }

        public static string fzu()
        {
            return CachedStrings[1518] ?? DecodeAndCache(1518, 31243, 0);
        }

        public static string fzv()
        {
            return CachedStrings[1519] ?? DecodeAndCache(1519, 31243, 0);
        }

        public static string fzw()
        {
            return CachedStrings[1520] ?? DecodeAndCache(1520, 31243, 0);
        }

        public static string fzy()
        {
            return CachedStrings[1521] ?? DecodeAndCache(1521, 31243, 0);
        }

        public static string fzz()
        {
            return CachedStrings[1522] ?? DecodeAndCache(1522, 31243, 0);
        }

        public static string gaa()
        {
            return CachedStrings[1523] ?? DecodeAndCache(1523, 31243, 0);
        }

        public static string gab()
        {
            return CachedStrings[1524] ?? DecodeAndCache(1524, 31243, 0);
        }

        public static string gac()
        {
            return CachedStrings[1525] ?? DecodeAndCache(1525, 31243, 0);
        }

        public static string gad()
        {
            return CachedStrings[1526] ?? DecodeAndCache(1526, 31243, 0);
        }

        public static string gae()
        {
            return CachedStrings[1527] ?? DecodeAndCache(1527, 31243, 0);
        }

        public static string gaf()
        {
            return CachedStrings[1528] ?? DecodeAndCache(1528, 31243, 0);
        }

        public static string gag()
        {
            return CachedStrings[1529] ?? DecodeAndCache(1529, 31243, 0);
        }

        public static string gah()
        {
            return CachedStrings[1530] ?? DecodeAndCache(1530, 31243, 0);
        }

        public static string gai()
        {
            return CachedStrings[1531] ?? DecodeAndCache(1531, 31243, 0);
        }

        public static string gaj()
        {
            return CachedStrings[1532] ?? DecodeAndCache(1532, 31243, 0);
        }

        public static string gak()
        {
            return CachedStrings[1533] ?? DecodeAndCache(1533, 31243, 0);
        }

        public static string gal()
        {
            return CachedStrings[1534] ?? DecodeAndCache(1534, 31243, 0);
        }

        public static string gam()
        {
            return CachedStrings[1535] ?? DecodeAndCache(1535, 31243, 0);
        }

        public static string gao()
        {
            return CachedStrings[1536] ?? DecodeAndCache(1536, 31243, 0);
        }

        public static string gap()
        {
            return CachedStrings[1537] ?? DecodeAndCache(1537, 31243, 0);
        }

        public static string gaq()
        {
            return CachedStrings[1538] ?? DecodeAndCache(1538, 31243, 0);
        }

        public static string gar()
        {
            return CachedStrings[1539] ?? DecodeAndCache(1539, 31243, 0);
        }

        public static string gas()
        {
            return CachedStrings[1540] ?? DecodeAndCache(1540, 31243, 0);
        }

        public static string gat()
        {
            return CachedStrings[1541] ?? DecodeAndCache(1541, 31243, 0);
        }

        public static string gau()
        {
            return CachedStrings[1542] ?? DecodeAndCache(1542, 31243, 0);
        }

        public static string gav()
        {
            return CachedStrings[1543] ?? DecodeAndCache(1543, 31243, 0);
        }

        public static string gaw()
        {
            return CachedStrings[1544] ?? DecodeAndCache(1544, 31243, 0);
        }

        public static string gax()
        {
            return CachedStrings[1545] ?? DecodeAndCache(1545, 31243, 0);
        }

        public static string gay()
        {
            return CachedStrings[1546] ?? DecodeAndCache(1546, 31243, 0);
        }

        public static string gaz()
        {
            return CachedStrings[1547] ?? DecodeAndCache(1547, 31243, 0);
        }

        public static string gba()
        {
            return CachedStrings[1548] ?? DecodeAndCache(1548, 31243, 0);
        }

        public static string gbb()
        {
            return CachedStrings[1549] ?? DecodeAndCache(1549, 31243, 0);
        }

        public static string gbc()
        {
            return CachedStrings[1550] ?? DecodeAndCache(1550, 31243, 0);
        }

        public static string gbd()
        {
            return CachedStrings[1551] ?? DecodeAndCache(1551, 31243, 0);
        }

        public static string gbe()
        {
            return CachedStrings[1552] ?? DecodeAndCache(1552, 31243, 0);
        }

        public static string gbf()
        {
            return CachedStrings[1553] ?? DecodeAndCache(1553, 31243, 0);
        }

        public static string gbg()
        {
            return CachedStrings[1554] ?? DecodeAndCache(1554, 31243, 0);
        }

        public static string gbh()
        {
            return CachedStrings[1555] ?? DecodeAndCache(1555, 31243, 0);
        }

        public static string gbi()
        {
            return CachedStrings[1556] ?? DecodeAndCache(1556, 31243, 0);
        }

        public static string gbs()
        {
            return CachedStrings[1557] ?? DecodeAndCache(1557, 31243, 0);
        }

        public static string gbz()
        {
            return CachedStrings[1558] ?? DecodeAndCache(1558, 31243, 0);
        }

        public static string gca()
        {
            return CachedStrings[1559] ?? DecodeAndCache(1559, 31243, 0);
        }

        public static string gcb()
        {
            return CachedStrings[1560] ?? DecodeAndCache(1560, 31243, 0);
        }

        public static string gcc()
        {
            return CachedStrings[1561] ?? DecodeAndCache(1561, 31243, 0);
        }

        public static string gcd()
        {
            return CachedStrings[1562] ?? DecodeAndCache(1562, 31243, 0);
        }

        public static string gce()
        {
            return CachedStrings[1563] ?? DecodeAndCache(1563, 31243, 0);
        }

        public static string gcf()
        {
            return CachedStrings[1564] ?? DecodeAndCache(1564, 31243, 0);
        }

        public static string gdz()
        {
            return CachedStrings[1565] ?? DecodeAndCache(1565, 31243, 0);
        }

        public static string gea()
        {
            return CachedStrings[1566] ?? DecodeAndCache(1566, 31243, 0);
        }

        public static string geb()
        {
            return CachedStrings[1567] ?? DecodeAndCache(1567, 31243, 0);
        }

        public static string gec()
        {
            return CachedStrings[1568] ?? DecodeAndCache(1568, 31243, 0);
        }

        public static string ged()
        {
            return CachedStrings[1569] ?? DecodeAndCache(1569, 31243, 0);
        }

        public static string gee()
        {
            return CachedStrings[1570] ?? DecodeAndCache(1570, 31243, 0);
        }

        public static string gef()
        {
            return CachedStrings[1571] ?? DecodeAndCache(1571, 31243, 0);
        }

        public static string geg()
        {
            return CachedStrings[1572] ?? DecodeAndCache(1572, 31243, 0);
        }

        public static string geh()
        {
            return CachedStrings[1573] ?? DecodeAndCache(1573, 31243, 0);
        }

        public static string gei()
        {
            return CachedStrings[1574] ?? DecodeAndCache(1574, 31243, 0);
        }

        public static string gej()
        {
            return CachedStrings[1575] ?? DecodeAndCache(1575, 31243, 0);
        }

        public static string ggk()
        {
            return CachedStrings[1576] ?? DecodeAndCache(1576, 31243, 0);
        }

        public static string gib()
        {
            return CachedStrings[1577] ?? DecodeAndCache(1577, 31243, 0);
        }

        public static string gic()
        {
            return CachedStrings[1578] ?? DecodeAndCache(1578, 31243, 0);
        }

        public static string gie()
        {
            return CachedStrings[1579] ?? DecodeAndCache(1579, 31243, 0);
        }

        public static string gif()
        {
            return CachedStrings[1580] ?? DecodeAndCache(1580, 31243, 0);
        }

        public static string gig()
        {
            return CachedStrings[1581] ?? DecodeAndCache(1581, 31243, 0);
        }

        public static string gih()
        {
            return CachedStrings[1582] ?? DecodeAndCache(1582, 31243, 0);
        }

        public static string gii()
        {
            return CachedStrings[1583] ?? DecodeAndCache(1583, 31243, 0);
        }

        public static string gij()
        {
            return CachedStrings[1584] ?? DecodeAndCache(1584, 31243, 0);
        }

        public static string gil()
        {
            return CachedStrings[1585] ?? DecodeAndCache(1585, 31243, 0);
        }

        public static string gio()
        {
            return CachedStrings[1586] ?? DecodeAndCache(1586, 31243, 0);
        }

        public static string gip()
        {
            return CachedStrings[1587] ?? DecodeAndCache(1587, 31243, 0);
        }

        public static string gjg()
        {
            return CachedStrings[1588] ?? DecodeAndCache(1588, 31243, 0);
        }

        public static string gkj()
        {
            return CachedStrings[1589] ?? DecodeAndCache(1589, 31243, 0);
        }

        public static string gkk()
        {
            return CachedStrings[1590] ?? DecodeAndCache(1590, 31243, 0);
        }

        public static string gkl()
        {
            return CachedStrings[1591] ?? DecodeAndCache(1591, 31243, 0);
        }

        public static string gkm()
        {
            return CachedStrings[1592] ?? DecodeAndCache(1592, 31243, 0);
        }

        public static string gkn()
        {
            return CachedStrings[1593] ?? DecodeAndCache(1593, 31243, 0);
        }

        public static string gko()
        {
            return CachedStrings[1594] ?? DecodeAndCache(1594, 31243, 0);
        }

        public static string gkp()
        {
            return CachedStrings[1595] ?? DecodeAndCache(1595, 31243, 0);
        }

        public static string gkq()
        {
            return CachedStrings[1596] ?? DecodeAndCache(1596, 31243, 0);
        }

        public static string gkr()
        {
            return CachedStrings[1597] ?? DecodeAndCache(1597, 31243, 0);
        }

        public static string gks()
        {
            return CachedStrings[1598] ?? DecodeAndCache(1598, 31243, 0);
        }

        public static string gkt()
        {
            return CachedStrings[1599] ?? DecodeAndCache(1599, 31243, 0);
        }

        public static string gku()
        {
            return CachedStrings[1600] ?? DecodeAndCache(1600, 31243, 0);
        }

        public static string gkv()
        {
            return CachedStrings[1601] ?? DecodeAndCache(1601, 31243, 0);
        }

        public static string gkw()
        {
            return CachedStrings[1602] ?? DecodeAndCache(1602, 31243, 0);
        }

        public static string gkx()
        {
            return CachedStrings[1603] ?? DecodeAndCache(1603, 31243, 0);
        }

        public static string gky()
        {
            return CachedStrings[1604] ?? DecodeAndCache(1604, 31243, 0);
        }

        public static string gkz()
        {
            return CachedStrings[1605] ?? DecodeAndCache(1605, 31243, 0);
        }

        public static string gla()
        {
            return CachedStrings[1606] ?? DecodeAndCache(1606, 31243, 0);
        }

        public static string glb()
        {
            return CachedStrings[1607] ?? DecodeAndCache(1607, 31243, 0);
        }

        public static string glc()
        {
            return CachedStrings[1608] ?? DecodeAndCache(1608, 31243, 0);
        }

        public static string gld()
        {
            return CachedStrings[1609] ?? DecodeAndCache(1609, 31243, 0);
        }

        public static string gle()
        {
            return CachedStrings[1610] ?? DecodeAndCache(1610, 31243, 0);
        }

        public static string glo()
        {
            return CachedStrings[1611] ?? DecodeAndCache(1611, 31243, 0);
        }

        public static string glp()
        {
            return CachedStrings[1612] ?? DecodeAndCache(1612, 31243, 0);
        }

        public static string glq()
        {
            return CachedStrings[1613] ?? DecodeAndCache(1613, 31243, 0);
        }

        public static string glr()
        {
            return CachedStrings[1614] ?? DecodeAndCache(1614, 31243, 0);
        }

        public static string gls()
        {
            return CachedStrings[1615] ?? DecodeAndCache(1615, 31243, 0);
        }

        public static string glt()
        {
            return CachedStrings[1616] ?? DecodeAndCache(1616, 31243, 0);
        }

        public static string glu()
        {
            return CachedStrings[1617] ?? DecodeAndCache(1617, 31243, 0);
        }

        public static string glv()
        {
            return CachedStrings[1618] ?? DecodeAndCache(1618, 31243, 0);
        }

        public static string glw()
        {
            return CachedStrings[1619] ?? DecodeAndCache(1619, 31243, 0);
        }

        public static string glx()
        {
            return CachedStrings[1620] ?? DecodeAndCache(1620, 31243, 0);
        }

        public static string gly()
        {
            return CachedStrings[1621] ?? DecodeAndCache(1621, 31243, 0);
        }

        public static string glz()
        {
            return CachedStrings[1622] ?? DecodeAndCache(1622, 31243, 0);
        }

        public static string gma()
        {
            return CachedStrings[1623] ?? DecodeAndCache(1623, 31243, 0);
        }

        public static string gmb()
        {
            return CachedStrings[1624] ?? DecodeAndCache(1624, 31243, 0);
        }

        public static string gmc()
        {
            return CachedStrings[1625] ?? DecodeAndCache(1625, 31243, 0);
        }

        public static string gmd()
        {
            return CachedStrings[1626] ?? DecodeAndCache(1626, 31243, 0);
        }

        public static string gme()
        {
            return CachedStrings[1627] ?? DecodeAndCache(1627, 31243, 0);
        }

        public static string gmf()
        {
            return CachedStrings[1628] ?? DecodeAndCache(1628, 31243, 0);
        }

        public static string gmg()
        {
            return CachedStrings[1629] ?? DecodeAndCache(1629, 31243, 0);
        }

        public static string gmh()
        {
            return CachedStrings[1630] ?? DecodeAndCache(1630, 31243, 0);
        }

        public static string gmi()
        {
            return CachedStrings[1631] ?? DecodeAndCache(1631, 31243, 0);
        }

        public static string gmj()
        {
            return CachedStrings[1632] ?? DecodeAndCache(1632, 31243, 0);
        }

        public static string gmk()
        {
            return CachedStrings[1633] ?? DecodeAndCache(1633, 31243, 0);
        }

        public static string gml()
        {
            return CachedStrings[1634] ?? DecodeAndCache(1634, 31243, 0);
        }

        public static string gmm()
        {
            return CachedStrings[1635] ?? DecodeAndCache(1635, 31243, 0);
        }

        public static string gmn()
        {
            return CachedStrings[1636] ?? DecodeAndCache(1636, 31243, 0);
        }

        public static string gmo()
        {
            return CachedStrings[1637] ?? DecodeAndCache(1637, 31243, 0);
        }

        public static string gmp()
        {
            return CachedStrings[1638] ?? DecodeAndCache(1638, 31243, 0);
        }

        public static string gmq()
        {
            return CachedStrings[1639] ?? DecodeAndCache(1639, 31243, 0);
        }

        public static string gmr()
        {
            return CachedStrings[1640] ?? DecodeAndCache(1640, 31243, 0);
        }

        public static string gms()
        {
            return CachedStrings[1641] ?? DecodeAndCache(1641, 31243, 0);
        }

        public static string gmt()
        {
            return CachedStrings[1642] ?? DecodeAndCache(1642, 31243, 0);
        }

        public static string gmu()
        {
            return CachedStrings[1643] ?? DecodeAndCache(1643, 31243, 0);
        }

        public static string gmv()
        {
            return CachedStrings[1644] ?? DecodeAndCache(1644, 31243, 0);
        }

        public static string gmw()
        {
            return CachedStrings[1645] ?? DecodeAndCache(1645, 31243, 0);
        }

        public static string gmx()
        {
            return CachedStrings[1646] ?? DecodeAndCache(1646, 31243, 0);
        }

        public static string gmy()
        {
            return CachedStrings[1647] ?? DecodeAndCache(1647, 31243, 0);
        }

        public static string gmz()
        {
            return CachedStrings[1648] ?? DecodeAndCache(1648, 31243, 0);
        }

        public static string gna()
        {
            return CachedStrings[1649] ?? DecodeAndCache(1649, 31243, 0);
        }

        public static string gnb()
        {
            return CachedStrings[1650] ?? DecodeAndCache(1650, 31243, 0);
        }

        public static string gnc()
        {
            return CachedStrings[1651] ?? DecodeAndCache(1651, 31243, 0);
        }

        public static string gnd()
        {
            return CachedStrings[1652] ?? DecodeAndCache(1652, 31243, 0);
        }

        public static string gne()
        {
            return CachedStrings[1653] ?? DecodeAndCache(1653, 31243, 0);
        }

        public static string gnf()
        {
            return CachedStrings[1654] ?? DecodeAndCache(1654, 31243, 0);
        }

        public static string goi()
        {
            return CachedStrings[1655] ?? DecodeAndCache(1655, 31243, 0);
        }

        public static string goj()
        {
            return CachedStrings[1656] ?? DecodeAndCache(1656, 31243, 0);
        }

        public static string gok()
        {
            return CachedStrings[1657] ?? DecodeAndCache(1657, 31243, 0);
        }

        public static string gol()
        {
            return CachedStrings[1658] ?? DecodeAndCache(1658, 31243, 0);
        }

        public static string gom()
        {
            return CachedStrings[1659] ?? DecodeAndCache(1659, 31243, 0);
        }

        public static string gon()
        {
            return CachedStrings[1660] ?? DecodeAndCache(1660, 31243, 0);
        }

        public static string goo()
        {
            return CachedStrings[1661] ?? DecodeAndCache(1661, 31243, 0);
        }

        public static string gop()
        {
            return CachedStrings[1662] ?? DecodeAndCache(1662, 31243, 0);
        }

        public static string goq()
        {
            return CachedStrings[1663] ?? DecodeAndCache(1663, 31243, 0);
        }

        public static string gor()
        {
            return CachedStrings[1664] ?? DecodeAndCache(1664, 31243, 0);
        }

        public static string gos()
        {
            return CachedStrings[1665] ?? DecodeAndCache(1665, 31243, 0);
        }

        public static string got()
        {
            return CachedStrings[1666] ?? DecodeAndCache(1666, 31243, 0);
        }

        public static string gou()
        {
            return CachedStrings[1667] ?? DecodeAndCache(1667, 31243, 0);
        }

        public static string gov()
        {
            return CachedStrings[1668] ?? DecodeAndCache(1668, 31243, 0);
        }

        public static string gow()
        {
            return CachedStrings[1669] ?? DecodeAndCache(1669, 31243, 0);
        }

        public static string gox()
        {
            return CachedStrings[1670] ?? DecodeAndCache(1670, 31243, 0);
        }

        public static string gpc()
        {
            return CachedStrings[1671] ?? DecodeAndCache(1671, 31243, 0);
        }

        public static string gpf()
        {
            return CachedStrings[1672] ?? DecodeAndCache(1672, 31243, 0);
        }

        public static string gph()
        {
            return CachedStrings[1673] ?? DecodeAndCache(1673, 31243, 0);
        }

        public static string gpi()
        {
            return CachedStrings[1674] ?? DecodeAndCache(1674, 31243, 0);
        }

        public static string gpj()
        {
            return CachedStrings[1675] ?? DecodeAndCache(1675, 31243, 0);
        }

        public static string gpm()
        {
            return CachedStrings[1676] ?? DecodeAndCache(1676, 31243, 0);
        }

        public static string gpn()
        {
            return CachedStrings[1677] ?? DecodeAndCache(1677, 31243, 0);
        }

        public static string gpo()
        {
            return CachedStrings[1678] ?? DecodeAndCache(1678, 31243, 0);
        }

        public static string gpp()
        {
            return CachedStrings[1679] ?? DecodeAndCache(1679, 31243, 0);
        }

        public static string gpq()
        {
            return CachedStrings[1680] ?? DecodeAndCache(1680, 31243, 0);
        }

        public static string gpr()
        {
            return CachedStrings[1681] ?? DecodeAndCache(1681, 31243, 0);
        }

        public static string gps()
        {
            return CachedStrings[1682] ?? DecodeAndCache(1682, 31243, 0);
        }

        public static string gpt()
        {
            return CachedStrings[1683] ?? DecodeAndCache(1683, 31243, 0);
        }

        public static string gpu()
        {
            return CachedStrings[1684] ?? DecodeAndCache(1684, 31243, 0);
        }

        public static string gpx()
        {
            return CachedStrings[1685] ?? DecodeAndCache(1685, 31243, 0);
        }

        public static string gpy()
        {
            return CachedStrings[1686] ?? DecodeAndCache(1686, 31243, 0);
        }

        public static string gqz()
        {
            return CachedStrings[1687] ?? DecodeAndCache(1687, 31243, 0);
        }

        public static string gra()
        {
            return CachedStrings[1688] ?? DecodeAndCache(1688, 31243, 0);
        }

        public static string grp()
        {
            return CachedStrings[1689] ?? DecodeAndCache(1689, 31243, 0);
        }

        public static string grq()
        {
            return CachedStrings[1690] ?? DecodeAndCache(1690, 31243, 0);
        }

        public static string grr()
        {
            return CachedStrings[1691] ?? DecodeAndCache(1691, 31243, 0);
        }

        public static string grs()
        {
            return CachedStrings[1692] ?? DecodeAndCache(1692, 31243, 0);
        }

        public static string grt()
        {
            return CachedStrings[1693] ?? DecodeAndCache(1693, 31243, 0);
        }

        public static string gru()
        {
            return CachedStrings[1694] ?? DecodeAndCache(1694, 31243, 0);
        }

        public static string grv()
        {
            return CachedStrings[1695] ?? DecodeAndCache(1695, 31243, 0);
        }

        public static string grw()
        {
            return CachedStrings[1696] ?? DecodeAndCache(1696, 31243, 0);
        }

        public static string grx()
        {
            return CachedStrings[1697] ?? DecodeAndCache(1697, 31243, 0);
        }

        public static string gry()
        {
            return CachedStrings[1698] ?? DecodeAndCache(1698, 31243, 0);
        }

        public static string gsb()
        {
            return CachedStrings[1699] ?? DecodeAndCache(1699, 31243, 0);
        }

        public static string gsc()
        {
            return CachedStrings[1700] ?? DecodeAndCache(1700, 31243, 0);
        }

        public static string gsd()
        {
            return CachedStrings[1701] ?? DecodeAndCache(1701, 31243, 0);
        }

        public static string gse()
        {
            return CachedStrings[1702] ?? DecodeAndCache(1702, 31243, 0);
        }

        public static string gsf()
        {
            return CachedStrings[1703] ?? DecodeAndCache(1703, 31243, 0);
        }

        public static string gsg()
        {
            return CachedStrings[1704] ?? DecodeAndCache(1704, 31243, 0);
        }

        public static string gsh()
        {
            return CachedStrings[1705] ?? DecodeAndCache(1705, 31243, 0);
        }

        public static string gsi()
        {
            return CachedStrings[1706] ?? DecodeAndCache(1706, 31243, 0);
        }

        public static string gsj()
        {
            return CachedStrings[1707] ?? DecodeAndCache(1707, 31243, 0);
        }

        public static string gsk()
        {
            return CachedStrings[1708] ?? DecodeAndCache(1708, 31243, 0);
        }

        public static string gsl()
        {
            return CachedStrings[1709] ?? DecodeAndCache(1709, 31243, 0);
        }

        public static string gsm()
        {
            return CachedStrings[1710] ?? DecodeAndCache(1710, 31243, 0);
        }

        public static string gsn()
        {
            return CachedStrings[1711] ?? DecodeAndCache(1711, 31243, 0);
        }
    }
}
