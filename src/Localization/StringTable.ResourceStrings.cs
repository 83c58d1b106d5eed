/*
 * Provides numbered string accessors for indexes 1046 through 1252, all built the same way: each
 * reads the shared CachedStrings table at its own index and returns that entry when it is
 * non-null, and otherwise passes the index and two integers to DecodeAndCache and returns whatever
 * that call gives back. DecodeAndCache runs only when a read finds a null slot, so what later
 * reads return depends on what that call leaves in the table. In every call here the second
 * integer equals the previous call's second integer plus its third, so the pairs form back-to-back
 * ranges from 24701 up to 31243. Lengthening or shortening any range therefore means shifting the
 * start of every range after it.
 */
namespace Localization
{
    internal partial class StringTable
    {
        /// <summary>
        /// The first integer is the table index and matches the number in the method name, as it
        /// does in every accessor here; copying a method and forgetting to change one of the two
        /// index literals would make it read one slot and hand a different index to DecodeAndCache.
        /// </summary>
        public static string ResourceString1046()
        {
            // A hit on the ?? operator returns the cached entry without calling DecodeAndCache,
            // and an empty string counts as a hit because only null falls through; on a miss the
            // call gets 24701 and 12, and 24701 + 12 = 24713 is the start the next accessor uses.
            return CachedStrings[1046] ?? DecodeAndCache(1046, 24701, 12);
        }

        public static string ResourceString1047()
        {
            // Start 24713 is the end of the previous range, and 24713 + 27 = 24740 becomes the
            // next start, so ranges here never overlap or leave a gap.
            return CachedStrings[1047] ?? DecodeAndCache(1047, 24713, 27);
        }

        public static string ResourceString1048()
        {
            return CachedStrings[1048] ?? DecodeAndCache(1048, 24740, 18);
        }

        public static string ResourceString1049()
        {
            // A length of 45 moves the next start from 24758 to 24803, which ResourceString1050
            // passes as its second integer.
            return CachedStrings[1049] ?? DecodeAndCache(1049, 24758, 45);
        }

        public static string ResourceString1050()
        {
            return CachedStrings[1050] ?? DecodeAndCache(1050, 24803, 22);
        }

        public static string ResourceString1051()
        {
            return CachedStrings[1051] ?? DecodeAndCache(1051, 24825, 18);
        }

        public static string ResourceString1052()
        {
            // Here 24843 + 41 = 24884, the start passed by ResourceString1053; two accessors with
            // the same length, such as 1052 and 1054, still get different starts because each
            // start depends on every range before it.
            return CachedStrings[1052] ?? DecodeAndCache(1052, 24843, 41);
        }

        public static string ResourceString1053()
        {
            return CachedStrings[1053] ?? DecodeAndCache(1053, 24884, 38);
        }

        public static string ResourceString1054()
        {
            return CachedStrings[1054] ?? DecodeAndCache(1054, 24922, 41);
        }

        public static string ResourceString1055()
        {
            return CachedStrings[1055] ?? DecodeAndCache(1055, 24963, 42);
        }

        public static string ResourceString1056()
        {
            // At 85, this range is longer than any in this file up to this point, and the next
            // start is 25005 + 85 = 25090.
            return CachedStrings[1056] ?? DecodeAndCache(1056, 25005, 85);
        }

        public static string ResourceString1057()
        {
            return CachedStrings[1057] ?? DecodeAndCache(1057, 25090, 33);
        }

        public static string ResourceString1058()
        {
            return CachedStrings[1058] ?? DecodeAndCache(1058, 25123, 31);
        }

        public static string ResourceString1059()
        {
            return CachedStrings[1059] ?? DecodeAndCache(1059, 25154, 12);
        }

        public static string ResourceString1060()
        {
            return CachedStrings[1060] ?? DecodeAndCache(1060, 25166, 30);
        }

        public static string ResourceString1061()
        {
            return CachedStrings[1061] ?? DecodeAndCache(1061, 25196, 56);
        }

        public static string ResourceString1062()
        {
            return CachedStrings[1062] ?? DecodeAndCache(1062, 25252, 25);
        }

        public static string ResourceString1063()
        {
            // A length of 2 is one of the shortest here; the range runs from 25277 to 25279, and
            // 25279 is the start ResourceString1064 passes.
            return CachedStrings[1063] ?? DecodeAndCache(1063, 25277, 2);
        }

