/*
 * Splits one fixed-width foreign-payment T record of 768 characters into its fields, or builds an
 * empty record whose fields are blank strings of the same widths. Parse cuts each field at a fixed
 * offset and runs the free-text fields through clsGlobal.decodeDTACode, while the other fields are
 * kept as raw slices. Callers then read fields by index through Get, or through GetZV when runs of
 * spaces should collapse to one.
 */
namespace Mibelix.Banco.Parser {

    /// <summary>
    /// Holds one T record of the foreign-payment format as 32 fixed-width text fields. Fields are
    /// read and written through the index constants in MibelixConstants.
    /// </summary>
    public class MibelixDTAZV_T {
        /// <summary>
        /// One slot per field, filled by either constructor; an index of 32 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        private string[] DT = new string[32];

        /// <summary>
        /// Each blank field has exactly the width Parse cuts for it, so a default record has the
        /// same layout with every position a space; for example, field 9b is 140 spaces.
        /// </summary>
        public MibelixDTAZV_T() {
            DT[MibelixConstants.DTAZV_T_1] = "".PadRight(4);
            DT[MibelixConstants.DTAZV_T_2] = "".PadRight(1);
            DT[MibelixConstants.DTAZV_T_3] = "".PadRight(8);
            DT[MibelixConstants.DTAZV_T_4a] = "".PadRight(3);
            DT[MibelixConstants.DTAZV_T_4b] = "".PadRight(10);
            DT[MibelixConstants.DTAZV_T_5] = "".PadRight(6);
            DT[MibelixConstants.DTAZV_T_6] = "".PadRight(8);
            DT[MibelixConstants.DTAZV_T_7a] = "".PadRight(3);
            DT[MibelixConstants.DTAZV_T_7b] = "".PadRight(10);
            DT[MibelixConstants.DTAZV_T_8] = "".PadRight(11);
            DT[MibelixConstants.DTAZV_T_9a] = "".PadRight(3);
            DT[MibelixConstants.DTAZV_T_9b] = "".PadRight(140);
            DT[MibelixConstants.DTAZV_T_10a] = "".PadRight(3);
            DT[MibelixConstants.DTAZV_T_10b] = "".PadRight(140);
            DT[MibelixConstants.DTAZV_T_11] = "".PadRight(70);
            DT[MibelixConstants.DTAZV_T_12] = "".PadRight(35);
            DT[MibelixConstants.DTAZV_T_13] = "".PadRight(3);
            DT[MibelixConstants.DTAZV_T_14a] = "".PadRight(14);
            DT[MibelixConstants.DTAZV_T_14b] = "".PadRight(3);
            DT[MibelixConstants.DTAZV_T_15] = "".PadRight(140);
            DT[MibelixConstants.DTAZV_T_16] = "".PadRight(2);
            DT[MibelixConstants.DTAZV_T_17] = "".PadRight(2);
            DT[MibelixConstants.DTAZV_T_18] = "".PadRight(2);
            DT[MibelixConstants.DTAZV_T_19] = "".PadRight(2);
            DT[MibelixConstants.DTAZV_T_20] = "".PadRight(25);
            DT[MibelixConstants.DTAZV_T_21] = "".PadRight(2);
            DT[MibelixConstants.DTAZV_T_22] = "".PadRight(2);
            DT[MibelixConstants.DTAZV_T_23] = "".PadRight(27);
            DT[MibelixConstants.DTAZV_T_24] = "".PadRight(35);
            DT[MibelixConstants.DTAZV_T_25] = "".PadRight(1);
            DT[MibelixConstants.DTAZV_T_26] = "".PadRight(51);
            DT[MibelixConstants.DTAZV_T_27] = "".PadRight(2);
        }

        /// <summary>
        /// Parses t at once; t must hold at least 768 characters, or Substring throws
        /// ArgumentOutOfRangeException and no record is returned.
        /// </summary>
        public MibelixDTAZV_T( string t ) {
            DT = new string[32];
            Parse( t );
        }

