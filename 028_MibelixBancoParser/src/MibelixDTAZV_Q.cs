/*
 * Holds one 256-character Q record as twelve strings indexed through MibelixConstants. The string
 * constructor cuts the record at fixed offsets and decodes only the 140-character name and address
 * block. The parameterless constructor fills every slot with spaces of the field's width, so Get
 * returns same-sized text either way.
 */
using System;

namespace Mibelix.Banco.Parser
    {
    /// <summary>
    /// Satzart: Q
    /// Satzlänge 256
    /// </summary>
    public class MibelixDTAZV_Q
        {
        /// <summary>
        /// The array comes from the initialiser on field, which runs before this body. The widths
        /// 4+1+8+10+140+6+2+6+1+2+8+68 add up to 256.
        /// </summary>
        public MibelixDTAZV_Q()
            {
            field[MibelixConstants.DTAZV_Q_1] = "".PadRight(4);
            field[MibelixConstants.DTAZV_Q_2] = "".PadRight(1);
            field[MibelixConstants.DTAZV_Q_3] = "".PadRight(8);
            field[MibelixConstants.DTAZV_Q_4] = "".PadRight(10);
            field[MibelixConstants.DTAZV_Q_5] = "".PadRight(140);
            field[MibelixConstants.DTAZV_Q_6] = "".PadRight(6);
            field[MibelixConstants.DTAZV_Q_7] = "".PadRight(2);
            field[MibelixConstants.DTAZV_Q_8] = "".PadRight(6);
            field[MibelixConstants.DTAZV_Q_9] = "".PadRight(1);
            field[MibelixConstants.DTAZV_Q_10] = "".PadRight(2);
            field[MibelixConstants.DTAZV_Q_11] = "".PadRight(8);
            field[MibelixConstants.DTAZV_Q_12] = "".PadRight(68);
            }

        public MibelixDTAZV_Q(string q)
            {
            field = new string[12];
            Parse(q);
            }

        public string Get(int ind)
            {
            return field[ind];
            }

        /// <summary>
        /// Collapses runs of spaces to one by replacing pairs until no pair is found after the
        /// first character; for example, three spaces become two, then one.
        /// </summary>
        public string GetZV(int ind)
            {
            string res = field[ind];
            while (res.IndexOf("  ") > 0)
                res = res.Replace("  ", " ");
            return res;
            }

        void Parse(string q)
            {
            // The offsets assume at least 256 characters, and a shorter string makes Substring
            // throw out of this constructor. The last field starts at 188 with length 68, ending
            // exactly at 256.
            field[MibelixConstants.DTAZV_Q_1] = q.Substring(0, 4);
            field[MibelixConstants.DTAZV_Q_2] = q.Substring(4, 1);
            field[MibelixConstants.DTAZV_Q_3] = q.Substring(5, 8);
            field[MibelixConstants.DTAZV_Q_4] = q.Substring(13, 10);
            field[MibelixConstants.DTAZV_Q_5] = clsGlobal.decodeDTACode(q.Substring(23, 140));
            field[MibelixConstants.DTAZV_Q_6] = q.Substring(163, 6);
            field[MibelixConstants.DTAZV_Q_7] = q.Substring(169, 2);
            field[MibelixConstants.DTAZV_Q_8] = q.Substring(171, 6);
            field[MibelixConstants.DTAZV_Q_9] = q.Substring(177, 1);
            field[MibelixConstants.DTAZV_Q_10] = q.Substring(178, 2);
            field[MibelixConstants.DTAZV_Q_11] = q.Substring(180, 8);
            field[MibelixConstants.DTAZV_Q_12] = q.Substring(188, 68);
            }

        private string[] field = new string[12];
        }
    }
