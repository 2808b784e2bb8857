/*
 * Plain mutable record holding two integer identifiers, a timestamp and an error flag.
 */
using System;
#nullable enable

namespace Mibelix.Banco.Exe.Pages
{
    public class grdMultiPayDaten
    {
        public int ID { get; set; }
        public int EmpfID { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Erstmals { get; set; }
        public bool Error { get; set; }


    }
}