        public static string ResourceString1064()
        {
            return CachedStrings[1064] ?? DecodeAndCache(1064, 25279, 36);
        }

        public static string ResourceString1065()
        {
            return CachedStrings[1065] ?? DecodeAndCache(1065, 25315, 50);
        }

        public static string ResourceString1066()
        {
            return CachedStrings[1066] ?? DecodeAndCache(1066, 25365, 30);
        }

        public static string ResourceString1067()
        {
            return CachedStrings[1067] ?? DecodeAndCache(1067, 25395, 16);
        }

        public static string ResourceString1068()
        {
            return CachedStrings[1068] ?? DecodeAndCache(1068, 25411, 38);
        }

        public static string ResourceString1069()
        {
            return CachedStrings[1069] ?? DecodeAndCache(1069, 25449, 35);
        }

        public static string ResourceString1070()
        {
            return CachedStrings[1070] ?? DecodeAndCache(1070, 25484, 41);
        }

        public static string ResourceString1071()
        {
            return CachedStrings[1071] ?? DecodeAndCache(1071, 25525, 33);
        }

        public static string ResourceString1072()
        {
            // Lengths 4 and then 3 take the start from 25558 to 25562 and then to 25565, as
            // ResourceString1073 and ResourceString1074 show.
            return CachedStrings[1072] ?? DecodeAndCache(1072, 25558, 4);
        }

        public static string ResourceString1073()
        {
            return CachedStrings[1073] ?? DecodeAndCache(1073, 25562, 3);
        }

        public static string ResourceString1074()
        {
            return CachedStrings[1074] ?? DecodeAndCache(1074, 25565, 30);
        }

        public static string ResourceString1075()
        {
            return CachedStrings[1075] ?? DecodeAndCache(1075, 25595, 20);
        }

        public static string ResourceString1076()
        {
            return CachedStrings[1076] ?? DecodeAndCache(1076, 25615, 9);
        }

        public static string ResourceString1077()
        {
            return CachedStrings[1077] ?? DecodeAndCache(1077, 25624, 15);
        }

        public static string ResourceString1078()
        {
            // ResourceString1078 and ResourceString1079 both use a length of 11, at 25639 and
            // 25650; 25639 + 11 = 25650 and 25650 + 11 = 25661.
            return CachedStrings[1078] ?? DecodeAndCache(1078, 25639, 11);
        }

        public static string ResourceString1079()
        {
            return CachedStrings[1079] ?? DecodeAndCache(1079, 25650, 11);
        }

        public static string ResourceString1080()
        {
            return CachedStrings[1080] ?? DecodeAndCache(1080, 25661, 8);
        }

        public static string ResourceString1081()
        {
            return CachedStrings[1081] ?? DecodeAndCache(1081, 25669, 10);
        }

        public static string ResourceString1082()
        {
            return CachedStrings[1082] ?? DecodeAndCache(1082, 25679, 26);
        }

        public static string ResourceString1083()
        {
            // This is the longest range in the file: 25705 + 231 = 25936, which is the start
            // ResourceString1084 passes.
            return CachedStrings[1083] ?? DecodeAndCache(1083, 25705, 231);
        }

        public static string ResourceString1084()
        {
            return CachedStrings[1084] ?? DecodeAndCache(1084, 25936, 28);
        }

        public static string ResourceString1085()
        {
            return CachedStrings[1085] ?? DecodeAndCache(1085, 25964, 33);
        }

        public static string ResourceString1086()
        {
            // The length of 2 takes the next start from 25997 to 25999.
            return CachedStrings[1086] ?? DecodeAndCache(1086, 25997, 2);
        }

        public static string ResourceString1087()
        {
            return CachedStrings[1087] ?? DecodeAndCache(1087, 25999, 26);
        }

        public static string ResourceString1088()
        {
            return CachedStrings[1088] ?? DecodeAndCache(1088, 26025, 24);
        }

        public static string ResourceString1089()
        {
            return CachedStrings[1089] ?? DecodeAndCache(1089, 26049, 11);
        }

        public static string ResourceString1090()
        {
            return CachedStrings[1090] ?? DecodeAndCache(1090, 26060, 24);
        }

