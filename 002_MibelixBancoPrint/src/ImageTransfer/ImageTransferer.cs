using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mibelix.Banco.Print.Classes;

namespace Mibelix.Banco.Print.ImageTransfer
{
	/// <summary>
	/// Nimmt die Seitenbilder des WordProcessingPrintController an und speichert die gewählten
	/// Seiten als Bilddateien: aus "c:\x\Druck.png" werden "Druck_1.png", "Druck_2.png", ...
	/// </summary>
	public class ImageTransferer
	{
		private readonly PageRange m_PageRange;
		private readonly string m_Filename;
		private readonly ImageFormat m_ImageFormat;
		private readonly ArrayList m_Files = new ArrayList();
		private int m_Count = 0;

		public ImageTransferer(PageRange pageRange, string filename, ImageFormat imageFormat)
		{
			m_PageRange = pageRange;
			m_Filename = filename;
			m_ImageFormat = imageFormat ?? ImageFormat.Png;
		}

		/// <summary>
		/// Die geschriebenen Dateien.
		/// </summary>
		public ArrayList Files
		{
			get { return m_Files; }
		}

		/// <summary>
		/// Ist die Seite (1-basiert) zu übertragen? Ein leerer Bereich heißt alle Seiten.
		/// </summary>
		public bool isHit(int pageNumber)
		{
			return m_PageRange == null || m_PageRange.Count == 0 || m_PageRange.Contains(pageNumber);
		}

		public void doTransferImage(Bitmap bmp)
		{
			m_Count++;
			string dir = Path.GetDirectoryName(m_Filename);
			string file = Path.Combine(dir ?? "", Path.GetFileNameWithoutExtension(m_Filename) + "_" + m_Count.ToString() + Path.GetExtension(m_Filename));
			bmp.Save(file, m_ImageFormat);
			m_Files.Add(file);
		}
	}
}
