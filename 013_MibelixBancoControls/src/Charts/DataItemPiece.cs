/*
 * Holds one labeled value with a flag for an exploded slice; Value keeps the raw number but
 * returns it rounded to two decimals, so 3.14159 is read back as 3.14.
 */
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls.Charts
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataItemPiece : IDataItemPiece
    {
        private double _value = 0.0;

        public string Text { get; set; }
		public double Value 
        {
             get { return Math.Round(_value, 2); }
             set { _value = value; } 
        }
		public bool Exploded { get; set; }
    }
}
