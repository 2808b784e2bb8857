/*
 * Splits a 256-character Z record of the foreign-payment format into five fixed-width fields, or
 * builds a blank record of the same widths. Fields are handed out by index, and GetZV collapses
 * runs of spaces in the same way as the T record.
 */
using System;

namespace Mibelix.Banco.Parser {
    public class MibelixDTAZV_Z {
        private string[] DT = new string[5];

        public MibelixDTAZV_Z() {
            DT[MibelixConstants.DTAZV_Z_1] = "".PadRight(4);
            DT[MibelixConstants.DTAZV_Z_2] = "".PadRight(1);
            DT[MibelixConstants.DTAZV_Z_3] = "".PadRight(15);
            DT[MibelixConstants.DTAZV_Z_4] = "".PadRight(15);
            DT[MibelixConstants.DTAZV_Z_5] = "".PadRight(221);
        }

        public MibelixDTAZV_Z( string z ) {
            Parse(z);
        }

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
                d = d.Replace( "  ", " " );
            }
            return d;
        }

        /// <summary>
        /// Fields lie end to end at offsets 0, 4, 5, 20 and 35, so input shorter than 35 + 221 =
        /// 256 characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private void Parse( string z ) {
            DT[MibelixConstants.DTAZV_Z_1] = z.Substring( 0, 4 );
            DT[MibelixConstants.DTAZV_Z_2] = z.Substring( 4, 1 );
            DT[MibelixConstants.DTAZV_Z_3] = z.Substring( 5, 15 );
            DT[MibelixConstants.DTAZV_Z_4] = z.Substring( 20, 15 );
            DT[MibelixConstants.DTAZV_Z_5] = z.Substring( 35, 221 );
        }
    }
}
