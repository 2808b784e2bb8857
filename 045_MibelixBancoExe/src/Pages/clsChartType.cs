/*
 * Holds a settable pair of a type string and an integer ID.
 */
using System;

namespace Mibelix.Banco.Exe.Pages
{
    public class clsChartType
    {
        public String Type { get; set; }
        public int ID { get; set; }

        public clsChartType() { }
    }
}
