/*
 * Data holder pairing a category ID and KatName with a list of double sums called dSumme.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Auswertung
{
    public class clsKatAusw
    {
        public int ID { get; set; }
        public String KatName { get; set; }
        public List<double> dSumme { get; set; }
    }
}