        public static string ResourceString1091()
        {
            // The length of 4 takes the next start from 26084 to 26088, where ResourceString1092
            // begins.
            return CachedStrings[1091] ?? DecodeAndCache(1091, 26084, 4);
        }

        public static string ResourceString1092()
        {
            return CachedStrings[1092] ?? DecodeAndCache(1092, 26088, 34);
        }

        public static string ResourceString1093()
        {
            return CachedStrings[1093] ?? DecodeAndCache(1093, 26122, 23);
        }

        public static string ResourceString1094()
        {
            return CachedStrings[1094] ?? DecodeAndCache(1094, 26145, 22);
        }

        public static string ResourceString1095()
        {
            return CachedStrings[1095] ?? DecodeAndCache(1095, 26167, 8);
        }

        public static string ResourceString1096()
        {
            return CachedStrings[1096] ?? DecodeAndCache(1096, 26175, 48);
        }

        public static string ResourceString1097()
        {
            // The length of 149 takes the next start from 26223 to 26372; a long range costs
            // nothing on later reads once this slot is non-null, because the ?? check skips the
            // call.
            return CachedStrings[1097] ?? DecodeAndCache(1097, 26223, 149);
        }

        public static string ResourceString1098()
        {
            return CachedStrings[1098] ?? DecodeAndCache(1098, 26372, 25);
        }

        public static string ResourceString1099()
        {
            return CachedStrings[1099] ?? DecodeAndCache(1099, 26397, 8);
        }

        public static string ResourceString1100()
        {
            return CachedStrings[1100] ?? DecodeAndCache(1100, 26405, 40);
        }

        public static string ResourceString1101()
        {
            return CachedStrings[1101] ?? DecodeAndCache(1101, 26445, 33);
        }

        public static string ResourceString1102()
        {
            return CachedStrings[1102] ?? DecodeAndCache(1102, 26478, 39);
        }

        public static string ResourceString1103()
        {
            return CachedStrings[1103] ?? DecodeAndCache(1103, 26517, 28);
        }

        public static string ResourceString1104()
        {
            return CachedStrings[1104] ?? DecodeAndCache(1104, 26545, 53);
        }

        public static string ResourceString1105()
        {
            // Length 3, so 26598 + 3 = 26601, which is where the long range of ResourceString1106
            // begins.
            return CachedStrings[1105] ?? DecodeAndCache(1105, 26598, 3);
        }

        public static string ResourceString1106()
        {
            // A length of 143 moves the next start from 26601 to 26744.
            return CachedStrings[1106] ?? DecodeAndCache(1106, 26601, 143);
        }

        public static string ResourceString1107()
        {
            // ResourceString1107 and ResourceString1108 both have length 21; 26744 + 21 = 26765
            // and 26765 + 21 = 26786.
            return CachedStrings[1107] ?? DecodeAndCache(1107, 26744, 21);
        }

        public static string ResourceString1108()
        {
            return CachedStrings[1108] ?? DecodeAndCache(1108, 26765, 21);
        }

        public static string ResourceString1109()
        {
            return CachedStrings[1109] ?? DecodeAndCache(1109, 26786, 26);
        }

        public static string ResourceString1110()
        {
            return CachedStrings[1110] ?? DecodeAndCache(1110, 26812, 43);
        }

        public static string ResourceString1111()
        {
            return CachedStrings[1111] ?? DecodeAndCache(1111, 26855, 44);
        }

        public static string ResourceString1112()
        {
            return CachedStrings[1112] ?? DecodeAndCache(1112, 26899, 22);
        }

        public static string ResourceString1113()
        {
            return CachedStrings[1113] ?? DecodeAndCache(1113, 26921, 49);
        }

        public static string ResourceString1114()
        {
            return CachedStrings[1114] ?? DecodeAndCache(1114, 26970, 53);
        }

        public static string ResourceString1115()
        {
            return CachedStrings[1115] ?? DecodeAndCache(1115, 27023, 38);
        }

        public static string ResourceString1116()
        {
            // This is the second longest range here, 194, so the next start goes from 27061 to
            // 27255.
            return CachedStrings[1116] ?? DecodeAndCache(1116, 27061, 194);
        }

        public static string ResourceString1117()
        {
            return CachedStrings[1117] ?? DecodeAndCache(1117, 27255, 24);
        }

