/*
 * Holds six settable properties (ID, Name, Type, Format, Period and File) and has no behaviour of
 * its own.
 */
using System;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Import
{
    public class Imports
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public String Type { get; set; }
        public String Format { get; set; }
        public String Period { get; set; }
        public String File { get; set; }
    }

}
