/*
 * Prints a depot listing and keeps depot and order data in the database up to date. It also
 * converts between codes and their German display texts, and filters keys typed into text boxes.
 * Printing runs in a fixed order: DruckDetails resets the static total mBetrag, InitColumns
 * defines six columns, TableAddCellDetails fills one row per grid row and adds to mBetrag, and
 * DruckAnschlussDetails appends the total row. The update methods read Depot, DepotOrder, Aufträge
 * and Konten rows through RecordSet on User.Db. Amount strings are parsed with BetragWertDepot or
 * MibelixProcs.BetragWert. Results are written back through CBetrag2StrDepot, mostly with
 * mNachkommastellen decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Comm;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;

namespace Mibelix.Banco.Exe
{
  /// <summary>
  /// Static helper class with no instance state. Its only shared mutable state is the static fields
  /// mBetrag, mNachkommastellen and UpdateDepotbestand at the end of the class.
  /// </summary>
  public static class clsDepot
  { public const string DEP_COL_ANZ = "Anzahl";
    public const string DEP_COL_STK = "STK";
    public const string DEP_COL_NAM = "Name";
    public const string DEP_COL_WKN = "WKN";
    public const string DEP_COL_DAT = "Kursdatum";
    public const string DEP_COL_PRS = "Kurspreis";
    public const string DEP_COL_WAH = "Währung";
    public const string DEP_COL_SDO = "Saldo";
    public const string DEP_COL_ISN = "ISIN";
    public const string DEP_COL_DFB = "Differenz absolut";
    public const string DEP_COL_DFP = "Differenz in %";
    public const string DEP_COL_GEW = "Gewählt";
    public const string DEP_COL_KDT = "Kaufdatum";
    public const string DEP_COL_KKS = "Kaufkurs";
    public const string DEP_COL_KWT = "Kaufwert";
    public const string DEP_COL_NTZ = "Notiz";

    /// <summary>
    /// Display texts for order validity codes. GetGueltigkeitAsString and GetGueltigkeitAsCode both
    /// use these constants, so the two conversions stay exact inverses. G_STR_FIKI is also the text
    /// for the FIKI special condition.
    /// </summary>
    public const string G_STR_GDAY = "Tagesultimo";
    public const string G_STR_GTMO = "Monatsultimo";
    public const string G_STR_GTCA = "gültig bis Ausführung bzw. Stornierung";
    public const string G_STR_GTHD = "gültig bis Ende";
    public const string G_STR_OPEN = "Handel zum Eröffnungskurs";
    public const string G_STR_CLOS = "Handel zum Schlusskurs";
    public const string G_STR_FIKI = "sofortige Ausführung als Ganzes";
    public const string G_STR_IOCA = "sofortige Ausführung auch in Teilen";

    /// <summary>
    /// Order status values 0 to 11, turned into text by GetStatusAsText. HKWPO and
    /// HKWPSAuftragErstellen both store DEPOT_STATUS_STREICHUNG_VORGEMERKT.
    /// </summary>
    public const int DEPOT_STATUS_NICHT_VER = 0;
    public const int DEPOT_STATUS_VORGEMERKT = 1;
    public const int DEPOT_STATUS_ANGENOMMEN = 2;
    public const int DEPOT_STATUS_ABGELEHNT = 3;
    public const int DEPOT_STATUS_AENDERN_VORGEMERKT = 4;
    public const int DEPOT_STATUS_STREICHUNG_VORGEMERKT = 5;
    public const int DEPOT_STATUS_AUSGEFUEHRT = 6;
    public const int DEPOT_STATUS_TEILAUSGEFUEHRT = 7;
    public const int DEPOT_STATUS_ABGERECHNET = 8;
    public const int DEPOT_STATUS_K_GESTRICHEN = 9;
    public const int DEPOT_STATUS_U_GESTRICHEN = 10;
    public const int DEPOT_STATUS_ABGELAUFEN = 11;

    public const string KEINE_KURS   = "keine Kurse vorhanden";
    public const string WENIG_DATEN  = "<zu wenig Daten vorhanden>";

    /// <summary>
    /// Builds a one-block print preview of the active account's depot from the grid's rows, with a
    /// total row at the end.
    /// </summary>
    public static void DruckDetails(DruckOptionen opt, MibelixDataGrid grd)
            { Mibelix.Banco.Print.Print p;
              PrintDirector pd;
              // PrintInit returns both the printer object used for the preview and the director
              // that creates the block and table.
              clsDruck.PrintInit(out p, out pd);
              Block bl = pd.NewBlock("Tabelle", "1");
              Table tb = new Table();
              pd.Landscape = opt.Querformat;
              // mBetrag is static and TableAddCellDetails only adds to it, so it must be zeroed
              // here before any row is printed. Otherwise the previous print's total would carry
              // over.
              mBetrag = 0.0;
              clsDruck.PrintHeaderKonto(pd, "Ausgabe Wertpapiere", User.AktivKontoId);
              clsDruck.PrintFooter(pd, Global.ProgrammName, "");

              // The table used from here on is the one created by the director. Its columns are
              // added by InitColumns below.
              tb = pd.CreateTable(1);
              tb.AutoRowHeight = true;
              // The grid stays in DisplaySingle mode while its rows are read, and is switched back
              // to DisplayAll once all rows are in the table.
              grd.Modus = MibelixGridBase.eModus.DisplaySingle;
              // One record set holds every Depot row of the active account. It stays open while
              // the rows are printed, because TableAddCellDetails looks up each grid row's ID in
              // it.
              using (RecordSet rs = new RecordSet("Select * from Depot where KontoID = " + User.AktivKontoId.ToString(), User.Db))
              { InitColumns(grd, ref tb, opt.Querformat, rs.GetValue("KursWaehrung"));
                bl.AddHeader(1, "Depotaufstellung", "");

                // With MarkierterBereich only the selected grid rows are printed, in the order
                // SelectedRowNumbers returns them. Otherwise every grid row from 0 to Rows-1 is
                // printed.
                if (opt.Bereich == DruckBereich.MarkierterBereich)
                { IList<int> selectedrows = grd.SelectedRowNumbers;
                  foreach (int zeile in selectedrows)                
                    TableAddCellDetails(grd, ref tb, zeile, rs);
                }
                else
                { for (int zeile = 0; zeile < grd.Rows; zeile++)
                    TableAddCellDetails(grd, ref tb, zeile, rs);
                }
              }
              // The total row must come after all detail rows, because mBetrag is only complete
              // once every row has been added.
              DruckAnschlussDetails(ref tb);
              grd.Modus = MibelixGridBase.eModus.DisplayAll; 
              bl.AddTable(tb);
              p.ShowPreview(pd);
            }

    /// <summary>
    /// Adds the six print columns. Their order is fixed, because TableAddCellDetails and
    /// DruckAnschlussDetails write cells by index 0 to 5.
    /// </summary>
    private static void InitColumns(MibelixDataGrid grid, ref Table tb, bool Landscape, string Waehrung)
            { double mod = Landscape ? 1 : 0.6666666666666666;
              tb.Columns.Add(DEP_COL_ANZ,     DEP_COL_ANZ,    (int)(180  * mod), eHorizontalAlignment.Left, eVerticalAlignment.Center); 
              tb.Columns.Add(DEP_COL_NAM,     DEP_COL_NAM,    (int)(1180 * mod), eHorizontalAlignment.Left, eVerticalAlignment.Center); 
              // The multi-line captions list, one per line, the values that TableAddCellDetails
              // stacks with line breaks in the same cell.
              tb.Columns.Add(DEP_COL_WKN,     "WKN\r\nISIN\r\nBörse\r\nQualifier\r\nArt", (int)(340  * mod), eHorizontalAlignment.Left, eVerticalAlignment.Center); 
              tb.Columns.Add(DEP_COL_DAT,     "Kursdatum\r\nKurspreis\r\nWährung", (int)(270  * mod), eHorizontalAlignment.Left, eVerticalAlignment.Center); 
              tb.Columns.Add("Kaufpreis",     "Kaufpreis\r\nDiff. Abs\r\nDiff. %", (int)(390  * mod), eHorizontalAlignment.Left, eVerticalAlignment.Center); 
              tb.Columns.Add(DEP_COL_SDO,     "Saldo in " + Waehrung, (int)(340  * mod), eHorizontalAlignment.Right, eVerticalAlignment.Center); 
            }

    /// <summary>
    /// Fills one table row from grid row row, plus the Depot record whose ID is the row's data
    /// value. The Saldo of a row that isn't expired is also added to mBetrag.
    /// </summary>
    public static void TableAddCellDetails(MibelixDataGrid grd, ref Table tb, Int32 row, RecordSet rs)
            { Mibelix.Banco.Print.Drawing.TableRow tr = tb.Rows.Add();
              Int32 r = grd.GetRowData(row);
              // A negative row data value marks the position as expired. Its Saldo is printed but
              // left out of the total.
              Boolean Abgelaufen = r < 0 ? true : false;

              String s = "";
              String diffabs = "";
              String diffpcnt = "";
              
              // Find is preceded by MoveFirst so each search starts at the first record, whatever
              // row the previous call left the set on.
              rs.MoveFirst();
              rs.Find("ID", r.ToString());
              if (!rs.EOF)
                { tr[0].Text = grd.GetText(row, DEP_COL_ANZ) + "\r\n" + grd.GetText(row, DEP_COL_STK);
                  tr[1].Text = grd.GetText(row, DEP_COL_NAM);
                  s = grd.GetText(row, DEP_COL_WKN);
                  s = s + "\r\n" + grd.GetText(row, DEP_COL_ISN);
                  // The exchange code, qualifier code and security type code come from the
                  // database record, not the grid, and are turned into text here.
                  s = s + "\r\n" + GetBoerseBezeichnung(rs.GetValue("KursBoerse"));
                  s = s + "\r\n" + GetQualifierAsText(rs.GetValue("Qualifier"));
                  s = s + "\r\n" + GetWertpapierArtAsText(rs.GetValue("WPArt"));
                  tr[2].Text = s;
                  // The quote date is converted from the HBCI date form for display, then the
                  // price and the quote currency follow, one per line.
                  tr[3].Text = MibelixProcs.ConvHbci2DateString(grd.GetText(row, DEP_COL_DAT)) + "\r\n" + MibelixProcs.FormatBetragOut(grd.GetText(row, DEP_COL_PRS)) + "\r\n" + rs.GetValue("KursWaehrung");
                  diffabs = grd.GetText(row, DEP_COL_DFB);
                  diffpcnt = grd.GetText(row, DEP_COL_DFP);

                  // When the absolute difference parses to non-zero, column 4 holds three lines:
                  // purchase price with currency (or a blank line if there is none), then the
                  // absolute difference, then the percentage with a % sign. With a zero difference
                  // it shows only the grid's Kaufkurs and the currency, or nothing when Kaufpreis
                  // is empty.
                  if (MibelixProcs.BetragWert(diffabs) != 0.0)
                    { if (String.IsNullOrEmpty(rs.GetValue("Kaufpreis")) == true)
                        tr[4].Text = "\r\n" + MibelixProcs.FormatBetragOut(diffabs) + "\r\n" + MibelixProcs.FormatBetragOut(diffpcnt) + "%";
                      else
                      tr[4].Text = MibelixProcs.FormatBetragOut(rs.GetValue("Kaufpreis")) + " " + rs.GetValue("KursWaehrung")+ "\r\n" + 
                        MibelixProcs.FormatBetragOut(MibelixProcs.BetragWert(diffabs)) + "\r\n" + MibelixProcs.FormatBetragOut(MibelixProcs.BetragWert(diffpcnt)) + "%";

                    }
                  else
                   { if (String.IsNullOrEmpty(rs.GetValue("Kaufpreis")) == true)
                        tr[4].Text = "";
                     else
                        tr[4].Text = grd.GetText(row, DEP_COL_KKS) + " " + rs.GetValue("KursWaehrung");
                   }
                  tr[5].Text = MibelixProcs.FormatBetragOut(grd.GetText(row, DEP_COL_SDO));
                 // Only positions that aren't expired count towards the total printed by
                 // DruckAnschlussDetails.
                 if (Abgelaufen == false) mBetrag += MibelixProcs.BetragWert(grd.GetText(row, DEP_COL_SDO));
                }
            }
    /// <summary>
    /// Appends the closing row. The first four cells are blank, and the last two are bold: the
    /// label Gesamtsumme and mBetrag formatted by FormatBetragOut with 3 as its length argument.
    /// </summary>
    private static void  DruckAnschlussDetails(ref Table tb)
            { Mibelix.Banco.Print.Drawing.TableRow tr = tb.Rows.Add();

              tr[0].Text = ""; tr[1].Text = ""; tr[2].Text = ""; tr[3].Text = "";
              tr[4].Font = eFont.Normal_Bold;
              tr[4].Text = "Gesamtsumme";
              tr[5].Font = eFont.Normal_Bold;
              tr[5].Text = MibelixProcs.FormatBetragOut(mBetrag, 3);
            }

    /// <summary>
    /// Computes the purchase value of a Depot record into mSaldo and compares it with the stored
    /// current Saldo. The absolute and percentage gaps and a sign go into the ref parameters. It
    /// returns false only when an exception was caught.
    /// </summary>
    public static bool RechneDifferenz(RecordSet rs, ref double DiffAbs, ref double DiffPcnt, ref double mSaldo, ref String vorZeichen, ref double mSaldoXchg)
    { try
      { double AnzahlSaldo = 0;
        double AnzahlStk = 0;
        double Kaufpreis = MibelixProcs.BetragWert(rs.GetValue("Kaufpreis"));
        String sKaufpreis = rs.GetValue("Kaufpreis");
        String sKursWaehrung = rs.GetValue("KursWaehrung");

        // A percent-quoted position is evaluated even without a purchase price. A position quoted
        // per piece is only evaluated when Kaufpreis parses to non-zero; otherwise both
        // differences are set to 0, and mSaldo, vorZeichen and mSaldoXchg keep the caller's
        // values.
        if (Kaufpreis != 0 || sKursWaehrung == "%")
           {  if (sKursWaehrung == "%")
               {  if (String.IsNullOrEmpty(sKaufpreis) == true)
                  {   mSaldo=BetragWertDepot(rs.GetValue(DEP_COL_ANZ));
                      
                  }
                  else
                  {  AnzahlSaldo = BetragWertDepot(rs.GetValue(DEP_COL_ANZ));
                     Double Kaufkurs = MibelixProcs.BetragWert(sKaufpreis);
                     // Percent quotes are prices per 100 of nominal. For example, 5000 nominal
                     // bought at 98 gives 5000 * 98 / 100 = 4900.
                     Double Kaufwert = AnzahlSaldo * Kaufkurs / 100;
                     mSaldo = Kaufwert;
                  }
                }
            else
          {
            // Per-piece positions are quantity times purchase price. For example, 10 pieces at
            // 25.5 give 255.
            AnzahlStk = BetragWertDepot(rs.GetValue(DEP_COL_ANZ));
            mSaldo = AnzahlStk * Kaufpreis;
          }

           // mSaldoXchg keeps the purchase value before any currency conversion.
           mSaldoXchg = mSaldo; 
           // Conversion happens only when both exchange currencies are filled and the first
           // differs from the quote currency. The value is then divided by xchgKurs, for example
           // 255 / 1.1 = 231.82. A rate that parses to 0 leaves the value unconverted.
           if (!String.IsNullOrEmpty(rs.GetValue("xchgWaehrung1")) && !String.IsNullOrEmpty(rs.GetValue("xchgWaehrung2")))
            { if (rs.GetValue("xchgWaehrung1") != sKursWaehrung)//Kaufpreiswährung
               { Double divider = BetragWertDepot(rs.GetValue("xchgKurs"));
                 if (divider!=0)
                          mSaldo = mSaldo / divider;
                }
            }
          // A purchase value of zero would make the percentage undefined, so every output is reset
          // and the method reports success without comparing.
          if (mSaldo == 0)
            { DiffAbs = 0.0;
              DiffPcnt = 0.0;
              mSaldo =0.0;
              vorZeichen = "";
              return true;
            }

            AnzahlSaldo = BetragWertDepot(rs.GetValue(DEP_COL_SDO));

            // The difference is kept unsigned; vorZeichen carries the direction. For example,
            // Saldo 300 against purchase value 255 gives 45.
            DiffAbs = Math.Abs(AnzahlSaldo - mSaldo);

            // An infinite difference, which can come from a huge parsed amount, is printed as 0
            // instead.
            if (double.IsPositiveInfinity(DiffAbs) || double.IsNegativeInfinity(DiffAbs))
              DiffAbs = 0.0;

            // The percentage is relative to the purchase value. For example, 300 / 255 * 100 =
            // 117.647, so the result is |100 - 117.647| = 17.647.
            DiffPcnt = mSaldo == 0 ? 0 : Math.Abs(100.0 - (AnzahlSaldo/mSaldo)*100);

            // The sign is "+" when the current Saldo is above the purchase value, "-" when below,
            // and empty when they are equal.
            if (mSaldo < AnzahlSaldo)
                vorZeichen = "+";
            else if (mSaldo == AnzahlSaldo)
                vorZeichen = "";
            else
                vorZeichen = "-";
          }
          else
          { DiffAbs = 0.0; DiffPcnt = 0.0; }

          return true;
        }
        catch
        {   DiffAbs = 0.0;
            DiffPcnt = 0.0;
            mSaldo = 0.0;
            vorZeichen = "";
            return false;
        }
    }

      /// <summary>
      /// Returns the purchase value of a Depot record without any currency conversion. It returns 0
      /// when Kaufpreis is empty on a per-piece position, or on any exception.
      /// </summary>
      public static double Kaufwert(RecordSet rs)
      
       { 
          try
         { double AnzahlSaldo = 0;
           double AnzahlStk = 0;
           double Kaufpreis = MibelixProcs.BetragWert(rs.GetValue("Kaufpreis"));
           String sKaufpreis = rs.GetValue("Kaufpreis");
           String sKursWaehrung = rs.GetValue("KursWaehrung");

           // This test looks at whether the Kaufpreis string is present, while RechneDifferenz
           // tests its parsed value. A Kaufpreis of "0" here still yields quantity times 0.
           if (String.IsNullOrEmpty(sKaufpreis) == false || sKursWaehrung == "%")
              { if (sKursWaehrung == "%")
                     AnzahlSaldo = BetragWertDepot(rs.GetValue(DEP_COL_ANZ));
                else
                   {
                      AnzahlStk = BetragWertDepot(rs.GetValue(DEP_COL_ANZ));
                      // For example, 10 pieces at 25.5 give 255.
                      AnzahlSaldo = AnzahlStk * Kaufpreis;
                   }
                }
             return AnzahlSaldo;
            }
         catch
         {
             return 0;
         }

         }

    /// <summary>
    /// Parses a depot amount string. A string containing an upper-case E is read as scientific
    /// notation with invariant culture, so "1.5E2" gives 150. Every other string goes through
    /// MibelixProcs.BetragWert.
    /// </summary>
    public static Double BetragWertDepot(String sBetrag)
       { Double dBetrag = 0;

        //-> Kurs kann vom HBCI im wissenschaftlichen Format übergeben werden!
         try
         {
             // Only an upper-case E switches to invariant parsing. A null string throws here and
             // is handed to BetragWert in the catch.
             if (sBetrag.IndexOf("E") > -1)
                 dBetrag = Double.Parse(sBetrag, System.Globalization.CultureInfo.InvariantCulture);
             else
                 dBetrag = MibelixProcs.BetragWert(sBetrag);
         }
            catch {
           
             // When the invariant parse fails, the string is retried with the normal amount parser
             // instead of raising an error.
             dBetrag =   MibelixProcs.BetragWert(sBetrag);
            }
         return dBetrag;
        }

     /// <summary>
     /// Formats an amount with len decimals. The Depot update methods pass mNachkommastellen, while
     /// Konten balances use the default 3.
     /// </summary>
     public static String CBetrag2StrDepot(Double dBetrag, Int32 len = 3)
      { return MibelixProcs.FormatBetragOut(dBetrag, len);
      }

     /// <summary>
     /// Maps the four known security type codes to names. Any other value, including an empty
     /// string, is returned unchanged.
     /// </summary>
     public static String GetWertpapierArtAsText(String art)
      { switch (art)
        { case "152": return "Bundesschatzbrief"   ; 
          case "153": return "Finanzierungsschätz" ;
          case "111": return "Pfandbrief"          ;
          case "812": return "Aktie"               ;
          default   : return art;
        }
      }

     /// <summary>
     /// Returns the exchange codes offered for selection, built from segments that each end in a
     /// semicolon except the last, so Split yields no empty entry. THEO and VEND, which
     /// GetBoerseBezeichnung knows, are not in this list.
     /// </summary>
     public static String[] SetBoerse()
       {
           String list = "XAMS;XASE;XASX;XATH;XBAR;XBER;XBIL;XBKK;XBOS;XBRN;XBRE;XBRU;XBUD;XCAG;TGAT;";
           list += "XCEC;XCHI;XCSE;XDUB;XDUS;XESR;XETR;XEUN;XFKA;XFMN;XFRA;XHAM;XHAN;XHEL;";
           list += "XHKF;XHKG;XISM;XIST;XJKZ;XJSE;XKLS;XKOR;XLIL;XLIS;XLON;XLUX;XLYO;XMAC;";
           list += "XMAD;XMAT;XMIL;XMON;XMOO;XMUN;MUND;XNAN;XNQL;XNYS;XNZE;XOME;XOSE;XOSL;XOTC;";
           list += "XPAR;XPBT;XPHL;XPHO;XPSE;XSAP;XSES;XSHE;XSHG;XSSI;XSSE;XSZO;XSTU;XSWX;";
           list += "XTFN;XTKS;XTSE;XVAL;XVIE;XWAR;XWBO;OTCO;FREE";
           return list.Split(';');
       }


      /// <summary>
      /// Turns an exchange code into its display name. Some codes map to themselves, and an unknown
      /// code is returned unchanged, so the result is never empty unless the input is.
      /// </summary>
      public static String GetBoerseBezeichnung(String boerse)
             { switch (boerse)
               {  case "TGAT": return "Tradegate"; 
                  case "XAMS": return "Euronext Amsterdam";
                  case "XASE": return "American Stock Exchange";
                  case "XASX": return "ASX Operations PTY Limited";
                  case "XATH": return "Athens Stock Exchange";
                  case "XBAR": return "Barcelona Stock Exchange";
                  case "XBER": return "Berlin";
                  case "XBIL": return "Bolsa de Valores de Bilbao";
                  case "XBKK": return "Stock Exchange of Thailand";
                  case "XBOS": return "Boston Stock Exchange";
                  case "XBRN": return "Berne Stock Exchange";
                  case "XBRE": return "Bremen";
                  case "XBRU": return "Euronext Brussles";
                  case "XBUD": return "Budapest Stock Exchange";
                  case "XCAG": return "XCAG";
                  case "XCEC": return "Commodities Exchange Center";
                  case "XCHI": return "Chicago Stock Exchange, INC.";
                  case "XCSE": return "Copenhagen Stock Exchange";
                  case "XDUB": return "Irish Stock Exchange";
                  case "XDUS": return "Düsseldorf";
                  case "XESR": return "XESR";
                  case "XETR": return "XETRA";
                  case "XEUN": return "XEUN";
                  case "XFKA": return "Fukuoka Stock Exchange";
                  case "XFMN": return "Societe du Nouveau Marche";
                  case "XFRA": return "Frankfurt";
                  case "XGAT": return "Tradegate";
                  case "XHAM": return "Hamburg";
                  case "XHAN": return "Hannover";
                  case "XHEL": return "The Helsinki Stock Exchange";
                  case "XHKF": return "Hong Kong Futures Exchange LTD";
                  case "XHKG": return "Hong Kong Stock Exchange LTD";
                  case "XISM": return "Zürich Börse";
                  case "XISE": return "London Stock Exchange";
                  case "XIST": return "Istanbul Stock Exchange";
                  case "XJKZ": return "Jakarta Stock Exchange";
                  case "XJSE": return "Johannesburg Securities Exchange";
                  case "XKLS": return "Kuala Lumpur Stock Exchange";
                  case "XKOR": return "Korea Stock Exchange";
                  case "XLIL": return "XLIL";
                  case "XLIS": return "Euronext Lisboa";
                  case "XLON": return "London Stock Exchange";
                  case "XLUX": return "Luxembourg Stock Exchange";
                  case "XLYO": return "Lyon Börse";
                  case "XMAC": return "Mid America Commodity Exchange";
                  case "XMAD": return "Bolsa de Madrid";
                  case "XMAT": return "Euronext Paris - MATIF";
                  case "XMIL": return "Borsa Italiana S.P.A.";
                  case "XMON": return "Euronext Paris - MONEP";
                  case "XMOO": return "Montreal Exchange";
                  case "XMUN": return "München";
                  case "MUND": return "Gettex"; 
                  case "XNAN": return "Nantes Börse";
                  case "XNQL": return "NQLX (NASDAQ LIFFE)";
                  case "XNYS": return "New York Stock Exchange";
                  case "XNZE": return "New Zealand Stock Exchange";
                  case "XOME": return "OM Stockholm Exchange";
                  case "XOSE": return "Osaka Securities Exchange";
                  case "XOSL": return "Oslo Borsd";
                  case "XOTC": return "OTC Bulletin Board";
                  case "XPAR": return "Euronext Paris S.A.";
                  case "XPBT": return "Philapelphia Board of Trade";
                  case "XPHL": return "Philapelphia Stock Exchange";
                  case "XPHO": return "Philapelphia Options Exchange";
                  case "XPSE": return "Pacific Stock Exchange INC.";
                  case "XSAP": return "Sapporo Stock Exchange";
                  case "XSES": return "Singapore Exchange";
                  case "XSHE": return "Shenzhen Stock Exchange";
                  case "XSHG": return "Shanghai Stock Exchange";
                  case "XSSI": return "XSSI";
                  case "XSSE": return "XSSE";
                  case "XSZO": return "XSZO";
                  case "XSTU": return "Stuttgart";
                  case "XSWX": return "Swiss Exchange";
                  case "XTFN": return "Tradepoint Financial Networks PLC";
                  case "XTKS": return "Tokyo Stock Exchange";
                  case "XTSE": return "Toronto Stock Exchange";
                  case "XVAL": return "Bolsa de Valencia";
                  case "XVIE": return "Wiener Wertpapierbörse";
                  case "XWAR": return "Warsaw Stock Exchange";
                  case "XWBO": return "Wiener Börse AG";
                  case "OTCO": return "Außerbörslich";
                  case "FREE": return "Börsenplatz vom ausführenden Institut bestimmt (im Heimatmarkt)";
                  case "THEO": return "Theoretischer Wert";
                  case "VEND": return "Verkäufer";
                  default: return boerse;
               }
             }

    /// <summary>
    /// Turns a display name back into its exchange code. A text with no match is cut to its first
    /// four characters, so "Some Exchange" becomes "Some", while texts of up to four characters
    /// pass through whole.
    /// </summary>
    public static String GetBoerse(string Bezeichnung)
              {switch (Bezeichnung)
                  { 
                    case "Tradegate": return "TGAT";
                    case "Euronext Amsterdam": return "XAMS";
                    case "American Stock Exchange": return "XASE";
                    case "ASX Operations PTY Limited": return "XASX";
                    case "Athens Stock Exchange": return "XATH";
                    case "Barcelona Stock Exchange": return "XBAR";
                    case "Berlin": return "XBER";
                    case "Bolsa de Valores de Bilbao": return "XBIL";
                    case "Stock Exchange of Thailand": return "XBKK";
                    case "Boston Stock Exchange": return "XBOS";
                    case "Berne Stock Exchange": return "XBRN";
                    case "Bremen": return "XBRE";
                    case "Euronext Brussles": return "XBRU";
                    case "Budapest Stock Exchange": return "XBUD";
                    case "XCAG": return "XCAG";
                    case "Commodities Exchange Center": return "XCEC";
                    case "Chicago Stock Exchange, INC.": return "XCHI";
                    case "Copenhagen Stock Exchange": return "XCSE";
                    case "Irish Stock Exchange": return "XDUB";
                    case "Düsseldorf": return "XDUS";
                    case "XESR": return "XESR";
                    case "XETRA": return "XETR";
                    case "XEUN": return "XEUN";
                    case "Fukuoka Stock Exchange": return "XFKA";
                    case "Societe du Nouveau Marche": return "XFMN";
                    case "Frankfurt": return "XFRA";
                    case "Hamburg": return "XHAM";
                    case "Hannover": return "XHAN";
                    case "The Helsinki Stock Exchange": return "XHEL";
                    case "Hong Kong Futures Exchange LTD": return "XHKF";
                    case "Hong Kong Stock Exchange LTD": return "XHKG";
                    case "Zürich Börse": return "XISM";
                    case "Istanbul Stock Exchange": return "XIST";
                    case "Jakarta Stock Exchange": return "XJKZ";
                    case "Johannesburg Securities Exchange": return "XJSE";
                    case "Kuala Lumpur Stock Exchange": return "XKLS";
                    case "Korea Stock Exchange": return "XKOR";
                    case "XLIL": return "XLIL";
                    case "Euronext Lisboa": return "XLIS";
                    case "London Stock Exchange": return "XLON";
                    case "Luxembourg Stock Exchange": return "XLUX";
                    case "Lyon Börse": return "XLYO";
                    case "Mid America Commodity Exchange": return "XMAC";
                    case "Bolsa de Madrid": return "XMAD";
                    case "Euronext Paris - MATIF": return "XMAT";
                    case "Borsa Italiana S.P.A.": return "XMIL";
                    case "Euronext Paris - MONEP": return "XMON";
                    case "Montreal Exchange": return "XMOO";
                    case "München": return "XMUN";
                    case "Gettex": return "MUND";
                    case "Nantes Börse": return "XNAN";
                    case "NQLX (NASDAQ LIFFE)": return "XNQL";
                    case "New York Stock Exchange": return "XNYS";
                    case "New Zealand Stock Exchange": return "XNZE";
                    case "OM Stockholm Exchange": return "XOME";
                    case "Osaka Securities Exchange": return "XOSE";
                    case "Oslo Borsd": return "XOSL";
                    case "OTC Bulletin Board": return "XOTC";
                    case "Euronext Paris S.A.": return "XPAR";
                    case "Philapelphia Board of Trade": return "XPBT";
                    case "Philapelphia Stock Exchange": return "XPHL";
                    case "Philapelphia Options Exchange": return "XPHO";
                    case "Pacific Stock Exchange INC.": return "XPSE";
                    case "Sapporo Stock Exchange": return "XSAP";
                    case "Singapore Exchange": return "XSES";
                    case "Shenzhen Stock Exchange": return "XSHE";
                    case "Shanghai Stock Exchange": return "XSHG";
                    case "XSSI": return "XSSI";
                    case "XSSE": return "XSSE";
                    case "XSZO": return "XSZO";
                    case "Stuttgart": return "XSTU";
                    case "Swiss Exchange": return "XSWX";
                    case "Tradepoint Financial Networks PLC": return "XTFN";
                    case "Tokyo Stock Exchange": return "XTKS";
                    case "Toronto Stock Exchange": return "XTSE";
                    case "Bolsa de Valencia": return "XVAL";
                    case "Wiener Wertpapierbörse": return "XVIE";
                    case "Warsaw Stock Exchange": return "XWAR";
                    case "Wiener Börse AG": return "XWBO";
                    case "Außerbörslich": return "OTCO";
                    case "Börsenplatz vom ausführenden Institut bestimmt (im Heimatmarkt)": return "FREE";
                    case "Theoretischer Wert": return "THEO";
                    case "Verkäufer": return "VEND";
                    default: return (Bezeichnung.Length > 4 ? Bezeichnung.Substring(0, 4) : Bezeichnung);
                  }
            }
    /// <summary>
    /// Maps a special-condition code to its text. Unknown codes give an empty string, which
    /// GetSonderbedingungenAsCode maps back to an empty string.
    /// </summary>
    public static String GetSonderbedingungen(String sonder)
       {
         switch (sonder)
           { case "ALNO": return "Auftrag als ganzes ausführen";
             case "CARE": return "Interessewahren";
             case "ICEB": return "Stückweise Kauf bzw. Verkauf";
             case "XBST": return "Best order";
             case "NOHE": return "Kassa (Not held)";
             case "FIKI": return G_STR_FIKI;
             default    : return "";
            }
       }
     /// <summary>
     /// Inverse of GetSonderbedingungen. The FIKI case uses the shared constant so both directions
     /// stay in step.
     /// </summary>
     public static String GetSonderbedingungenAsCode(String sonder)
       {
         switch (sonder)
            { case "Auftrag als ganzes ausführen": return "ALNO";
              case "Interessewahren"             : return "CARE";
              case "Stückweise Kauf bzw. Verkauf": return "ICEB";
              case "Best order"                  : return "XBST";
              case "Kassa (Not held)"            : return "NOHE";
              case G_STR_FIKI                    : return "FIKI";
              default                            : return "";
            }
        }
    /// <summary>
    /// Maps a validity code to one of the G_STR texts. Unknown codes, including null, give an empty
    /// string.
    /// </summary>
    public static String GetGueltigkeitAsString(String guelt)
     {
       switch (guelt)
            {case "GDAY": return G_STR_GDAY;
             case "GTMO": return G_STR_GTMO;
             case "GTCA": return G_STR_GTCA;
             case "GTHD": return G_STR_GTHD;
             case "OPEN": return G_STR_OPEN;
             case "CLOS": return G_STR_CLOS;
             case "FIKI": return G_STR_FIKI;
             case "IOCA": return G_STR_IOCA;
             default : return "";
            }
      }

    /// <summary>
    /// The case labels must be compile-time constants, which is why the G_STR values are declared
    /// const and not static readonly.
    /// </summary>
    public static String GetGueltigkeitAsCode(String guelt)
    {
        switch (guelt)
        {
            case G_STR_GDAY: return "GDAY";
            case G_STR_GTMO: return "GTMO";
            case G_STR_GTCA: return "GTCA";
            case G_STR_GTHD: return "GTHD";
            case G_STR_OPEN: return "OPEN";
            case G_STR_CLOS: return "CLOS";
            case G_STR_FIKI: return "FIKI";
            case G_STR_IOCA: return "IOCA";
            default: return "";
        }
    }
    /// <summary>
    /// Maps a holding qualifier code to German text. Unlike the exchange lookup, an unknown code
    /// gives an empty string, so the printed line stays blank.
    /// </summary>
    public static String GetQualifierAsText(String Qualifier)
          {switch (Qualifier)
             {case "BLOK": return "Blockiert"; 
              case "BORR": return "Geliehen";
              case "COLI": return "Sicherheit in";
              case "COLO": return "Sicherheit aus";
              case "LOAN": return "Ausgeliehen";
              case "NOMI": return "In Namen eines Treuhändlers";
              case "PECA": return "Schwebende Corporate Action";
              case "PEND": return "Schwebende Lieferung";
              case "PENR": return "Schwebende Eingang";
              case "REGO": return "Herausgegeben zur Registrierung";
              case "RSTR": return "Eingeschränkt";
              case "SPOS": return "Außerbörsliche Position";
              case "TAVI": return "Insgesamt verfügbar";
              case "TRAN": return "In Übertragung";
              default: return "";
             }
          }

    /// <summary>
    /// Only the first case uses a named constant; the literals 1 to 11 match the DEPOT_STATUS
    /// values declared above. Any value outside 0 to 11 gives an empty string.
    /// </summary>
    public static String GetStatusAsText(Int32 status)
              {switch (status)
              {case DEPOT_STATUS_NICHT_VER: return "Nicht verfügbar";
               case 1: return "Auftrag zur Ausführung vorgemerkt";
               case 2: return "Auftrag zur Ausführung angenommen";
               case 3: return "Auftrag abgelehnt";
               case 4: return "Orderänderung vorgemerkt";
               case 5: return "Orderstreichung vorgemerkt";
               case 6: return "Order ausgeführt";
               case 7: return "Order teilausgeführt";
               case 8: return "Order abgerechnet";
               case 9: return "Order gemäß Kundenwunsch gestrichen";
               case 10: return "Order gemäß Usancen gestrichen";
               case 11: return "Order abgelaufen";
               default: return "";
              }}
    /// <summary>
    /// Texts for the availability code "0" or "1". Other codes are returned as they are.
    /// </summary>
    public static String GetCodeAsText(String Code)
     {
       switch (Code)
       {
         case "0": return "Nicht verfügbar (gesperrt)";
         case "1": return "Verfügbar (nicht gesperrt)";
         default: return Code;
       }
     }
    /// <summary>
    /// Stores an order record in Aufträge, identified by Kennung HKWPO with the mt502 text in Memo.
    /// With Edit the row with that ID is rewritten. Otherwise a new row is appended to the ID 0
    /// query's record set with the next free ID. Returns false after showing an error box if
    /// anything throws.
    /// </summary>
    public static Boolean HKWPO(String mt502, Boolean Edit, Int32 ID, MibelixMT502 Order)
            { String sQry = Edit ? "select * from Aufträge where ID = " + ID.ToString() : "select * from Aufträge where ID = 0";
              String name = "";
              try
              { using (RecordSet rs = new RecordSet(sQry, User.Db))
                { if (!Edit)
                    { rs.AddNew();
                      // The new ID is the highest existing Aufträge ID plus one, taken from
                      // FindLastID.
                      rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    }
                  // Both new and edited records get the same status,
                  // DEPOT_STATUS_STREICHUNG_VORGEMERKT.
                  rs.SetLong("status", DEPOT_STATUS_STREICHUNG_VORGEMERKT);
                  rs.SetLong("KontoID", User.AktivKontoId);
                  rs.SetValue("Memo", mt502);
                  rs.SetValue("Kennung", "HKWPO");
                  rs.SetValue("Betrag", Order.Anzahl);
                  rs.SetValue("EmpfKonto", Order.Geldzahlung.Nummer);
                  rs.SetValue("EmpfBLZ", Order.Geldzahlung.BLZ);
                  rs.SetValue("Vwz", Order.Geldzahlung.Unterkonto);
                  // The unit is Stk when the order counts units, and EUR for every other quantity
                  // type.
                  if (Order.AnzahlTyp == "UNIT")
                      rs.SetValue(DEP_COL_WAH, "Stk");
                  else
                      rs.SetValue(DEP_COL_WAH, "EUR");

                  // The name is the WKN, or the ISIN when WKN is empty, followed by " : " and the
                  // security name when one is set. For example, WKN W1 with name N gives "W1 : N".
                  if (Order.WKN != "") name = Order.WKN;
                  else                 name = Order.ISIN;
                  if (Order.WPName != "") name = name + " : " + Order.WPName;
                  rs.SetValue(DEP_COL_NAM, name);

                  rs.SetValue("BankLand", "");

                  // Date and time are stored in the HBCI string forms returned by TodayHbci and
                  // NowHbci.
                  rs.SetValue("Datum", MibelixProcs.TodayHbci());
                  rs.SetValue("Zeit", MibelixProcs.NowHbci());

                  rs.Update();
                }
              }
              catch (Exception ex)
              { System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex, "Order Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return false; 
               }
            return true;
            }


    /// <summary>
    /// Creates a new Aufträge record with Kennung HKWPS from the DepotOrder row with this ID,
    /// carrying over OrderID, quantity, AuftragsID, unit and name. Nothing is written when the row
    /// doesn't exist, and exceptions are not caught here.
    /// </summary>
    public static void HKWPSAuftragErstellen(Int32 ID)
      {
        using (RecordSet rs = new RecordSet("select * from Depotorder where ID = " + ID.ToString(), User.Db))
        { rs.MoveFirst();
          if (!rs.EOF)
          { using (RecordSet zrs = new RecordSet("select * from Aufträge where ID = 0", User.Db))
              { zrs.AddNew();
                 // Same next-free-ID rule and status as in HKWPO.
                 zrs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                zrs.SetLong("status", DEPOT_STATUS_STREICHUNG_VORGEMERKT);
                zrs.SetLong("KontoID", User.AktivKontoId);
                zrs.SetValue("Memo", rs.GetValue("OrderID"));
                zrs.SetValue("Kennung", "HKWPS");
                zrs.SetValue("Betrag", rs.GetValue("menge"));
                zrs.SetValue("Vwz", rs.GetValue("AuftragsID"));
                // Quantities in UNIT become Stk. Anything else is stored as %, whereas HKWPO uses
                // EUR in that case.
                if (rs.GetValue("Waehrung") == "UNIT") zrs.SetValue(DEP_COL_WAH, "Stk");
                else zrs.SetValue(DEP_COL_WAH, "%");
                // Unlike HKWPO, WKN and security name are always joined with a bare colon, even
                // when either is empty.
                zrs.SetValue(DEP_COL_NAM, rs.GetValue("wkn") + ":" + rs.GetValue("wpname"));

                zrs.SetValue("BankLand", "");

                zrs.SetValue("Datum", MibelixProcs.TodayHbci());
                zrs.SetValue("Zeit", MibelixProcs.NowHbci());

                zrs.Update();
              }
           }
        }
      }

    /// <summary>
    /// Recomputes an account's balance as the sum of its Depot rows' Saldo. It writes the balance
    /// into the Konten row with 3 decimals and the current HBCI date and time, updates the
    /// in-memory account, and refreshes the UmsatzGrid page.
    /// </summary>
    public static void AktualisiereDepotKontoSaldo(Int32 KontoID = 0)
       {
        Double Saldo = 0;
        // 0 is the default and means the active account.
        if (KontoID == 0 ) KontoID = User.AktivKontoId;
        using (RecordSet rs = new RecordSet("select * from Depot where KontoID = " + KontoID.ToString(), User.Db))
          { rs.MoveFirst();
            while (!rs.EOF)
             { Saldo = Saldo + BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_SDO));
               rs.MoveNext();
             }
          }
        using (RecordSet rs = new RecordSet("select * from Konten where ID = " + KontoID.ToString(), User.Db))
        { rs.MoveFirst();
          if (!rs.EOF)
          { rs.SetValue(clsDepot.DEP_COL_SDO, CBetrag2StrDepot(Saldo,3));
            rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
            rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
            rs.Update();
          }
        }
        // The in-memory account list is updated for the account that was totalled above. An
        // inactive account is not in that list; FillKonten reads its balance from Konten.
        KontoDaten kto = User.Konten.ItemByID(KontoID);
        if (kto != null)
        { kto.Saldo = MibelixProcs.FormatBetragOut(Saldo);
          kto.SaldoStand = MibelixProcs.ConvHbci2DateString(MibelixProcs.TodayHbci());
          kto.SaldoZeit = MibelixProcs.ConvHbci2Time(MibelixProcs.NowHbci()).ToString("HH:mm");
        }
        // The page refresh runs last so it shows the balance just stored.
        clsPages.Refresh(BralaLia.mibelixPages.UmsatzGrid);
      }

    /// <summary>
    /// Reverses a removed DepotOrder (id) on the Depot row delID. The Depot row is used only when
    /// its WKN, or its ISIN when wkn is empty, equals the order's identifier. anz is the order's
    /// quantity and menge its money amount. The new quantity and value are written back, or the row
    /// is deleted after the user confirms when the quantity would drop to zero.
    /// </summary>
    public static void AktualisiereOfflineDepotNachEntfern(Int32 delID, String wkn, String isin, Int32 id, Double menge, Double anz)
       {
        String Art = wkn == "" ? isin : wkn;
        String firstArt = "";
        Boolean WKN = wkn == "" ? false : true;

        Double AktuelleAnzahl = 0.0;
        Double Anzahl = 0.0;
        Double ZukuenftigeAnzahl = 0;
        Double ZukuenftigeSumme = 0;

        Boolean Buy = false;

        // Kurs holds the position's current value: the stored Saldo for EUR rows, and quantity
        // times Kurspreis otherwise.
        Double Kurs = 0;
        Double originalMenge = 0;//-> Stückpreis
        Double Kaufpreis = 0;
        Double Kaufkurs = 0;
       

        using (RecordSet rs = new RecordSet("Select * from DepotOrder where ID = " + id.ToString(), User.Db))
           { rs.MoveFirst();
             if (!rs.EOF)
             { Buy = rs.GetBool("Kauf");
                using (RecordSet srs = new RecordSet("Select * from Depot where ID = " + delID.ToString(), User.Db))
                { srs.MoveFirst();
                  if (!srs.EOF)
                    { firstArt = WKN ? srs.GetValue("wkn") : srs.GetValue("isin");
                      if (firstArt == Art)
                        { Anzahl = BetragWertDepot(srs.GetValue(DEP_COL_ANZ));
                          if (srs.GetValue("Waehrung")=="EUR")
                              Kurs = BetragWertDepot(srs.GetValue(DEP_COL_SDO));
                          else
                              Kurs = Anzahl * BetragWertDepot(srs.GetValue(DEP_COL_PRS));
                           // Undoing a buy takes the order's quantity and amount off the position.
                           // For example, 10 pieces worth 500, less an order of 4 for 200, leaves
                           // 6 worth 300. For non-EUR rows the value is forced to 0 when no pieces
                           // remain.
                           if (rs.GetBool("Kauf"))
                             { AktuelleAnzahl = Anzahl - anz;
                               if (srs.GetValue("Waehrung")=="EUR")
                                    ZukuenftigeSumme = Kurs - menge;
                               else
                                  {  if (AktuelleAnzahl == 0)
                                        ZukuenftigeSumme = 0;
                                       else
                                        ZukuenftigeSumme = Kurs - menge;
                                   }

                             }
                          else
                             { AktuelleAnzahl = Anzahl + anz;
                               if (srs.GetValue("Waehrung")=="EUR")
                                  ZukuenftigeSumme = Kurs + menge;
                              else
                                 ZukuenftigeSumme += BetragWertDepot(srs.GetValue(DEP_COL_SDO)) + menge;
                               }
                        }
                    }
                }
              }
            // AktuelleAnzahl also stays 0.0 when the order or depot row isn't found or the
            // identifier differs, so those cases reach this question too. Answering No leaves the
            // Depot row untouched.
            if (AktuelleAnzahl <= 0.0)
            { if (System.Windows.MessageBox.Show("Damit ist der Bestand für '" + firstArt + "' auf NULL. Möchten Sie der Bestand auch löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                   User.Db.Execute("DELETE FROM Depot WHERE ID=" + delID.ToString());
               else
                  return;
            }
         else
         { using (RecordSet drs = new RecordSet("Select * from Depot where ID = " + delID.ToString(), User.Db))
             { drs.MoveFirst();
               if (!drs.EOF)
                { Anzahl = BetragWertDepot(drs.GetValue(DEP_COL_ANZ));
                  // Quantity and value are written first. AktuelleAnzahl is reused for the order's
                  // quantity a few lines below, so this order of steps matters.
                  drs.SetValue(DEP_COL_ANZ, clsDepot.CBetrag2StrDepot(AktuelleAnzahl, clsDepot.mNachkommastellen));
                  drs.SetValue(DEP_COL_SDO, clsDepot.CBetrag2StrDepot(ZukuenftigeSumme, clsDepot.mNachkommastellen));
                  // For percent-quoted rows the price per 100 nominal is derived from value and
                  // quantity. For example, 4900 / 5000 * 100 = 98.
                  if (drs.GetValue("Waehrung") == "%")
                       drs.SetValue(DEP_COL_PRS, clsDepot.CBetrag2StrDepot(ZukuenftigeSumme / AktuelleAnzahl*100, clsDepot.mNachkommastellen));

                  // After undoing a buy on a per-piece row, the average purchase price is
                  // recomputed without the removed pieces. For example, 10 pieces averaging 45,
                  // less 4 pieces bought at 200 / 4 = 50 each, give (450 - 200) / 6 = 41.67.
                  if (Buy == true && drs.GetValue("Waehrung")!="%")
                     { originalMenge = menge / anz;
                       Kaufpreis = BetragWertDepot(drs.GetValue("Kaufpreis"));
                       AktuelleAnzahl = anz;
                              Kaufkurs = ((Kaufpreis * Anzahl) - (originalMenge * AktuelleAnzahl)) / (Anzahl - AktuelleAnzahl);

                       drs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(Kaufkurs, clsDepot.mNachkommastellen));
                     }

                  drs.Update();
                }
             }
          }
        }
      }


    /* In der Depot-Tabelle kann es mehrere Einträge für die selbe Aktie geben.
      * Da der Kursdienst nicht für jeden Eintrag Aktualisierungen liefert,
      * wird für jede Aktie nur die letzte Meldung angenommen
      * und damit aktualisiert.*/
    public static void UpdateKurswertDieseAktie(Int32 ID, clsAktie cls)
       { if (cls.KursCount < 1)
            return;

           Double tempBetrag = 0;
           Double Betrag = 0;

           Int32 _KursDatum=0;

           String _Kursdatum = "";
            
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot where ID = " + ID.ToString(), User.Db))
               { rs.MoveFirst();
                 if (!rs.EOF)
                     { _KursDatum = rs.GetLong("KursDatum");
                       _Kursdatum = cls.Kurs(cls.KursCount-1).Datum;
                       String kp = rs.GetValue("kurspreis");

                          //wenn die Meldung neuer ist, wird sie angenommen. Sonst nicht.
                       if (Convert.ToInt32(_Kursdatum) >= _KursDatum || string.IsNullOrEmpty(kp))
                        {  rs.SetValue("kurspreis", cls.Kurs(cls.KursCount-1).Kurs.Replace(".", ","));
                           rs.SetValue("KursDatum", cls.Kurs(cls.KursCount-1).Datum);
                           tempBetrag = MibelixProcs.BetragWert(rs.GetValue(clsDepot.DEP_COL_ANZ));
                           // The new Saldo is quantity times the new price. For a percent quote it
                           // is divided by 100, so 5000 at 98.5 gives 4925.
                           Betrag = tempBetrag * BetragWertDepot(cls.Kurs(cls.KursCount-1).Kurs.Replace(".", ","));
                           //Kurs wird in Performancestatistik mit 100 angegeben und nicht als normalen Wert
                           if (rs.GetValue("KursWaehrung")=="%")
                              Betrag = Betrag / 100;
                           rs.SetValue(clsDepot.DEP_COL_SDO, clsDepot.CBetrag2StrDepot(Betrag, clsDepot.mNachkommastellen));
                           rs.Update();
                        }
                    }
                } 
      }

    /// <summary>
    /// Replaces an old security name with a new one in every DepotOrder row of every account. The
    /// match is exact and case-sensitive, and Update runs once after the walk.
    /// </summary>
    public static void UpdateDepotOrderBezeichnung(String name_old, String name_new)
      { using (RecordSet rs = new RecordSet("select* from DepotOrder", User.Db))
        { rs.MoveFirst();
          while (rs.EOF == false)
              { if (rs.GetValue("wpName") == name_old)
                   { rs.SetValue("wpName", name_new);

                   }
                rs.MoveNext();
              }
              rs.Update();
        }
      }
    /// <summary>
    /// Same walk as UpdateDepotOrderBezeichnung, applied to the wkn field.
    /// </summary>
    public static void UpdateDepotOrderWKN(String wkn_old, String wkn_new)
      { using (RecordSet rs = new RecordSet("select* from DepotOrder", User.Db))
        { rs.MoveFirst();
          while (rs.EOF == false)
              { if (rs.GetValue("wkn") == wkn_old)
                   { rs.SetValue("wkn", wkn_new);

                   }
                rs.MoveNext();
              }
              rs.Update();
        }
      }
    /// <summary>
    /// Same walk as UpdateDepotOrderBezeichnung, applied to the isin field.
    /// </summary>
    public static void UpdateDepotOrderISIN(String isin_old, String isin_new)
      { using (RecordSet rs = new RecordSet("select* from DepotOrder", User.Db))
        { rs.MoveFirst();
          while (rs.EOF == false)
              { if (rs.GetValue("isin") == isin_old)
                   { rs.SetValue("isin", isin_new);

                   }
                rs.MoveNext();
              }
              rs.Update();
        }
      }
    /// <summary>
    /// Appends an empty Depot position for the account, with quantity, Saldo and prices at "0" and
    /// the account's currency as both holding and quote currency. Any exception is shown in a
    /// message box and nothing is returned to the caller.
    /// </summary>
    public static void SetNewDepotEntry(String WKN, String ISIN, String Name, Int32 KontoID)
      {try
        {
        using (RecordSet rs = new RecordSet("Select * from Depot", User.Db))
        {
            rs.AddNew();
            rs.SetLong("Typ", 0);
            rs.SetLong("Nr", 1);
            // Same next-free-ID rule as the order records, based on the Depot table.
            rs.SetLong("ID", clsDb.FindLastID("Depot") + 1);
            rs.SetLong("KontoID", KontoID);
            rs.SetValue(DEP_COL_ANZ, "0");
            rs.SetValue(DEP_COL_SDO, "0");
            rs.SetValue("Waehrung", User.Konten.ItemByID(KontoID).KontoWährung);
            rs.SetValue("kurspreis", "0");
            rs.SetValue("Kaufpreis", "0");
            rs.SetValue("wkn", WKN);
            rs.SetValue("isin", ISIN);
            rs.SetValue("wpName", Name);
            rs.SetValue("KursWaehrung", User.Konten.ItemByID(KontoID).KontoWährung);
            rs.SetValue("KursZeit", "0");
            rs.SetValue("KursBoerse", "0");
            rs.SetValue("WPArt", "");
            rs.SetValue(clsDepot.DEP_COL_KDT, MibelixProcs.NowHbci());
            rs.SetValue("KursDatum", MibelixProcs.NowHbci());
            rs.SetLong("Code", 0);
            rs.SetValue("Qualifier", "");
            // An EUR/EUR pair with rate 1 means that, if RechneDifferenz divides by this rate, the
            // value stays the same.
            rs.SetValue("xchgWaehrung1", "EUR");
            rs.SetValue("xchgWaehrung2", "EUR");
            rs.SetValue("xchgKurs", "1");

            rs.Update();
        }
        }
    catch(Exception ex)
          {System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "SetNewDepotEntry", MessageBoxButton.OK, MessageBoxImage.Error); }
      }

    public static Boolean UpdateDepotbestand = false;
    /// <summary>
    /// Running total for the print, reset by DruckDetails, increased by TableAddCellDetails and
    /// printed by DruckAnschlussDetails.
    /// </summary>
    private static double mBetrag = 0.0;
    /// <summary>
    /// Number of decimals used when Depot quantities, Saldo and prices are written back as strings.
    /// </summary>
    public static int mNachkommastellen = 6;

        /// <summary>
        /// Returns true when a key press should be treated as handled, which blocks it, for a text
        /// box whose current length is len.
        /// </summary>
        public static bool CheckIsHandled(int len, int MaxLen, Key key)
        {

            switch (key)
            {

                // Back, Tab and Delete always pass, even when the text is already too long, so the
                // user can still shorten it or leave the field.
                case  Key.Back:
                case  Key.Tab:
                case Key.Delete:
                    {
                        return false;
                    }

                default:
                    {
                        // Length is tested before the key type, and only a length above MaxLen
                        // blocks. With MaxLen 6, a digit is still accepted at length 6 and blocked
                        // at length 7.
                        if (len > MaxLen)
                        {
                            return true;
                        }

                        // Digits and letters pass. Every other key, such as space or punctuation,
                        // is blocked.
                        if (IsNumberKey(key) || IsAlphaKey(key))
                        {
                            return false;
                        }

                        return true;


                    }

            }

        }

        /// <summary>
        /// Accepts the top-row digit keys and the numeric keypad digits. This relies on each range
        /// being contiguous in the Key enumeration; shift state is not looked at.
        /// </summary>
        public static Boolean IsNumberKey(Key inKey)
        {

            if (((inKey < Key.D0) || (inKey > Key.D9)))
            {
                if (((inKey < Key.NumPad0) || (inKey > Key.NumPad9)))
                {
                    return false;
                }
            }

            return true;

        }
        /// <summary>
        /// Treats Back, Tab and Delete as allowed keys, and otherwise accepts A to Z via the
        /// contiguous Key range, without regard to case.
        /// </summary>
        public static Boolean IsAlphaKey(Key inKey)
        {
            switch (inKey)
            {
                case Key.Back:
                case Key.Tab:
                case Key.Delete:
                    {
                        return true;
                    }
            }

            if (((inKey < Key.A) ||
                        (inKey > Key.Z)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether a key may be typed into an amount box: digits limited to three after the
        /// comma, at most one comma, and the editing keys.
        /// </summary>
        public static Boolean IsBetragKey(Key inKey, MibelixTextBox tb)
        {
            if (IsNumberKey(inKey))
            {
                // selLen is the text length once the selected part is replaced, so a selected
                // digit can be overtyped even when the limit is reached.
                int selLen = tb.Text.Length - tb.SelectedText.Length;

                // A digit is refused once three digits follow the comma. For example, "1,234" has
                // its comma at 1 = 5 - 4. Without a comma IndexOf gives -1, which equals selLen -
                // 4 only when selLen is 3, so that case is excluded to keep "123" accepting
                // digits.
                if (tb.Text.IndexOf(",") == selLen - 4 && selLen !=3)
                    return false;

                return true;
            }
            switch (inKey)
            {
                case Key.Back:
                case Key.Tab:
                case Key.Delete:
                    {
                        return true;
                    }
            }

            // The main-keyboard comma and the keypad decimal key both count as a comma, and are
            // accepted only while the text has none.
            if (inKey == Key.OemComma || inKey ==  Key.Decimal)
            {
                if (tb.Text.IndexOf(",") < 0)
                    return true;
            }
            return false;
        }

  }

}