        public static string ResourceString1118()
        {
            return CachedStrings[1118] ?? DecodeAndCache(1118, 27279, 35);
        }

        public static string ResourceString1119()
        {
            return CachedStrings[1119] ?? DecodeAndCache(1119, 27314, 36);
        }

        public static string ResourceString1120()
        {
            // The length of 94 moves the next start from 27350 to 27444.
            return CachedStrings[1120] ?? DecodeAndCache(1120, 27350, 94);
        }

        public static string ResourceString1121()
        {
            return CachedStrings[1121] ?? DecodeAndCache(1121, 27444, 22);
        }

        public static string ResourceString1122()
        {
            return CachedStrings[1122] ?? DecodeAndCache(1122, 27466, 11);
        }

        public static string ResourceString1123()
        {
            return CachedStrings[1123] ?? DecodeAndCache(1123, 27477, 31);
        }

        public static string ResourceString1124()
        {
            return CachedStrings[1124] ?? DecodeAndCache(1124, 27508, 33);
        }

        public static string ResourceString1125()
        {
            return CachedStrings[1125] ?? DecodeAndCache(1125, 27541, 20);
        }

        public static string ResourceString1126()
        {
            return CachedStrings[1126] ?? DecodeAndCache(1126, 27561, 24);
        }

        public static string ResourceString1127()
        {
            return CachedStrings[1127] ?? DecodeAndCache(1127, 27585, 31);
        }

        public static string ResourceString1128()
        {
            return CachedStrings[1128] ?? DecodeAndCache(1128, 27616, 16);
        }

        public static string ResourceString1129()
        {
            // The length of 4 keeps the chain tight: 27632 + 4 = 27636, the start passed by
            // ResourceString1130.
            return CachedStrings[1129] ?? DecodeAndCache(1129, 27632, 4);
        }

        public static string ResourceString1130()
        {
            return CachedStrings[1130] ?? DecodeAndCache(1130, 27636, 15);
        }

        public static string ResourceString1131()
        {
            return CachedStrings[1131] ?? DecodeAndCache(1131, 27651, 45);
        }

        public static string ResourceString1132()
        {
            return CachedStrings[1132] ?? DecodeAndCache(1132, 27696, 14);
        }

        public static string ResourceString1133()
        {
            return CachedStrings[1133] ?? DecodeAndCache(1133, 27710, 50);
        }

        public static string ResourceString1134()
        {
            return CachedStrings[1134] ?? DecodeAndCache(1134, 27760, 17);
        }

        public static string ResourceString1135()
        {
            // The length of 69 moves the next start from 27777 to 27846, and ResourceString1137
            // then adds 68 to reach 27947.
            return CachedStrings[1135] ?? DecodeAndCache(1135, 27777, 69);
        }

        public static string ResourceString1136()
        {
            return CachedStrings[1136] ?? DecodeAndCache(1136, 27846, 33);
        }

        public static string ResourceString1137()
        {
            return CachedStrings[1137] ?? DecodeAndCache(1137, 27879, 68);
        }

        public static string ResourceString1138()
        {
            // Starting at 27947, the lengths 7, 29, 10, 7, 10, 7 step through 27954, 27983, 27993,
            // 28000, 28010 and 28017 over this and the next five accessors.
            return CachedStrings[1138] ?? DecodeAndCache(1138, 27947, 7);
        }

        public static string ResourceString1139()
        {
            return CachedStrings[1139] ?? DecodeAndCache(1139, 27954, 29);
        }

        public static string ResourceString1140()
        {
            return CachedStrings[1140] ?? DecodeAndCache(1140, 27983, 10);
        }

        public static string ResourceString1141()
        {
            return CachedStrings[1141] ?? DecodeAndCache(1141, 27993, 7);
        }

        public static string ResourceString1142()
        {
            return CachedStrings[1142] ?? DecodeAndCache(1142, 28000, 10);
        }

        public static string ResourceString1143()
        {
            return CachedStrings[1143] ?? DecodeAndCache(1143, 28010, 7);
        }

        public static string ResourceString1144()
        {
            // The length of 3 takes the next start from 28017 to 28020, and ResourceString1146
            // repeats the length 3 from 28028 to 28031.
            return CachedStrings[1144] ?? DecodeAndCache(1144, 28017, 3);
        }

