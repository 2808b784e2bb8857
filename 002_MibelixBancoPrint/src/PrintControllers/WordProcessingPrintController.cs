using System.Drawing;
using System.Drawing.Printing;
using Mibelix.Banco.Print.ImageTransfer;
using Mibelix.Banco.Print.Helpers;

namespace Mibelix.Banco.Print.PrintControllers
{
	/// <summary>
	/// PrintController for a Word Processing utilization of PrintDocument.
	/// Each printed page is drawn to a bitmap which may be handed to an image transferer.
	/// </summary>
	internal class WordProcessingPrintController : PrintController
	{
		// Class members
		private PrintDocumentEx _doc;
		private Bitmap _bmp;				// Represents a page appearing in the document
		private int _pageNumber = 1;
        private ImageTransferer _it = null;
        public float LargeFontFactor = 1.0F;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public WordProcessingPrintController(ImageTransferer it)
		{
            _it = it;                   // Prepare image transfer
        }

		/// <summary>
		/// Performs print setup.
		/// </summary>
		public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
		{
			// Extract the PrintDocument into a variable we can use.
			_doc = document as PrintDocumentEx;

			// Prepare blank page
			if (document.DefaultPageSettings.Landscape == false)
			{
                // Paper size is in hundredths of an inch, so Letter (850 x 1100) at
                // LargeFontFactor 1.5 gives a 1275 x 1650 bitmap. Set the factor before printing
                // starts.
                _bmp = new Bitmap((int)(document.DefaultPageSettings.PaperSize.Width * LargeFontFactor), (int)(document.DefaultPageSettings.PaperSize.Height * LargeFontFactor));
            }
			else
			{
                // Landscape swaps width and height.
                _bmp = new Bitmap((int)(document.DefaultPageSettings.PaperSize.Height * LargeFontFactor), (int)(document.DefaultPageSettings.PaperSize.Width * LargeFontFactor));
			}
		}


		public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
		{
            // Page numbers start at 1; only pages the transferer selects are passed on.
            if (_it.isHit(_pageNumber))
            {
                _it.doTransferImage(_bmp);
            }

			// Prepare to draw next page
			_pageNumber++;
		}

		public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
		{
			// Draw to graphic and return
			Graphics g = Graphics.FromImage(_bmp);
			g.Clear(Color.Transparent);
			return g;
		}

		public override void OnEndPrint(PrintDocument document, PrintEventArgs e)
		{
            // The controller serves one print job, and a later page would fail on the null
            // transferer.
            _it = null;
        }

		public override bool IsPreview
		{
			get { return false; }
		}
	}
}
