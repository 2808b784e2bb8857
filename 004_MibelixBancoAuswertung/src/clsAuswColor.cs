/*
 * Picks the chart series color for a row of the current evaluation in Global.gAusw.
 * GetSeriaColorAsColor turns the row's trimmed label and the Variante into a color type (iTypID)
 * and a reference ID (iTyp). It stores them in mTyp and mID and passes them to GetColor. GetColor
 * returns a stored color from BralaLia.Farben when one exists. Otherwise it uses fixed values per
 * type or a 27-entry palette cycled by row index, and ID -15 gets a saldo color. The public
 * wrappers return the result as a WPF brush or as an ARGB int.
 */
using System;
using System.Linq;

using System.Windows.Forms;
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Color = System.Drawing.Color;

namespace Mibelix.Banco.Auswertung
{
	public static class clsAuswColor
	{
		/// <summary>
		/// Type and reference ID of the last row colored; set only when iRow is not negative, and
		/// each call overwrites them.
		/// </summary>
		public static int mTyp;
		public static int  mID;

		public static SolidColorBrush GetSeriaColorAsBrush(int iRow, int iID)
		{
			Color c = GetSeriaColorAsColor(iRow, iID);
			// Copies alpha and all three channels from the System.Drawing color into a WPF Media
			// color.
			return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
		}

		public static int GetSeriaColor(int iRow, int iID)
		{
			Color color = new Color();
			color = GetSeriaColorAsColor(iRow, iID);

			return color.ToArgb();
		}

		/// <summary>
		/// For iRow below 0 it returns the empty Color, so GetSeriaColor yields 0 for such rows.
		/// </summary>
		private static Color GetSeriaColorAsColor(int iRow, int iID)
		{
			Color color = new Color();
			
			int iTyp = 0, iTypID = 0;
			string sName = "";

			if (iRow > -1)
			{
				sName = Global.gAusw.Data(iRow, 0).Trim();
				switch (Global.gAusw.Variante)
					{
						case Global.eVariante.EinAus:
							iTypID = 5;
							#region Farben
							if (sName == "Einnahmen") iTyp = -13;
							else if (sName == "Ausgaben") iTyp = -14;
							else if (sName == "Saldo") iTyp = -15;
							else if (sName == "Summe") iTyp = -15;
							else if (sName.Contains("Einnahmen:")) iTyp = Global.gAusw.cData.Data(iRow).RowData + -1000;
							else iTyp = Global.gAusw.cData.Data(iRow).RowData + -3000;
							#endregion
							break;
						case Global.eVariante.Aus:
							// With single accounts each row keeps its own offset ID; otherwise all
							// rows share -14 (and -13 for income below).
							if (Global.gAusw.EinzelKto) iTyp = Global.gAusw.cData.Data(iRow).RowData + -3000;
							else iTyp = -14;
							iTypID = 5;
							break;
						case Global.eVariante.Ein:
							if (Global.gAusw.EinzelKto) iTyp = Global.gAusw.cData.Data(iRow).RowData + -1000;
							else iTyp = -13;
							iTypID = 5;
							break;
						case Global.eVariante.Kontostand:
							if (sName == "Summe") iTyp = -15;
							else iTyp = Global.gAusw.cData.Data(iRow).RowData;
							iTypID = 6;
							break;
						case Global.eVariante.KategorieVergleich:
							if (sName == "Einnahmen ohne Kategorie") iTyp = -13;
							else if (sName == "Ausgaben ohne Kategorie") iTyp = -14;
							else iTyp = Global.gAusw.cData.Data(iRow).RowData;
							iTypID = 3;
							break;
						 default:
							// Every other variant keys colors by the row's AuswahlID under type 4.
							iTyp = Global.gAusw.cData.Data(iRow).AuswahlID;
							iTypID = 4;
							break;
					}
				//Negativ erstellt von Erweiterten Kategorie, gratis Kategorien und Subkategorien
				if (iTyp < 1 && iTyp > -5)
				{
					if (sName == "Summe") iTyp = -10;
					else if (sName == "Saldo") iTyp = -15;
					else if (sName == "Einnahmen ohne Kategorie") iTyp = -11;
					else if (sName == "Ausgaben ohne Kategorie") iTyp = -12;
					else if (sName == "Einnahmen") iTyp = -13;
					else if (sName == "Ausgaben") iTyp = -14;
				}
				mTyp = iTypID;
				// A positive iID from the caller takes precedence over the computed iTyp.
				mID = iID > 0 ? iID : iTyp;

				return GetColor(iTypID, iTyp, iRow);
			}
			else return color;
		}