        public static string ResourceString1145()
        {
            return CachedStrings[1145] ?? DecodeAndCache(1145, 28020, 8);
        }

        public static string ResourceString1146()
        {
            return CachedStrings[1146] ?? DecodeAndCache(1146, 28028, 3);
        }

        public static string ResourceString1147()
        {
            return CachedStrings[1147] ?? DecodeAndCache(1147, 28031, 10);
        }

        public static string ResourceString1148()
        {
            return CachedStrings[1148] ?? DecodeAndCache(1148, 28041, 14);
        }

        public static string ResourceString1149()
        {
            return CachedStrings[1149] ?? DecodeAndCache(1149, 28055, 23);
        }

        public static string ResourceString1150()
        {
            return CachedStrings[1150] ?? DecodeAndCache(1150, 28078, 25);
        }

        public static string ResourceString1151()
        {
            return CachedStrings[1151] ?? DecodeAndCache(1151, 28103, 7);
        }

        public static string ResourceString1152()
        {
            return CachedStrings[1152] ?? DecodeAndCache(1152, 28110, 16);
        }

        public static string ResourceString1153()
        {
            // The length of 5 takes the next start from 28126 to 28131.
            return CachedStrings[1153] ?? DecodeAndCache(1153, 28126, 5);
        }

        public static string ResourceString1154()
        {
            return CachedStrings[1154] ?? DecodeAndCache(1154, 28131, 25);
        }

        public static string ResourceString1155()
        {
            // The length of 2 takes the next start from 28156 to 28158, followed by a 6 that
            // reaches 28164 and a 3 that reaches 28167.
            return CachedStrings[1155] ?? DecodeAndCache(1155, 28156, 2);
        }

        public static string ResourceString1156()
        {
            return CachedStrings[1156] ?? DecodeAndCache(1156, 28158, 6);
        }

        public static string ResourceString1157()
        {
            return CachedStrings[1157] ?? DecodeAndCache(1157, 28164, 3);
        }

        public static string ResourceString1158()
        {
            return CachedStrings[1158] ?? DecodeAndCache(1158, 28167, 13);
        }

        public static string ResourceString1159()
        {
            return CachedStrings[1159] ?? DecodeAndCache(1159, 28180, 20);
        }

        public static string ResourceString1160()
        {
            return CachedStrings[1160] ?? DecodeAndCache(1160, 28200, 8);
        }

        public static string ResourceString1161()
        {
            return CachedStrings[1161] ?? DecodeAndCache(1161, 28208, 28);
        }

        public static string ResourceString1162()
        {
            // With 28236 + 36 = 28272, the next accessor starts at 28272 and has length 5, so the
            // one after that starts at 28277.
            return CachedStrings[1162] ?? DecodeAndCache(1162, 28236, 36);
        }

        public static string ResourceString1163()
        {
            return CachedStrings[1163] ?? DecodeAndCache(1163, 28272, 5);
        }

        public static string ResourceString1164()
        {
            return CachedStrings[1164] ?? DecodeAndCache(1164, 28277, 29);
        }

        public static string ResourceString1165()
        {
            return CachedStrings[1165] ?? DecodeAndCache(1165, 28306, 10);
        }

        public static string ResourceString1166()
        {
            return CachedStrings[1166] ?? DecodeAndCache(1166, 28316, 6);
        }

        public static string ResourceString1167()
        {
            return CachedStrings[1167] ?? DecodeAndCache(1167, 28322, 10);
        }

        public static string ResourceString1168()
        {
            return CachedStrings[1168] ?? DecodeAndCache(1168, 28332, 35);
        }

        public static string ResourceString1169()
        {
            return CachedStrings[1169] ?? DecodeAndCache(1169, 28367, 10);
        }

        public static string ResourceString1170()
        {
            // The length of 2 takes the next start from 28377 to 28379.
            return CachedStrings[1170] ?? DecodeAndCache(1170, 28377, 2);
        }

        public static string ResourceString1171()
        {
            return CachedStrings[1171] ?? DecodeAndCache(1171, 28379, 20);
        }

        public static string ResourceString1172()
        {
            return CachedStrings[1172] ?? DecodeAndCache(1172, 28399, 6);
        }

