/*
 * Describes the institutes available for scraping. Each clsSscKonto carries bank code, name, GVs,
 * comment, icon and an ordered list of input fields as key and label pairs, and clsSupportedKonten
 * collects them. Entries are either built field by field, as MelvoVel does from the web service,
 * or parsed from text with '|' between institutes, '+' between groups and '#' between fields.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Scraping
{
    #region clsSscKonto

    public class clsSscKonto
    {
        public string BLZ;
        public string Bankname;
        public string GVs;
        public string Kommentar;
        public string BankIcon;

        /// <summary>
        /// Needs at least three '+' groups, otherwise nothing is set. The part of the first group
        /// before any ':' is the bank code, followed by name and GVs, an optional fields group and
        /// an optional comment. For example "X:1+Name+GV+username:Login" sets bank code X and adds
        /// one field.
        /// </summary>
        public void Add(string data)
        {
            string[] gru = data.Split('+');
            if (gru.Length > 2)
            {
                string[] kopf = gru[0].Split(':');
                this.BLZ = kopf[0];

                this.Bankname = gru[1];
                this.GVs = gru[2];

                if (gru.Length > 3) ParseFields(gru[3]);
                if (gru.Length > 4) this.Kommentar = gru[4];
            }
        }

        public void AddField(string fieldName, string bezeichnung)
        {
            clsField k = new clsField() { Field = fieldName, Name = bezeichnung };
            mFields.Add(k);
            k = null;
        }

        private List<clsField> mFields = new List<clsField>();

        public int FieldCount
        {
            get
            {
                return mFields.Count;
            }
        }

        /// <summary>
        /// An index out of range returns an empty string instead of throwing.
        /// </summary>
        public string Field(int Index)
        {
            if (Index >= 0 && Index < mFields.Count) return mFields[Index].Field; else return "";
        }

        public string FieldName(int Index)
        {
            if (Index >= 0 && Index < mFields.Count) return mFields[Index].Name; else return "";
        }

        /// <summary>
        /// Each '#'-separated entry must contain a ':', because the label is read from the second
        /// part. An entry keyed bankicon sets the icon instead of adding a field.
        /// </summary>
        public void ParseFields(string Fld)
        {
            string[] flds = Fld.Split('#');
            string[] sf;

            for (int ii = 0; ii < flds.Length; ii++)
            {
                sf = flds[ii].Split(':');
                if (sf[0] == "bankicon")
                {
                    this.BankIcon = sf[1];
                }
                else
                {
                    clsField k = new clsField() { Field = sf[0], Name = sf[1] };
                    mFields.Add(k);
                    k = null;
                }
            }

        }
    }

    #endregion

    #region class clsField

    internal class clsField
    {
        public string Field;
        public string Name;
    }

    #endregion

    #region clsSupportedKonten

    public class clsSupportedKonten
    {
        private List<clsSscKonto> mCol = new List<clsSscKonto>();

        public void Add(clsSscKonto konto)
        {
            mCol.Add(konto);
        }

        public void ParseKonten(string sup)
        {
            string[] inst = sup.Split('|');

            for (int i = 0; i < inst.Length; i++)
            {
                // Pieces of ten characters or fewer are skipped, which also drops the empty pieces
                // left by leading or trailing separators.
                if (inst[i].Length > 10)
                {
                    clsSscKonto k = new clsSscKonto();
                    k.Add(inst[i]);
                    mCol.Add(k);
                    k = null;
                }
            }
        }

        public void Clear()
        {
            mCol.Clear();
        }

        public int Count
        {
            get { return mCol.Count; }
        }

        /// <summary>
        /// Returns the internal list itself, so changes a caller makes show up in this collection.
        /// </summary>
        public List<clsSscKonto> Items
        {
            get
            {
                return mCol;
            }
        }

    }

    #endregion

}
