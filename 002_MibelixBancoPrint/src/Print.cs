using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Forms;
using Mibelix.Banco.Print.Helpers;
using Mibelix.Banco.Print.ImageTransfer;
using Mibelix.Banco.Print.PrintControllers;

namespace Mibelix.Banco.Print
{
	/// <summary>
	/// Einstieg für die Aufrufer: baut die Seiten eines PrintDirectors auf und zeigt sie in der
	/// Vorschau (von dort Drucker, PDF, Bilder).
	/// </summary>
	public class Print
	{
		public Print()
		{
		}

		/// <summary>
		/// Baut die Seiten auf und zeigt die Vorschau modal.
		/// </summary>
		public void ShowPreview(PrintDirector pd)
		{
			pd.CreatePages();
			using (frmPrintPreview frm = new frmPrintPreview(pd))
			{
				frm.ShowDialog();
			}
		}

		/// <summary>
		/// Druckt die Seiten aus PrinterSettings.PageRange (leer = alle) über das PrintDocument.
		/// </summary>
		internal static void PrintPages(PrintDirector pd, PrintDocumentEx doc)
		{
			List<int> pages = new List<int>();
			foreach (int n in doc.PrinterSettings.PageRange.Pages)
				if (n >= 1 && n <= pd.Pages.Count) pages.Add(n);
			if (doc.PrinterSettings.PageRange.Count == 0)
				for (int n = 1; n <= pd.Pages.Count; n++) pages.Add(n);
			if (pages.Count == 0) return;

			int index = 0;
			doc.DocumentName = pd.DocumentName ?? "MibelixBancoPrint";
			doc.DefaultPageSettings.Landscape = pd.Landscape;
			PrintPageEventHandler handler = (sender, e) =>
			{
				DrawPage page = pd.Pages.Item(pages[index]);
				WordProcessingPrintController wp = doc.PrintController as WordProcessingPrintController;
				if (wp != null)
				{
					// Das Seitenbild hat 100 Punkte je Zoll mal LargeFontFactor.
					e.Graphics.Clear(Color.White);
					page.Paint(e.Graphics, 100F * wp.LargeFontFactor / 254F, 0, 0);
				}
				else
				{
					e.Graphics.PageUnit = GraphicsUnit.Pixel;
					float dpiX = e.Graphics.DpiX, dpiY = e.Graphics.DpiY;
					// Der Drucker zeichnet ab seinem nicht bedruckbaren Rand; die Ränder aus dem
					// Druckdialog (mm, Vorgabe 10) verschieben die Seite.
					Margins m = e.PageSettings.Margins;
					float ox = -e.PageSettings.HardMarginX * dpiX / 100F + (m.Left - 10) * dpiX / 25.4F;
					float oy = -e.PageSettings.HardMarginY * dpiY / 100F + (m.Top - 10) * dpiY / 25.4F;
					page.Paint(e.Graphics, dpiX / 254F, ox, oy);
				}
				index++;
				e.HasMorePages = index < pages.Count;
			};
			doc.PrintPage += handler;
			try
			{
				doc.Print();
			}
			finally
			{
				doc.PrintPage -= handler;
			}
		}

		/// <summary>
		/// Speichert die Seiten aus dem Seitenbereich des Dokuments als Bilder; gezeichnet wird über
		/// den WordProcessingPrintController in ein Bild je Seite.
		/// </summary>
		internal static System.Collections.ArrayList SaveImages(PrintDirector pd, PrintDocumentEx doc, string file, ImageFormat format)
		{
			ImageTransferer it = new ImageTransferer(doc.PrinterSettings.PageRange, file, format);
			WordProcessingPrintController controller = new WordProcessingPrintController(it);
			controller.LargeFontFactor = pd.LargeFonts ? LargeFontsChecker.getInstance().Factor : 1.0F;
			doc.PrintController = controller;
			doc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
			PrintDocumentEx all = doc;
			PageRange range = doc.PrinterSettings.PageRange;
			// Der Controller zählt jede gedruckte Seite; welche gespeichert wird, entscheidet der
			// Seitenbereich des ImageTransferers.
			doc.PrinterSettings.PageRange = new PageRange();
			try
			{
				PrintPages(pd, all);
			}
			finally
			{
				doc.PrinterSettings.PageRange = range;
				doc.PrintController = new StandardPrintController();
			}
			doc.PrinterSettings.PrintFiles = it.Files;
			return it.Files;
		}
	}
}