        public static string ResourceString1173()
        {
            return CachedStrings[1173] ?? DecodeAndCache(1173, 28405, 34);
        }

        public static string ResourceString1174()
        {
            return CachedStrings[1174] ?? DecodeAndCache(1174, 28439, 38);
        }

        public static string ResourceString1175()
        {
            return CachedStrings[1175] ?? DecodeAndCache(1175, 28477, 27);
        }

        public static string ResourceString1176()
        {
            return CachedStrings[1176] ?? DecodeAndCache(1176, 28504, 39);
        }

        public static string ResourceString1177()
        {
            return CachedStrings[1177] ?? DecodeAndCache(1177, 28543, 27);
        }

        public static string ResourceString1178()
        {
            // The length of 2 takes the next start from 28570 to 28572; keeping these two-wide
            // ranges in order matters as much as the long ones, because every later start rests on
            // them.
            return CachedStrings[1178] ?? DecodeAndCache(1178, 28570, 2);
        }

        public static string ResourceString1179()
        {
            return CachedStrings[1179] ?? DecodeAndCache(1179, 28572, 21);
        }

        public static string ResourceString1180()
        {
            return CachedStrings[1180] ?? DecodeAndCache(1180, 28593, 23);
        }

        public static string ResourceString1181()
        {
            return CachedStrings[1181] ?? DecodeAndCache(1181, 28616, 36);
        }

        public static string ResourceString1182()
        {
            return CachedStrings[1182] ?? DecodeAndCache(1182, 28652, 9);
        }

        public static string ResourceString1183()
        {
            return CachedStrings[1183] ?? DecodeAndCache(1183, 28661, 17);
        }

        public static string ResourceString1184()
        {
            // The length of 59 moves the next start from 28678 to 28737.
            return CachedStrings[1184] ?? DecodeAndCache(1184, 28678, 59);
        }

        public static string ResourceString1185()
        {
            // The lengths 7, 5 and 7 in this and the next two accessors take the start from 28737
            // through 28744 and 28749 to 28756.
            return CachedStrings[1185] ?? DecodeAndCache(1185, 28737, 7);
        }

        public static string ResourceString1186()
        {
            return CachedStrings[1186] ?? DecodeAndCache(1186, 28744, 5);
        }

        public static string ResourceString1187()
        {
            return CachedStrings[1187] ?? DecodeAndCache(1187, 28749, 7);
        }

        public static string ResourceString1188()
        {
            return CachedStrings[1188] ?? DecodeAndCache(1188, 28756, 51);
        }

        public static string ResourceString1189()
        {
            // A length of 106 moves the next start from 28807 to 28913.
            return CachedStrings[1189] ?? DecodeAndCache(1189, 28807, 106);
        }

        public static string ResourceString1190()
        {
            return CachedStrings[1190] ?? DecodeAndCache(1190, 28913, 23);
        }

        public static string ResourceString1191()
        {
            return CachedStrings[1191] ?? DecodeAndCache(1191, 28936, 56);
        }

        public static string ResourceString1192()
        {
            // ResourceString1184 also has length 59; equal lengths are independent here, and this
            // one runs from 28992 to 29051.
            return CachedStrings[1192] ?? DecodeAndCache(1192, 28992, 59);
        }

        public static string ResourceString1193()
        {
            return CachedStrings[1193] ?? DecodeAndCache(1193, 29051, 31);
        }

        public static string ResourceString1194()
        {
            return CachedStrings[1194] ?? DecodeAndCache(1194, 29082, 14);
        }

        public static string ResourceString1195()
        {
            // The length of 66 moves the next start from 29096 to 29162.
            return CachedStrings[1195] ?? DecodeAndCache(1195, 29096, 66);
        }

        public static string ResourceString1196()
        {
            return CachedStrings[1196] ?? DecodeAndCache(1196, 29162, 27);
        }

        public static string ResourceString1197()
        {
            return CachedStrings[1197] ?? DecodeAndCache(1197, 29189, 33);
        }

        public static string ResourceString1198()
        {
            return CachedStrings[1198] ?? DecodeAndCache(1198, 29222, 51);
        }

        public static string ResourceString1199()
        {
            return CachedStrings[1199] ?? DecodeAndCache(1199, 29273, 49);
        }

