/*
 * Maps named record fields to slots in the string arrays of the record classes: MibelixDTAZV_Q
 * fills its slots in Parse, and callers read Q and T fields through Get. Q uses indices 0 to 11, T
 * 0 to 31 and Z 0 to 4. Each set runs consecutively from zero, so an index also gives the field's
 * order within its record.
 */
namespace Mibelix.Banco.Parser
    {
    public class MibelixConstants
        {
        /// <summary>
        /// All members are static, so an instance carries no state.
        /// </summary>
        public MibelixConstants() { }

        /// <summary>
        /// Constanten Datenatz Sequenz Q
        /// </summary>
        public static int DTAZV_Q_1 = 0;
        /// <summary>
        /// Q indices are the field number minus one, and the Q record class stores its twelve
        /// fields under these slots in record order.
        /// </summary>
        public static int DTAZV_Q_2 = 1;
        public static int DTAZV_Q_3 = 2;
        public static int DTAZV_Q_4 = 3;
        public static int DTAZV_Q_5 = 4;
        public static int DTAZV_Q_6 = 5;
        public static int DTAZV_Q_7 = 6;
        public static int DTAZV_Q_8 = 7;
        public static int DTAZV_Q_9 = 8;
        public static int DTAZV_Q_10 = 9;
        public static int DTAZV_Q_11 = 10;
        public static int DTAZV_Q_12 = 11;

        /// <summary>
        /// Constanten Datenatz Sequenz T
        /// </summary>
        public static int DTAZV_T_1 = 0;
        /// <summary>
        /// Each b part takes an extra slot, so index and field number drift apart: T_1 is 0, T_5 is
        /// 5, T_11 is 14 and T_27 is 31.
        /// </summary>
        public static int DTAZV_T_2 = 1;
        public static int DTAZV_T_3 = 2;
        public static int DTAZV_T_4a = 3;
        public static int DTAZV_T_4b = 4;
        public static int DTAZV_T_5 = 5;
        public static int DTAZV_T_6 = 6;
        public static int DTAZV_T_7a = 7;
        public static int DTAZV_T_7b = 8;
        public static int DTAZV_T_8 = 9;
        public static int DTAZV_T_9a = 10;
        public static int DTAZV_T_9b = 11;
        public static int DTAZV_T_10a = 12;
        public static int DTAZV_T_10b = 13;
        public static int DTAZV_T_11 = 14;
        public static int DTAZV_T_12 = 15;
        public static int DTAZV_T_13 = 16;
        public static int DTAZV_T_14a = 17;
        public static int DTAZV_T_14b = 18;
        public static int DTAZV_T_15 = 19;
        public static int DTAZV_T_16 = 20;
        public static int DTAZV_T_17 = 21;
        public static int DTAZV_T_18 = 22;
        public static int DTAZV_T_19 = 23;
        public static int DTAZV_T_20 = 24;
        public static int DTAZV_T_21 = 25;
        public static int DTAZV_T_22 = 26;
        public static int DTAZV_T_23 = 27;
        public static int DTAZV_T_24 = 28;
        public static int DTAZV_T_25 = 29;
        public static int DTAZV_T_26 = 30;
        public static int DTAZV_T_27 = 31;

        /// <summary>
        /// Constanten Datenatz Sequenz Z und Filler
        /// </summary>
        public static int DTAZV_Z_1 = 0;
        /// <summary>
        /// Z indices follow the plain minus-one pattern, five slots in all.
        /// </summary>
        public static int DTAZV_Z_2 = 1;
        public static int DTAZV_Z_3 = 2;
        public static int DTAZV_Z_4 = 3;
        public static int DTAZV_Z_5 = 4;
        }
    }
