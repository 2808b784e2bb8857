/*
 * Stores values of several kinds for one year, keyed by EnumDataContainerValues, and compares
 * instances by Year so lists of them can be sorted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Mibelix.Banco.Controls.Charts.Enums;

namespace Mibelix.Banco.Controls.Charts
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataItemYear : IDataItemYear, IComparable
    {
		private Dictionary<EnumDataContainerValues, double> dic = new Dictionary<EnumDataContainerValues, double>();
		
		public int Year { get; set; }
		
		/// <summary>
		/// Dictionary.Add throws when the kind is already present, so each kind can be set only
		/// once per year.
		/// </summary>
		public void  add(EnumDataContainerValues type, double value) 
        {
			dic.Add(type, value);
		}

		/// <summary>
		/// Throws when the kind is missing, so check with contains first; the stored value itself
		/// stays unrounded.
		/// </summary>
		public double get(EnumDataContainerValues type) 
        {
			return Math.Round(dic[type],2);
		}
		
		public bool contains(EnumDataContainerValues type) 
        {
			return dic.ContainsKey(type);
		}

        /// <summary>
        /// Expects another DataItemYear; an object of any other type makes the cast throw.
        /// </summary>
        public int CompareTo(object other)
        {
            return this.Year.CompareTo(((DataItemYear)other).Year);
        }

    }
}