        public static string ResourceString1200()
        {
            return CachedStrings[1200] ?? DecodeAndCache(1200, 29322, 48);
        }

        public static string ResourceString1201()
        {
            return CachedStrings[1201] ?? DecodeAndCache(1201, 29370, 54);
        }

        public static string ResourceString1202()
        {
            return CachedStrings[1202] ?? DecodeAndCache(1202, 29424, 33);
        }

        public static string ResourceString1203()
        {
            // With 29457 + 61 = 29518, ResourceString1204 picks up at 29518.
            return CachedStrings[1203] ?? DecodeAndCache(1203, 29457, 61);
        }

        public static string ResourceString1204()
        {
            return CachedStrings[1204] ?? DecodeAndCache(1204, 29518, 24);
        }

        public static string ResourceString1205()
        {
            // The length of 5 takes the next start from 29542 to 29547.
            return CachedStrings[1205] ?? DecodeAndCache(1205, 29542, 5);
        }

        public static string ResourceString1206()
        {
            return CachedStrings[1206] ?? DecodeAndCache(1206, 29547, 19);
        }

        public static string ResourceString1207()
        {
            return CachedStrings[1207] ?? DecodeAndCache(1207, 29566, 44);
        }

        public static string ResourceString1208()
        {
            return CachedStrings[1208] ?? DecodeAndCache(1208, 29610, 26);
        }

        public static string ResourceString1209()
        {
            return CachedStrings[1209] ?? DecodeAndCache(1209, 29636, 11);
        }

        public static string ResourceString1210()
        {
            // The length of 4 takes the next start from 29647 to 29651, where the 80-long range of
            // ResourceString1211 begins.
            return CachedStrings[1210] ?? DecodeAndCache(1210, 29647, 4);
        }

        public static string ResourceString1211()
        {
            // The length of 80 moves the next start from 29651 to 29731.
            return CachedStrings[1211] ?? DecodeAndCache(1211, 29651, 80);
        }

        public static string ResourceString1212()
        {
            return CachedStrings[1212] ?? DecodeAndCache(1212, 29731, 19);
        }

        public static string ResourceString1213()
        {
            return CachedStrings[1213] ?? DecodeAndCache(1213, 29750, 20);
        }

        public static string ResourceString1214()
        {
            return CachedStrings[1214] ?? DecodeAndCache(1214, 29770, 30);
        }

        public static string ResourceString1215()
        {
            return CachedStrings[1215] ?? DecodeAndCache(1215, 29800, 32);
        }

        public static string ResourceString1216()
        {
            return CachedStrings[1216] ?? DecodeAndCache(1216, 29832, 29);
        }

        public static string ResourceString1217()
        {
            // ResourceString1209, 1217 and 1221 all have length 11 but start at 29636, 29861 and
            // 29970, so the index, not the length, is what tells one slot from another.
            return CachedStrings[1217] ?? DecodeAndCache(1217, 29861, 11);
        }

        public static string ResourceString1218()
        {
            return CachedStrings[1218] ?? DecodeAndCache(1218, 29872, 20);
        }

        public static string ResourceString1219()
        {
            return CachedStrings[1219] ?? DecodeAndCache(1219, 29892, 42);
        }

        public static string ResourceString1220()
        {
            return CachedStrings[1220] ?? DecodeAndCache(1220, 29934, 36);
        }

        public static string ResourceString1221()
        {
            return CachedStrings[1221] ?? DecodeAndCache(1221, 29970, 11);
        }

        public static string ResourceString1222()
        {
            return CachedStrings[1222] ?? DecodeAndCache(1222, 29981, 23);
        }

        public static string ResourceString1223()
        {
            return CachedStrings[1223] ?? DecodeAndCache(1223, 30004, 14);
        }

        public static string ResourceString1224()
        {
            return CachedStrings[1224] ?? DecodeAndCache(1224, 30018, 22);
        }

        public static string ResourceString1225()
        {
            // The length of 50 moves the next start from 30040 to 30090.
            return CachedStrings[1225] ?? DecodeAndCache(1225, 30040, 50);
        }

        public static string ResourceString1226()
        {
            return CachedStrings[1226] ?? DecodeAndCache(1226, 30090, 34);
        }