        /// <summary>
        /// Returns the stored field unchanged, with its padding spaces still in place.
        /// </summary>
        public string Get( int ind ) {
            return DT[ind];
        }
        /// <summary>
        /// Liefert den "Verwendungszweck" ohne mehrfache Leerzeichen.
        /// </summary>
        public string GetZV( int ind ) {
            string d = DT[ind];
            // Check auf mehrfache Blanks
            while ( d.IndexOf( "  " ) >= 0 ) {
                // String.Replace handles non-overlapping pairs in one pass, so longer runs need
                // several passes: four spaces become two and then one, and three spaces become two
                // and then one.
                d = d.Replace( "  ", " " );
            }
            return d;
        }

        /// <summary>
        /// Offsets are contiguous, with each field starting where the previous one ends: 4a starts
        /// at 13 = 4 + 1 + 8, and the last field ends at 766 + 2 = 768. Changing one width means
        /// shifting every later offset and the matching PadRight in the default constructor.
        /// </summary>
        private void Parse( string t ) {
            DT[MibelixConstants.DTAZV_T_1] = t.Substring( 0, 4 );
            DT[MibelixConstants.DTAZV_T_2] = t.Substring( 4, 1 );
            DT[MibelixConstants.DTAZV_T_3] = t.Substring( 5, 8 );
            DT[MibelixConstants.DTAZV_T_4a] = t.Substring( 13, 3 );
            DT[MibelixConstants.DTAZV_T_4b] = t.Substring( 16, 10 );
            DT[MibelixConstants.DTAZV_T_5] = t.Substring( 26, 6 );
            DT[MibelixConstants.DTAZV_T_6] = t.Substring( 32, 8 );
            DT[MibelixConstants.DTAZV_T_7a] = t.Substring( 40, 3 );
            DT[MibelixConstants.DTAZV_T_7b] = t.Substring( 43, 10 );
            DT[MibelixConstants.DTAZV_T_8] = t.Substring( 53, 11 );
            DT[MibelixConstants.DTAZV_T_9a] = t.Substring( 64, 3 );
            // Only the text fields 9b, 10b, 11, 12, 15, 20, 23 and 24 go through decodeDTACode;
            // every other field keeps the raw characters of its slice.
            DT[MibelixConstants.DTAZV_T_9b] = clsGlobal.decodeDTACode( t.Substring( 67, 140 ) );
            DT[MibelixConstants.DTAZV_T_10a] = t.Substring( 207, 3 );
            DT[MibelixConstants.DTAZV_T_10b] = clsGlobal.decodeDTACode( t.Substring( 210, 140 ) );
            DT[MibelixConstants.DTAZV_T_11] = clsGlobal.decodeDTACode( t.Substring( 350, 70 ) );
            DT[MibelixConstants.DTAZV_T_12] = clsGlobal.decodeDTACode( t.Substring( 420, 35 ) );
            DT[MibelixConstants.DTAZV_T_13] = t.Substring( 455, 3 );
            DT[MibelixConstants.DTAZV_T_14a] = t.Substring( 458, 14 );
            DT[MibelixConstants.DTAZV_T_14b] = t.Substring( 472, 3 );
            DT[MibelixConstants.DTAZV_T_15] = clsGlobal.decodeDTACode( t.Substring( 475, 140 ) );
            DT[MibelixConstants.DTAZV_T_16] = t.Substring( 615, 2 );
            DT[MibelixConstants.DTAZV_T_17] = t.Substring( 617, 2 );
            DT[MibelixConstants.DTAZV_T_18] = t.Substring( 619, 2 );
            DT[MibelixConstants.DTAZV_T_19] = t.Substring( 621, 2 );
            DT[MibelixConstants.DTAZV_T_20] = clsGlobal.decodeDTACode( t.Substring( 623, 25 ) );
            DT[MibelixConstants.DTAZV_T_21] = t.Substring( 648, 2 );
            DT[MibelixConstants.DTAZV_T_22] = t.Substring( 650, 2 );
            DT[MibelixConstants.DTAZV_T_23] = clsGlobal.decodeDTACode( t.Substring( 652, 27 ) );
            DT[MibelixConstants.DTAZV_T_24] = clsGlobal.decodeDTACode( t.Substring( 679, 35 ) );
            DT[MibelixConstants.DTAZV_T_25] = t.Substring( 714, 1 );
            DT[MibelixConstants.DTAZV_T_26] = t.Substring( 715, 51 );
            DT[MibelixConstants.DTAZV_T_27] = t.Substring( 766, 2 );
        }
    }
}
