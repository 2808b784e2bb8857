/*
 * Collects bank response messages (code, text, identifier, parameter) in insertion order and can
 * show them all in one error message box, optionally headed by the bank name from Zugang. Callers
 * add messages, may test for a code with Contains, and then call Show.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Mibelix.Banco.Hbci
{
	public class MibelixMeldungen
	{
		/// <summary>
		/// Items hands out this same list instance, so edits made through Items change Count,
		/// Contains and Show.
		/// </summary>
		private List<MibelixMeldung> mMeldungen = new List<MibelixMeldung>();
		public MibelixZugang Zugang { get; set; } = null;

		public void Add(int code, string text, string kennung, string parameter)
		{
			// BezugsElement is not set here and keeps its default of 0.
			mMeldungen.Add(new MibelixMeldung() { Code = code, Text = text, Kennung = kennung, Parameter = parameter });
		}

		public void AddFirst(int code, string text, string kennung, string parameter)
		{
			// Inserts at index 0 so this message is listed first in Show.
			mMeldungen.Insert(0, new MibelixMeldung() { Code = code, Text = text, Kennung = kennung, Parameter = parameter });
		}

		public int Count
		{
			get
			{
				return mMeldungen.Count;
			}
		}

		public List<MibelixMeldung> Items
		{
			get
			{
				return mMeldungen;
			}
		}

		public bool Contains(int code)
		{
			foreach (MibelixMeldung m in mMeldungen)
			{
				if (m.Code == code)
					return true;
			}
			return false;
		}


		public void Show(string title)
		{
			string bankName = "";
			// The bank line appears only when Zugang and a non-empty BankName are set; with no
			// messages the box shows just that line and the title.
			if ((Zugang != null) && (Zugang.BankName != null) && (Zugang.BankName.Length > 0))
				bankName = "Institut: " + Zugang.BankName + Environment.NewLine + Environment.NewLine;
			MessageBox.Show(bankName + title + Environment.NewLine + Environment.NewLine + CompleteText, "MIBELIX-BanCo HBCI/FinTS-Fehler",
				MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// One line per message as text with the code in brackets, e.g. ("A",10) and ("B",20) give
		/// "A (10)" newline "B (20)"; an empty list gives an empty string.
		/// </summary>
		private string CompleteText
		{
			get
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (MibelixMeldung m in mMeldungen)
				{
					if (sb.Length > 0)
						sb.AppendLine();
					sb.Append(m.Text + " (" + m.Code.ToString() + ")");
				}
				return sb.ToString();
			}
		}
	}

	public class MibelixMeldung
	{
		public int Code { get; set; }
		public string Text { get; set; }
		public string Kennung { get; set; }
		public int BezugsElement { get; set; }
		public string Parameter { get; set; }
	}
}