		public static Color GetColor(int iTyp, int ID, int iRow)
		{
			// The lookup goes by type, then by reference ID; a stored color is returned unchanged.
			clsFarbe mFarbe = BralaLia.Farben.Typ(iTyp).FarbeByRef(ID);
			if (mFarbe != null)
			{
				Color c = new Color();
				c = System.Drawing.Color.FromArgb(mFarbe.Color);
				return c;
			}

			//Hat dieKategorie noch keine Standardfarbe

			int icol_Red = 0, icol_Green = 0, icol_Blue = 0;
			switch (iTyp)
			{
				// For type 5 with single accounts the palette is used. Otherwise ID 0 or -13 gets
				// one fixed color and any other ID gets a second.
				case 5:
					if (Global.gAusw.EinzelKto) GetDefaultColor(iRow, ref icol_Red, ref icol_Green, ref icol_Blue);
					else if (ID == 0 || ID == -13)
					{
						icol_Red = 105;
						icol_Green = 188;
						icol_Blue = 37;
					}
					else
					{
						icol_Red = 249;
						icol_Green = 84;
						icol_Blue = 25;
					}
					break;
				case 3:
					if (ID == -13)
					{
						icol_Red = 21;
						icol_Green = 211;
						icol_Blue = 21;

					}
					else if (ID == -14)
					{
						icol_Red = 248;
						icol_Green = 88;
						icol_Blue = 6;
					}
					else GetDefaultColor(iRow, ref icol_Red, ref icol_Green, ref icol_Blue);
					break;
				default:
					GetDefaultColor(iRow, ref icol_Red, ref icol_Green, ref icol_Blue);
					break;
			}
			// This runs after the type switch, so for ID -15 it replaces whatever the switch
			// chose.
			if (ID == -15)
			{
				if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Start)
				{
					MibelixSerializer af = BralaLia.Serializer;
					if (af != null)
					{
						try
						{

							// The hex text is read as RRGGBB: chars 0-1 red, 2-3 green, 4-5 blue.
							// A parse or length failure drops to the fixed triple in the catch.
							string sData = af.Colors.Farben.GetColorAsHex(BanCoColors.eColors.Saldo);
							icol_Blue = int.Parse(sData.Substring(4, 2),
										  System.Globalization.NumberStyles.HexNumber);
							icol_Green = int.Parse(sData.Substring(2, 2),
										  System.Globalization.NumberStyles.HexNumber);
							icol_Red = int.Parse(sData.Substring(0, 2),
										  System.Globalization.NumberStyles.HexNumber);
						}
						catch
						{
							icol_Red = 254;
							icol_Green = 155;
							icol_Blue = 49;
						}
					} else
					{
						icol_Red = 254;
						icol_Green = 155;
						icol_Blue = 49;
					}


				}
				else
				{
					icol_Red = 4;
					icol_Green = 192;
					icol_Blue = 227;
				}
			}
			
			Color mColor = new Color();
			mColor = System.Drawing.Color.FromArgb(icol_Blue, icol_Green, icol_Red);

			return mColor;
		}

		/// <summary>
		/// Row 28 gives 28 % 27 = 1 and reuses entry 1. A negative iRow gives a negative remainder
		/// that matches no case, so the ref values keep what the caller passed in.
		/// </summary>
		public static void GetDefaultColor(int iRow, ref int iRed, ref int iGreen, ref int iBlue)
		{
			switch (iRow % 27)
			{
				case 0:
					iRed = 255;
					iGreen = 171;
					iBlue = 80;
					break;
				case 1:
					iRed = 255;
					iGreen = 238;
					iBlue = 90;
					break;
				case 2:
					iRed = 4;
					iGreen = 192;
					iBlue = 227;
					break;
				case 3:
					iRed = 154;
					iGreen = 205;
					iBlue = 50;
					break;
				case 4:
					iRed = 159;
					iGreen = 64;
					iBlue = 100;
					break;
				case 5:
					iRed = 0;
					iGreen = 128;
					iBlue = 255;
					break;
				case 6:
					iRed = 128;
					iGreen = 128;
					iBlue = 192;
					break;
				case 7:
					iRed = 0;
					iGreen = 157;
					iBlue = 0;
					break;
				case 8:
					iRed = 168;
					iGreen = 0;
					iBlue = 0;
					break;
				case 9:
					iRed = 0;
					iGreen = 128;
					iBlue = 128;
					break;
				case 10:
					iRed = 255;
					iGreen = 83;
					iBlue = 0;
					break;
				case 11:
					iRed = 144;
					iGreen = 144;
					iBlue = 144;
					break;
				case 12:
					iRed = 111;
					iGreen = 255;
					iBlue = 255;
					break;
				case 13:
					iRed = 0;
					iGreen = 255;
					iBlue = 64;
					break;
				case 14:
					iRed = 255;
					iGreen = 128;
					iBlue = 64;
					break;
				case 15:
					iRed = 91;
					iGreen = 91;
					iBlue = 91;
					break;
				case 16:
					iRed = 128;
					iGreen = 128;
					iBlue = 255;
					break;
				case 17:
					iRed = 255;
					iGreen = 205;
					iBlue = 64;
					break;
				case 18:
					iRed = 192;
					iGreen = 192;
					iBlue = 192;
					break;
				case 19:
					iRed = 0;
					iGreen = 128;
					iBlue = 192;
					break;
				case 20:
					iRed = 133;
					iGreen = 148;
					iBlue = 252;
					break;
				case 21:
					iRed = 193;
					iGreen = 213;
					iBlue = 172;
					break;
				case 22:
					iRed = 0;
					iGreen = 66;
					iBlue = 0;
					break;
				case 23:
					iRed = 255;
					iGreen = 0;
					iBlue = 128;
					break;
				case 24:
					iRed = 68;
					iGreen = 68;
					iBlue = 68;
					break;
				case 25:
					iRed = 64;
					iGreen = 0;
					iBlue = 128;
					break;
				case 26:
					iRed = 124;
					iGreen = 52;
					iBlue = 2;
					break;
			}
		}
	}
}
