using System;
using System.Drawing;

namespace Mibelix.Banco.Print.Classes
{
	/// <summary>
	/// Stellt fest, ob Windows mit großen Schriften (mehr als 96 dpi) läuft; dann werden die
	/// Seitenbilder entsprechend größer gerechnet.
	/// </summary>
	public class LargeFontsChecker
	{
		private static LargeFontsChecker _instance = null;

		public bool isLargeFonts = false;
		public float Factor = 1.0F;

		public static LargeFontsChecker getInstance()
		{
			if (_instance == null)
				_instance = new LargeFontsChecker();
			return _instance;
		}

		public LargeFontsChecker check4LargeFonts()
		{
			try
			{
				using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
				{
					Factor = g.DpiX / 96F;
				}
			}
			catch (Exception)
			{
				// Ohne Bildschirm (Dienst, Test) gilt die normale Schriftgröße.
				Factor = 1.0F;
			}
			isLargeFonts = Factor > 1.0F;
			return this;
		}
	}
}