        public static string ResourceString1227()
        {
            return CachedStrings[1227] ?? DecodeAndCache(1227, 30124, 41);
        }

        public static string ResourceString1228()
        {
            return CachedStrings[1228] ?? DecodeAndCache(1228, 30165, 56);
        }

        public static string ResourceString1229()
        {
            return CachedStrings[1229] ?? DecodeAndCache(1229, 30221, 30);
        }

        public static string ResourceString1230()
        {
            return CachedStrings[1230] ?? DecodeAndCache(1230, 30251, 36);
        }

        public static string ResourceString1231()
        {
            // The length of 82 moves the next start from 30287 to 30369.
            return CachedStrings[1231] ?? DecodeAndCache(1231, 30287, 82);
        }

        public static string ResourceString1232()
        {
            return CachedStrings[1232] ?? DecodeAndCache(1232, 30369, 33);
        }

        public static string ResourceString1233()
        {
            return CachedStrings[1233] ?? DecodeAndCache(1233, 30402, 54);
        }

        public static string ResourceString1234()
        {
            return CachedStrings[1234] ?? DecodeAndCache(1234, 30456, 24);
        }

        public static string ResourceString1235()
        {
            return CachedStrings[1235] ?? DecodeAndCache(1235, 30480, 31);
        }

        public static string ResourceString1236()
        {
            return CachedStrings[1236] ?? DecodeAndCache(1236, 30511, 25);
        }

        public static string ResourceString1237()
        {
            return CachedStrings[1237] ?? DecodeAndCache(1237, 30536, 41);
        }

        public static string ResourceString1238()
        {
            return CachedStrings[1238] ?? DecodeAndCache(1238, 30577, 20);
        }

        public static string ResourceString1239()
        {
            return CachedStrings[1239] ?? DecodeAndCache(1239, 30597, 33);
        }

        public static string ResourceString1240()
        {
            return CachedStrings[1240] ?? DecodeAndCache(1240, 30630, 30);
        }

        public static string ResourceString1241()
        {
            return CachedStrings[1241] ?? DecodeAndCache(1241, 30660, 43);
        }

        public static string ResourceString1242()
        {
            return CachedStrings[1242] ?? DecodeAndCache(1242, 30703, 19);
        }

        public static string ResourceString1243()
        {
            return CachedStrings[1243] ?? DecodeAndCache(1243, 30722, 25);
        }

        public static string ResourceString1244()
        {
            // The length of 71 moves the next start from 30747 to 30818.
            return CachedStrings[1244] ?? DecodeAndCache(1244, 30747, 71);
        }

        public static string ResourceString1245()
        {
            // The length of 108 moves the next start from 30818 to 30926, and ResourceString1246
            // then adds 66 to reach 30992.
            return CachedStrings[1245] ?? DecodeAndCache(1245, 30818, 108);
        }

        public static string ResourceString1246()
        {
            return CachedStrings[1246] ?? DecodeAndCache(1246, 30926, 66);
        }

        public static string ResourceString1247()
        {
            return CachedStrings[1247] ?? DecodeAndCache(1247, 30992, 32);
        }

        public static string ResourceString1248()
        {
            return CachedStrings[1248] ?? DecodeAndCache(1248, 31024, 44);
        }

        public static string ResourceString1249()
        {
            return CachedStrings[1249] ?? DecodeAndCache(1249, 31068, 33);
        }

        public static string ResourceString1250()
        {
            // At 117, this is the longest of the last few ranges, and it moves the next start from
            // 31101 to 31218.
            return CachedStrings[1250] ?? DecodeAndCache(1250, 31101, 117);
        }

        public static string ResourceString1251()
        {
            // Here 31218 + 20 = 31238, the start passed by the final accessor.
            return CachedStrings[1251] ?? DecodeAndCache(1251, 31218, 20);
        }

        /// <summary>
        /// This is the last accessor in this part of the class; its range ends at 31238 + 5 =
        /// 31243, so an accessor added after it would continue the chain from 31243.
        /// </summary>
        public static string ResourceString1252()
        {
            // If DecodeAndCache returns null, this method returns null too, because ?? passes the
            // right-hand value through unchanged; callers of any accessor here get exactly what
            // the table or that call yields.
            return CachedStrings[1252] ?? DecodeAndCache(1252, 31238, 5);
        }
    }
}
