/*
 * Wraps one KategorieDaten entry as a checkable, expandable tree node with its own list of child
 * nodes. Setting isChecked or isExpanded goes through OnChanged, which notifies bindings and can
 * hand the node to chkClick on the form.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mibelix.Banco.Procs;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Auswertung
{
    public class clsCheckView : INotifyPropertyChanged
	{
		public bool Empfaenger { get; set; }

		public bool isChecked
		{
			get { return _isChecked; }
			set { _isChecked = value; OnChanged("isChecked"); }
		}

		public bool isExpanded
		{
			get { return _isExpanded; }
			set { _isExpanded = value; OnChanged("isExpanded"); }
		}
		public KategorieDaten dKat { get; set; }

		/// <summary>
		/// No setter: the one list made with the node is returned, so callers build the tree by
		/// adding to it.
		/// </summary>
		public List<clsCheckView> Children { get { return mChildren; } }

		public string Name
		{
			get { return dKat.Name; }
		}
		public int OutlineLevel { get; set; }
		public string SubText
		{
			get { if (Empfaenger) return ""; else return dKat.SubText; }
		}

		public bool Einnahme
		{
			get { return dKat.Einnahme; }
		}
		public Brush GetColor
		{
			get
			{
				// ID -2 takes the settings foreground; ID -1 still falls through to green or red
				// by Einnahme.
				if (Empfaenger || dKat.ID < -1) return AldaTraSettings.Foreground;
				else if (Einnahme) return Brushes.Green;
				else return Brushes.Red;
			}
		}

		private List<clsCheckView> mChildren = new List<clsCheckView>();
		private bool _isChecked = false;
		private bool _isExpanded = false;

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnChanged(string prop)
		{
			// While Global.gbLoad is false, new values are stored without notifying bindings or
			// calling chkClick.
			if (!Global.gbLoad) return;
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
			// This runs for isExpanded changes as well as isChecked ones.
			if (Global.gfrmAusw.a.chkUnterkat.IsChecked.Value)
			{
				Global.gfrmAusw.a.chkClick(this);
			}
		}
	}
}
