using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Mibelix.Banco.Print.PrinterOptions
{
	/// <summary>
	/// Die im Eigenschaften-Dialog geänderten Druckereinstellungen, bis ein anderer Drucker gewählt wird.
	/// </summary>
	internal static class Global
	{
		internal static string ChangedPrinterName = null;
		internal static PrinterSettings ChangedPrinter = null;

		/// <summary>
		/// Verwirft die Änderungen des zuletzt geänderten Druckers.
		/// </summary>
		internal static void RestorePrinterSettings()
		{
			ChangedPrinter = null;
			ChangedPrinterName = null;
		}
	}

	/// <summary>
	/// Der Eigenschaften-Dialog des Druckertreibers (winspool DocumentProperties).
	/// </summary>
	internal static class PrinterProperties
	{
		private const int DM_OUT_BUFFER = 2;
		private const int DM_IN_PROMPT = 4;
		private const int DM_IN_BUFFER = 8;
		private const int IDOK = 1;

		[DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern bool GlobalUnlock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalFree(IntPtr hMem);

		/// <summary>
		/// Zeigt den Dialog für den Drucker; mit OK stehen die Einstellungen in settings und das
		/// Ergebnis ist true.
		/// </summary>
		internal static bool OpenPrinterPropertiesDialog(IWin32Window owner, string printerName, ref PrinterSettings settings)
		{
			if (settings == null || settings.PrinterName != printerName)
			{
				settings = new PrinterSettings();
				settings.PrinterName = printerName;
			}
			IntPtr hDevMode = settings.GetHdevmode();
			IntPtr pDevMode = GlobalLock(hDevMode);
			try
			{
				int ret = DocumentProperties(owner.Handle, IntPtr.Zero, printerName, pDevMode, pDevMode, DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER);
				if (ret != IDOK) return false;
				settings.SetHdevmode(hDevMode);
				settings.DefaultPageSettings.SetHdevmode(hDevMode);
				return true;
			}
			finally
			{
				GlobalUnlock(hDevMode);
				GlobalFree(hDevMode);
			}
		}
	}
}
