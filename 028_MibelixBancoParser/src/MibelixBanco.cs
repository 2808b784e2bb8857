/*
 * Builds and reads SEPA credit-transfer messages in the ISO 20022 pain.001.001.09 XML format,
 * around one MibelixDTAZVDaten record held in mAuftrag. GenerateXML reads that record and builds a
 * document with a group header, one payment-information block for the debtor and one transaction
 * for the creditor. It returns the document as a compact string with a declaration in front. Parse
 * goes the other way: it loads the string into sepaDoc, goes on only when the first PmtMtd is TRF,
 * and walks the elements to fill the same record. The namespace field xNS is shared state that
 * each direction sets before its helpers use it.
 */
using System.Xml;
using System.Xml.Linq;
using ext = System.Xml.Xsl;
using System.Collections.Generic;
using System;
using System.Linq;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.Parser
{
    #region HKAUP-Klasse
    /// <summary>
    /// Klasse zur Erzeugung und Zerlegung von XML-Dateien (ISO 20022 pain.001.001.09) für SEPA-Überweisungen. (18/09/17: leicht generalisiert für andere Anwendungen (nicht nur für HBCI)
    /// </summary>
    public class MibelixHKAUP
    {
      /// <summary>
      /// XML Schema instance namespace; the generator uses it both for the xsi prefix declaration
      /// and for the schemaLocation attribute on the root.
      /// </summary>
      private const string SEPA_XML_SCHEMA = "http://www.w3.org/2001/XMLSchema-instance";
      /// <summary>
      /// Prepended by getXMLHKAUP because XDocument.ToString() leaves out the XML declaration even
      /// when the document has one.
      /// </summary>
      private const string SEPA_DECLARATION = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

      #region Private Felder
      /// <summary>
      /// The single transfer record: generation only reads it, parsing writes into it, and Init
      /// replaces it with a fresh empty instance.
      /// </summary>
      private MibelixDTAZVDaten mAuftrag;

      /// <summary>
      /// Namespace for every element the generator creates; getXMLHKAUP sets it before calling the
      /// header, debtor and payment helpers, and parsing overwrites it with the root's namespace.
      /// </summary>
      private XNamespace xNS;
      /// <summary>
      /// Holds the last parsed or generated document; ParseUeberweisung walks this field rather
      /// than its string argument, so Parse must load it first.
      /// </summary>
      private XDocument sepaDoc;

      #endregion

      #region Konstruktoren
      /// <summary>
      /// Initialisiert die Klasse
      /// </summary>
      public MibelixHKAUP()
      {
        Init();
      }
      ///<summary>
      /// Initialisiert die Klasse und befüllt den Datensatz
      ///</summary>
      ///<param name="daten">MibelixDTAZVDaten Datenstruktur</param>
      public MibelixHKAUP(MibelixDTAZVDaten daten)
      {
        // Init runs first because it would otherwise overwrite the passed record with an empty
        // one.
        Init();
        mAuftrag = daten;
      }

      /// <summary>
      /// Initialisiert die Klasse und erstellt das doc intern
      /// </summary>
      /// <param name="sXML"></param>
      public MibelixHKAUP(string sXML)
      {
        Init();
        // The return value is ignored, so a string that fails to parse still leaves a record,
        // partly filled or empty.
        Parse(sXML);
        // The raw input is stored on the record even when Parse returned false.
        mAuftrag.DTAZVString = sXML;
      }
      #endregion

      #region Interne Initialisierung
      private void Init()
      {
        mAuftrag = new MibelixDTAZVDaten();

        sepaDoc = new XDocument();

        Logger.CheckIfLog(false);

      }
      #endregion

      #region Öffentliche Properties
      /// <summary>
      /// Datensatz für Transaktion
      /// </summary>
      public MibelixDTAZVDaten Auftrag
      {
        get { return mAuftrag; }
        // Replacing the record here changes what the next GenerateXML call writes.
        set { mAuftrag = value; }
      }

      #endregion

      #region Public Methoden

      /// <summary>
      /// Prüft den Text auf gültige SEPA-Zeichen. Wenn Verbose gesetzt ist,
      /// werden die ungültigen Zeichen angezeigt und es wird angeboten, sie zu entfernen.
      /// </summary>
      public bool Check(ref string Text, bool Verbose = false, bool PlatzhalterErlaubt = false)
      {
        // Starts as a copy of the input; CheckSepaString fills it with the version that has the
        // invalid characters removed.
        string Gefiltert = Text;
        string erlaubt = "";

        // When the text passes, it is left as it is and the method returns true without showing
        // anything.
        if (!clsGlobal.CheckSepaString(ref Text, ref Gefiltert, ref erlaubt, PlatzhalterErlaubt))
        {
          if (Verbose)
          {
            // Cuts the last two characters off the list of rejected characters before it is shown;
            // a list shorter than two characters would make Substring throw.
            erlaubt = erlaubt.Substring(0, erlaubt.Length - 2);
            if (System.Windows.MessageBox.Show("Der Text enthält folgende(s) ungültige(s) Zeichen: " + erlaubt + "\r\nMöchten Sie diese Zeichen aus dem Text entfernen?", "SEPA-Text-Prüfung", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
              // Only on a Yes answer is the caller's string replaced through ref, and the result
              // then counts as valid.
              Text = Gefiltert;
              return true;
            }
            else
              return false;
          }
          else
            return false;
        }
        else
          return true;
      }

      /// <summary>
      /// Erzeugt ein XML-Dokument für eine SEPA-Nachricht (pain.001) für Überweisungen
      /// </summary>
      public string GenerateXML()
      {
        return GetXML();
      }

      /// <summary>
      /// Zerlegt die XML-Datei in Datenstrukturen
      /// </summary>
      public bool Parse(string sXML)
      {
        IEnumerable<XElement> allElements;
        try
        {
          sepaDoc = XDocument.Parse(sXML);
          // Matches on the local name, so the check works whatever namespace or prefix the
          // document uses.
          allElements = from p in sepaDoc.Descendants()
                        where p.Name.LocalName == "PmtMtd"
                        select p;
          if (allElements.Count() == 0)
            return false;
          // Only the first PmtMtd found in document order decides; any value other than TRF makes
          // Parse return false.
          if (allElements.ElementAt(0).Value == "TRF")
            return ParseUeberweisung(sXML);
          else
            return false;
        }
        catch (Exception e)
        {
          // A malformed string makes XDocument.Parse throw, so the user sees a message box here
          // and the call returns false.
          System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + e.ToString(), "Parser: HKAUP: ParseXML", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
          return false;
        }
      }

      private bool ParseUeberweisung(string sXML)
      {
        MibelixKonto konto = new MibelixKonto();
        string tmp = "";

        try
        {
          // Descendants runs depth-first in document order, so nested elements are seen after
          // their parents. Cases such as DbtrAgt must come after DbtrAcct, because DbtrAcct
          // replaces konto.
          foreach (XElement item in sepaDoc.Descendants())
          {
            xNS = sepaDoc.Root.Name.Namespace;

            switch (item.Name.LocalName)
            {
              case "NbOfTxs":
                // The first NbOfTxs in document order decides, normally the group header's. A
                // value above 32767 or one that is not a number throws, and the catch below turns
                // that into false.
                int z = Convert.ToInt16(item.Value.ToString());
                if (z == 0)
                  //es ist keine Überweisung
                  return false;
                break;

              case "PmtInf":
                break;
              case "PmtTpInf":
                // Takes the first Cd below the element. Every PmtTpInf in the document is checked,
                // including the one nested inside CdtTrfTxInf, which this generator writes as
                // NURG.
                tmp = GetInnerText(item, "Cd");
                if (tmp != "NURG" &&        // Normale Überweisung
                    tmp != "URGP" &&        // Eilige Überweisung
                    tmp != "SDVA")          // Pünktlichkeitsgewährleistung
                  return false;
                break;
              case "ReqdExctnDt":
                tmp = GetInnerText(item, "Dt");
                if (string.IsNullOrEmpty(tmp))
                  tmp = GetInnerText(item, "DtTm");
                // Dashes are removed before conversion, so "2016-06-15" is passed on as
                // "20160615".
                mAuftrag.AusfDatum = MibelixProcs.ConvHbci2Date(tmp.Replace("-", ""));
                break;
              case "Dbtr":
                // GetInnerText returns the first matching descendant, so these fields stay empty
                // strings when the tag is absent.
                mAuftrag.Auftraggeber.Name = GetInnerText(item, "Nm");
                mAuftrag.Auftraggeber.Strasse = GetInnerText(item, "StrtNm");
                mAuftrag.Auftraggeber.Ort = GetInnerText(item, "TwnNm");
                mAuftrag.Auftraggeber.Land = GetInnerText(item, "Ctry");
                break;
              case "DbtrAcct":
                // Replaces konto with a new object, dropping any Ccy or BIC gathered on the
                // earlier one.
                konto = GetKonto(item);
                break;
              case "DbtrAgt":
                konto.BIC = GetInnerText(item, "BICFI");
                break;
              case "PmtInfId":
                break;
              case "MsgId":
                break;
              case "Ccy":
                // Any Ccy element in the document lands here, including the one inside DbtrAcct,
                // which the loop reaches after GetKonto has already run.
                konto.Waehrung = item.Value.ToString();
                break;
              case "CdtTrfTxInf":
                // The outer loop still goes on into this element's children, so their own cases,
                // such as PmtTpInf, are also checked.
                GetAuftragData(item, mAuftrag);
                break;
            }
          }
          // Reached only when no check returned false and nothing threw; an early return leaves
          // the record's account unchanged.
          mAuftrag.Konto = konto;
        }
        catch
        {
          // Errors inside the walk are not reported; for example, an InstdAmt without a Ccy
          // attribute throws here and the call simply returns false.
          return false;
        }

        return true;
      }

      #region Hilfsmethoden Parsing
      /// <summary>
      /// Returns the whole text value of the first descendant with that local name, searched
      /// depth-first; "" when there is none. The element itself is not tested, only what lies below
      /// it.
      /// </summary>
      private string GetInnerText(XElement element, string sTag)
      {
        string sTmp = "";
        foreach (XElement item in element.Descendants())
        {
          if (item.Name.LocalName == sTag)
          {
            sTmp = item.Value;
            return sTmp;
          }
        }
        return sTmp;
      }

      /// <summary>
      /// Fills the creditor side of the record from one CdtTrfTxInf. Charge and instruction keys
      /// are written to mAuftrag, not to the parameter; the only call passes mAuftrag, so both are
      /// the same object.
      /// </summary>
      private void GetAuftragData(XElement element, MibelixDTAZVDaten auftrag)
      {
        bool blnWeisungsschluessel = false;

        foreach (XElement item in element.Descendants())
        {
          switch (item.Name.LocalName)
          {
            case "InstdAmt":
              // Turns the point into a decimal comma, so "1.05" is stored as "1,05";
              // CreateCurrencyElement reverses this when generating.
              auftrag.Betrag.Wert = item.Value.Replace(".", ",");
              auftrag.Betrag.Waehrung = item.Attribute("Ccy").Value.ToString();
              break;
            case "ChrgBr":
              string tmp = item.Value.ToString();
              // Maps SHAR, DEBT and CRED to "00", "01" and "02", the same codes AddPayment maps
              // back; any other value leaves Entgelt unchanged.
              switch (tmp)
              {
                case "SHAR":
                  mAuftrag.Entgelt = "00";
                  break;
                case "DEBT":
                  mAuftrag.Entgelt = "01";
                  break;
                case "CRED":
                  mAuftrag.Entgelt = "02";
                  break;
              }
              break;
            case "Cdtr":    // Empfänger auswerten
              auftrag.Empfaenger.Name = GetInnerText(item, "Nm");
              auftrag.Empfaenger.Strasse = GetInnerText(item, "StrtNm");
              auftrag.Empfaenger.Ort = GetInnerText(item, "TwnNm");
              auftrag.Empfaenger.Land = GetInnerText(item, "Ctry");
              break;
            case "CdtrAgt":
              auftrag.GegenKonto.BIC = GetInnerText(item, "BICFI");
              auftrag.GegenBank.Name = GetInnerText(item, "Nm");
              auftrag.GegenBank.Strasse = GetInnerText(item, "StrtNm");
              auftrag.GegenBank.Ort = GetInnerText(item, "TwnNm");
              auftrag.GegenBank.Land = GetInnerText(item, "Ctry");
              break;
            case "CdtrAcct":
              auftrag.GegenKonto.IBAN = GetInnerText(item, "IBAN");
              break;
            case "RmtInf":
              // Each RmtInf adds one line to VWZ, holding the text of its first Ustrd or "" when
              // there is none.
              auftrag.VWZ.Add(GetInnerText(item, "Ustrd"));
              break;
            // An InstrForCdtrAgt with CHQB or HOLD is read as key 1, any other one as key 2
            // (PHOB or TELB) with its InstrInf. These are the codes SetWeisungsschluessel writes.
            case "InstrForCdtrAgt": // Weisungsschlüssel
              string tmpWeisung = GetInnerText(item, "Cd");
              if (tmpWeisung == "CHQB" || tmpWeisung == "HOLD")
              {
                if (tmpWeisung == "CHQB")
                  mAuftrag.ZahlungsartCls.Weisungsschluessel1 = "02";
                else if (tmpWeisung == "HOLD")
                  mAuftrag.ZahlungsartCls.Weisungsschluessel1 = "04";
              }
              else
              {
                if (tmpWeisung == "PHOB")
                  mAuftrag.ZahlungsartCls.Weisungsschluessel2 = "09";
                else if (tmpWeisung == "TELB")
                  mAuftrag.ZahlungsartCls.Weisungsschluessel2 = "10";
                // For a code other than PHOB or TELB, key 2 stays as it was, but Zusatz is still
                // overwritten with the InstrInf text, or "" when there is none.
                tmpWeisung = GetInnerText(item, "InstrInf");
                mAuftrag.ZahlungsartCls.Zusatz = tmpWeisung;
              }
              blnWeisungsschluessel = true;
              break;
          }
        }
      }

      /// <summary>
      /// Reads IBAN, Id and Ccy from any depth below DbtrAcct. For
      /// &lt;Id&gt;&lt;IBAN&gt;DE…&lt;/IBAN&gt;&lt;/Id&gt;, the outer Id's text is the IBAN itself,
      /// so Nummer and IBAN both get the same string.
      /// </summary>
      private MibelixKonto GetKonto(XElement element)
      {
        MibelixKonto konto = new MibelixKonto();

        foreach (XElement item in element.Descendants())
        {
          switch (item.Name.LocalName)
          {
            case "IBAN":
              konto.IBAN = item.Value.ToString();
              break;
            case "Id":
              konto.Nummer = item.Value.ToString();
              break;
            case "Ccy":
              konto.Waehrung = item.Value.ToString();
              break;
          }
        }
        return konto;
      }

      #endregion

      #endregion

      #region XML erzeugen (Überweisung)

      private string GetXML()
      {
        return getXMLHKAUP();
      }

      /// <summary>
      /// Builds the document top-down: the control sum first, then the root element, then the group
      /// header and PmtInf inside CstmrCdtTrfInitn, and finally one CdtTrfTxInf per booking under
      /// that PmtInf. Any exception makes it return "".
      /// </summary>
      private string getXMLHKAUP()
      {
        int i;
        // Fixed at one booking, so both loops run once and the control sum equals the single
        // amount.
        int iAnzBuchungen = 1;
        double dCtrlSum = 0;

        try
        {
          for (i = 0; i < iAnzBuchungen; i++)
          {
            dCtrlSum += MibelixProcs.BetragWert(mAuftrag.Betrag.Wert);
          }

          // Rundungsfehler entfernen
          dCtrlSum = Math.Round(dCtrlSum, 2);

          // Must be set before the helpers below run, since each of them prefixes its element
          // names with xNS.
          xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.09");
          XNamespace xmlns = XNamespace.Get(SEPA_XML_SCHEMA);


          // The xmlns attribute makes pain.001.001.09 the default namespace, and the xsi prefix
          // lets schemaLocation name the namespace and its XSD file.
          sepaDoc = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement(xNS + "Document",
            new XAttribute("xmlns", xNS),
                                 //    xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"
            new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
            new XAttribute(xmlns + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09 pain.001.001.09.xsd")
            )
          );
          // The same ID is used as MsgId in the group header and as PmtInfId in the payment block.
          string msgID = GetSEPAMessageID();
          XElement strukt = new XElement(xNS + "CstmrCdtTrfInitn");
          // Adds GrpHdr to strukt before PmtInf, so the header comes first in the output; the
          // returned element is not used here.
          GetSEPAHeader(strukt, msgID, dCtrlSum);
          strukt.Add(AddAuftrageber(msgID, dCtrlSum));
          sepaDoc.Root.Add(strukt);

          // Buchungen einzeln hinzufügen 
          strukt = strukt.Element(xNS + "PmtInf");
          // The payments are added into the PmtInf that AddAuftrageber created, not directly under
          // CstmrCdtTrfInitn.
          for (i = 0; i < iAnzBuchungen; i++)
          {
            strukt.Add(AddPayment(msgID));
          }
        }
        catch
        {
          return "";
        }
        // Whitespace between elements is removed by clsGlobal, and the declaration goes back on
        // its own line in front.
        return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
      }

      /// <summary>
      /// erzeugt eine MessageID aus Präfix, Datum, Uhrzeit und fortlaufender Nummer
      /// </summary>
      /// <returns></returns>
      private string GetSEPAMessageID()
      {
        string @sDefault = "MSGID";
        string date = clsGlobal.FormatDateOut(DateTime.Now.ToShortDateString(), "YYYY-MM-DD");
        string time = DateTime.Now.ToLongTimeString();

        // Joins the prefix, the formatted date, the time as text in the current culture's long
        // format, and the shared sequence on clsGlobal. The sequence is raised before use, so
        // repeated calls differ even within the same second.
        return @sDefault + date + time + ++clsGlobal.SEPAMessageSequence;
      }

      private XElement GetSEPAHeader(XElement xE, string sMSGID, double dCtrlSum, bool bGrpg = true)
      {
        //    <GrpHdr>
        //    <MsgId>MSGID2016-06-15083449641160170</MsgId>
        //    <CreDtTm>2016-06-15T08:34:49.000Z</CreDtTm>
        //    <NbOfTxs>1</NbOfTxs>
        //    <CtrlSum>1,05</CtrlSum>
        //    <InitgPty>
        //    </InitgPty>
        //</GrpHdr>

        xE.Add(new XElement(xNS + "GrpHdr"));
        XElement xGrpHdr = xE.Element(xNS + "GrpHdr");

        if (xGrpHdr != null)
        {
          xGrpHdr.Add(clsGlobal.CreateElement(xNS, "MsgId", sMSGID));
          xGrpHdr.Add(clsGlobal.CreateElement(xNS, "CreDtTm", clsGlobal.GetSEPADate(DateTime.Now) + "T" + clsGlobal.GetSEPATime(DateTime.Now) + ".000Z"));
          xGrpHdr.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", "1"));
          // Whatever comma FormatOut gives is turned into a point, so a German "1,05" is written
          // as "1.05".
          xGrpHdr.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));
          // The initiating party is the debtor's name, SEPA-coded, cut to 70 characters and
          // trimmed.
          xGrpHdr.Add(clsGlobal.CreateElement(xNS, "InitgPty", "Nm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Name, false, 70).Trim()));
        }
        return xGrpHdr;
      }

      private XElement AddAuftrageber(string MsgID, double dCtrlSum)
      {
        XElement xPmtInf = new XElement(xNS + "PmtInf");
        xPmtInf.Add(clsGlobal.CreateElement(xNS, "PmtInfId", MsgID));
        // TRF is the value Parse requires in the first PmtMtd, so this class can read back what it
        // generates.
        xPmtInf.Add(clsGlobal.CreateElement(xNS, "PmtMtd", "TRF"));
        xPmtInf.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "false"));
        xPmtInf.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", "1"));
        xPmtInf.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));

        // A requested date equal to today is written as the fixed date 1999-01-01 instead of
        // today's date; any other date is written as YYYY-MM-DD.
        if (mAuftrag.AusfDatum == DateTime.Today)
          xPmtInf.Add(clsGlobal.CreateElement(xNS, "ReqdExctnDt", "Dt", "1999-01-01"));
        else
          xPmtInf.Add(clsGlobal.CreateElement(xNS, "ReqdExctnDt", "Dt", clsGlobal.FormatDateOut(MibelixProcs.ConvDate2Hbci(mAuftrag.AusfDatum), "YYYY-MM-DD")));

        XElement xDbtr = new XElement(xNS + "Dbtr");
        // PstlAdr is always added, even without a street, because town and country are written
        // every time.
        XElement xStrkt = new XElement(xNS + "PstlAdr");
        // Debitor
        xDbtr.Add(clsGlobal.CreateElement(xNS, "Nm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Name, false, 70).Trim()));
        if (!string.IsNullOrEmpty(mAuftrag.Auftraggeber.Strasse))
          xStrkt.Add(clsGlobal.CreateElement(xNS, "StrtNm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Strasse, false, 70).Trim()));
        xStrkt.Add(clsGlobal.CreateElement(xNS, "TwnNm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Ort, false, 35).Trim()));
        xStrkt.Add(clsGlobal.CreateElement(xNS, "Ctry", mAuftrag.Auftraggeber.Land));
        xDbtr.Add(xStrkt);

        xPmtInf.Add(xDbtr);

        XElement xDbtrAcct = new XElement(xNS + "DbtrAcct");
        if (!string.IsNullOrEmpty(mAuftrag.Konto.IBAN))
        {
          // An IBAN field that fails SepaCheck.IsIBAN is still sent, but as a proprietary Othr/Id
          // instead of an IBAN element.
          if (SepaCheck.IsIBAN(mAuftrag.Konto.IBAN, true))
            xDbtrAcct.Add(clsGlobal.CreateElement(xNS, "Id", "IBAN", mAuftrag.Konto.IBAN));
          else
            xDbtrAcct.Add(clsGlobal.CreateElement(xNS, "Id", "Othr", "Id", mAuftrag.Konto.IBAN));
        }
        else
          xDbtrAcct.Add(clsGlobal.CreateElement(xNS, "Id", "Othr", "Id", mAuftrag.Konto.Nummer));

        // The account currency goes after Id, the same order GetKonto reads it in.
        xDbtrAcct.Add(clsGlobal.CreateElement(xNS, "Ccy", mAuftrag.Konto.Waehrung));
        xPmtInf.Add(xDbtrAcct);

        // Without a debtor BIC, the agent is written as Othr/Id NOTPROVIDED.
        if (!string.IsNullOrEmpty(mAuftrag.Konto.BIC))
          xPmtInf.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "BICFI", mAuftrag.Konto.BIC));
        else
          xPmtInf.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED"));

        return xPmtInf;
      }

      /// <summary>
      /// Children are added in the order PmtId, PmtTpInf, Amt, ChrgBr, CdtrAgt, Cdtr, CdtrAcct,
      /// instruction keys, RmtInf; the element order in the output follows these Add calls.
      /// </summary>
      private XElement AddPayment(string sMSGID)
      {
        XElement x = new XElement(xNS + "CdtTrfTxInf");
        XElement xStrkt = new XElement(xNS + "PstlAdr");

        // EndToEndId is never left out; an empty value becomes NOTPROVIDED.
        if (string.IsNullOrEmpty(mAuftrag.EndToEndID))
          x.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", "NOTPROVIDED"));
        else
          x.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", mAuftrag.EndToEndID));

        // The service level is always NURG, whatever was parsed earlier, so an urgent code read as
        // URGP is not written back.
        x.Add(clsGlobal.CreateElement(xNS, "PmtTpInf", "SvcLvl", "Cd", "NURG"));
      
        x.Add(CreateCurrencyElement(clsGlobal.FormatOut(mAuftrag.Betrag.Wert, 2), mAuftrag.Betrag.Waehrung));

        // An Entgelt other than "00", "01" or "02" leaves out ChrgBr entirely.
        switch (mAuftrag.Entgelt)
        {
          case "00":
            x.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "SHAR"));
            break;
          case "01":
            x.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "DEBT"));
            break;
          case "02":
            x.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "CRED"));
            break;
        }

        #region Bank
        // Length is read without a null check, so a null BIC throws, and getXMLHKAUP then returns
        // "".
        if (mAuftrag.GegenKonto.BIC.Length > 0)
          x.Add(clsGlobal.CreateElement(xNS, "CdtrAgt", "FinInstnId", "BICFI", mAuftrag.GegenKonto.BIC));
        else
        {
          XElement xBank = new XElement(xNS + "CdtrAgt");
          XElement xFinin = new XElement(xNS + "FinInstnId");
          // When no BIC exists, the creditor bank is given by name, up to 140 characters, with an
          // address only when a street is set.
          xFinin.Add(clsGlobal.CreateElement(xNS, "Nm", clsGlobal.GetSEPACoding(mAuftrag.GegenBank.Name, false, 140)));
          // Adresse
          if (!string.IsNullOrEmpty(mAuftrag.GegenBank.Strasse))
          {
            xStrkt = new XElement(xNS + "PstlAdr");
            xStrkt.Add(clsGlobal.CreateElement(xNS, "StrtNm", clsGlobal.GetSEPACoding(mAuftrag.GegenBank.Strasse, false, 70)));
            xStrkt.Add(clsGlobal.CreateElement(xNS, "TwnNm", clsGlobal.GetSEPACoding(mAuftrag.GegenBank.Ort, false, 35)));
            xStrkt.Add(clsGlobal.CreateElement(xNS, "Ctry", mAuftrag.GegenBank.Land));
            xFinin.Add(xStrkt);
          }
          xBank.Add(xFinin);

          x.Add(xBank);
        }
        #endregion

        #region Empfänger
        XElement xValuta = new XElement(xNS + "Cdtr");
        // The creditor name is cut to 140 characters; the address is added only when a street is
        // set, as for the bank above.
        xValuta.Add(clsGlobal.CreateElement(xNS, "Nm", clsGlobal.GetSEPACoding(mAuftrag.Empfaenger.Name, false, 140)));
        // Empfängeradresse
        if (!string.IsNullOrEmpty(mAuftrag.Empfaenger.Strasse))
        {
          xStrkt = new XElement(xNS + "PstlAdr");
          xStrkt.Add(clsGlobal.CreateElement(xNS, "StrtNm", clsGlobal.GetSEPACoding(mAuftrag.Empfaenger.Strasse, false, 70)));
          xStrkt.Add(clsGlobal.CreateElement(xNS, "TwnNm", clsGlobal.GetSEPACoding(mAuftrag.Empfaenger.Ort, false, 35)));
          xStrkt.Add(clsGlobal.CreateElement(xNS, "Ctry", mAuftrag.Empfaenger.Land));
          xValuta.Add(xStrkt);
        }

        x.Add(xValuta);
        #endregion



        // Uses the IBAN when there is one; otherwise the account number goes out as Othr/Id
        // without any IBAN check.
        if (!string.IsNullOrEmpty(mAuftrag.GegenKonto.IBAN))
          x.Add(clsGlobal.CreateElement(xNS, "CdtrAcct", "Id", "IBAN", mAuftrag.GegenKonto.IBAN));
        else
          x.Add(clsGlobal.CreateElement(xNS, "CdtrAcct", "Id", "Othr", "Id", mAuftrag.GegenKonto.Nummer));

        SetWeisungsschluessel(ref x);

        // The remittance text is cut to 140 characters before trimming, and is left out when
        // nothing remains.
        string sVWZ = GetVWZAsString(140).Trim();
        if (sVWZ.Length > 0)
          x.Add(clsGlobal.CreateElement(xNS, "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sVWZ, false, 140)));



        return x;
      }

      private XElement CreateCurrencyElement(string Betrag, string Waehrung)
      {
        // Wraps InstdAmt in Amt with the currency as the Ccy attribute; a comma amount such as
        // "12,50" is written as "12.50".
        XElement xBetrag = new XElement(xNS + "Amt",
            new XElement(xNS + "InstdAmt",
                new XAttribute("Ccy", Waehrung), Betrag.Replace(",", ".")));

        return xBetrag;
      }

      /// <summary>
      /// Writes at most one of CHQB or HOLD, with CHQB first, and then at most one of PHOB or TELB
      /// together with Zusatz. These are the codes GetAuftragData maps back to keys.
      /// </summary>
      private void SetWeisungsschluessel(ref XElement xNew)
      {
        // HasKey(2, …) looks only at keys 1 and 2 for "02" and "04", while the "09" and "10"
        // checks below look at all four keys.
        if (HasKey(2, "02"))
          xNew.Add(clsGlobal.CreateElement(xNS, "InstrForCdtrAgt", "Cd", "CHQB"));
        else if (HasKey(2, "04"))
          xNew.Add(clsGlobal.CreateElement(xNS, "InstrForCdtrAgt", "Cd", "HOLD"));

        if (HasKey(4, "09"))
        {
          // Fügt einen X-Knoten ein, der wie folgt aussehen soll:
          //<InstrForCdtrAgt>" +
          //  "<Cd>PHOB</Cd>" +                                       // oder TELB (nächste Zeile)
          //  "<InstrInf>Zusatz</InstrInf>" +
          //"</InstrForCdtrAgt>";
          XElement xAgent = new XElement(xNS + "InstrForCdtrAgt");
          xAgent.Add(clsGlobal.CreateElement(xNS, "Cd", "PHOB"));
          xAgent.Add(clsGlobal.CreateElement(xNS, "InstrInf", mAuftrag.ZahlungsartCls.Zusatz));
          xNew.Add(xAgent);
        }
        else if (HasKey(4, "10"))
        {
          XElement xAgent = new XElement(xNS + "InstrForCdtrAgt");
          xAgent.Add(clsGlobal.CreateElement(xNS, "Cd", "TELB"));
          xAgent.Add(clsGlobal.CreateElement(xNS, "InstrInf", mAuftrag.ZahlungsartCls.Zusatz));
          xNew.Add(xAgent);
        }
      }

      /// <summary>
      /// Compares key with Weisungsschluessel1 up to Weisungsschluessel{bis} in order and stops at
      /// the first match. For example, HasKey(2, "04") checks keys 1 and 2 only; bis 0 or less
      /// returns false, and values above 4 add no further checks.
      /// </summary>
      private bool HasKey(int bis, string key)
      {
        for (int i = 0; i < bis; i++)
        {
          switch (i)
          {
            case 0:
              if (mAuftrag.ZahlungsartCls.Weisungsschluessel1 == key)
                return true;
              break;
            case 1:
              if (mAuftrag.ZahlungsartCls.Weisungsschluessel2 == key)
                return true;
              break;
            case 2:
              if (mAuftrag.ZahlungsartCls.Weisungsschluessel3 == key)
                return true;
              break;
            case 3:
              if (mAuftrag.ZahlungsartCls.Weisungsschluessel4 == key)
                return true;
              break;
          }
        }
        return false;
      }

      /// <summary>
      /// Cuts VWZ.AsString to at most iMaxLength characters; a 150-character text with iMaxLength
      /// 140 keeps the first 140.
      /// </summary>
      private string GetVWZAsString(int iMaxLength)
      {
        string tmpText = mAuftrag.VWZ.AsString;
        if (tmpText.Length > iMaxLength)
          tmpText = tmpText.Substring(0, iMaxLength);
        return tmpText;
      }

      #endregion

  }
  #endregion HKAUP-Klasse

  /// <summary>
  /// Account data used for the debtor account and for the creditor account.
  /// </summary>
  public class MibelixKonto
  {
    /// <summary>Bits der Spalte Flags der Tabelle Konten.</summary>
    public enum konto_Flags
    {
      /// <summary>Gesetzt: keine Prüfung/Markierung unbekannter Lastschriften.</summary>
      Lastschrift = 0x0008
    }

    /// <summary>
    /// Every string except Name starts as "", so callers can test Length or compare without a null
    /// check; Name stays null.
    /// </summary>
    public MibelixKonto()
    {
      ID = 0;
      Nummer = "";
      BankCode = "";
      IBAN = "";
      BIC = "";
      Waehrung = "";
      Unterkonto = "";
    }

    public int ID { get; set; }
    public string Nummer { get; set; }
    public string Name { get; set; }
    public string BankCode { get; set; }
    /// <summary>Bankleitzahl; andere Schreibweise von BankCode.</summary>
    public string BLZ { get { return BankCode; } set { BankCode = value; } }
    public string IBAN { get; set; }
    public string BIC { get; set; }
    public string Waehrung { get; set; }
    public string Unterkonto { get; set; }
  }
}
