// Ersatz (Stub) für die Auftragsklassen des nicht erhältlichen Galvira-Kerns: EbicsOrder mit den
// Auftragsarten (HPB, HKD, HTD, HPD-frei über OrderType, PTK, HAC, AZV, STA, VMK, C52, C53, HVZ, HVU, HVT,
// HVE, HVS), EbicsReturnCode, EbicsStandardOrderParams, EbicsHVPickOrderParams, EbicsDateRange; nur die
// von 018 (MibelixNet) aufgerufenen Member. Die Antwortdaten (OrderData) werden wirklich ausgewertet
// (XML der EBICS-Antworten nach lokalen Namen, ZIP der CAMT-Dateien); gefüllt würden sie vom Transport.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace Galvira.EBICS
   {

   #region Rückmeldungen

   /// <summary>Ein EBICS-Returncode (6 Ziffern; 00 = OK, 01 = Hinweis, 03 = Warnung, 06/09 = Fehler).</summary>
   public class EbicsReturnCode
   {
   // Symbolische Namen nach der EBICS-Spezifikation (technisch/fachlich) mit eigenem deutschem Text.
   static readonly Dictionary<string, string[]> _dictCodes = new Dictionary<string, string[]>
      {
      { "000000", new[] { "EBICS_OK", "OK" } },
      { "011000", new[] { "EBICS_DOWNLOAD_POSTPROCESS_DONE", "Nachbearbeitung des Downloads erfolgt" } },
      { "011001", new[] { "EBICS_DOWNLOAD_POSTPROCESS_SKIPPED", "Nachbearbeitung des Downloads übersprungen" } },
      { "031001", new[] { "EBICS_ORDER_PARAMS_IGNORED", "Auftragsparameter ignoriert" } },
      { "061001", new[] { "EBICS_AUTHENTICATION_FAILED", "Authentifikation fehlgeschlagen" } },
      { "061002", new[] { "EBICS_INVALID_REQUEST", "Ungültige Anfrage" } },
      { "061099", new[] { "EBICS_INTERNAL_ERROR", "Interner Fehler" } },
      { "090003", new[] { "EBICS_AUTHORISATION_ORDER_TYPE_FAILED", "Keine Berechtigung für diese Auftragsart" } },
      { "090004", new[] { "EBICS_INVALID_ORDER_DATA_FORMAT", "Ungültiges Format der Auftragsdaten" } },
      { "090005", new[] { "EBICS_NO_DOWNLOAD_DATA_AVAILABLE", "Keine Download-Daten verfügbar" } },
      { "091002", new[] { "EBICS_INVALID_USER_OR_USER_STATE", "Teilnehmer unbekannt oder nicht freigeschaltet" } },
      { "091003", new[] { "EBICS_USER_UNKNOWN", "Teilnehmer unbekannt" } },
      { "091004", new[] { "EBICS_INVALID_USER_STATE", "Teilnehmer nicht freigeschaltet" } },
      { "091005", new[] { "EBICS_INVALID_ORDER_TYPE", "Ungültige Auftragsart" } },
      { "091006", new[] { "EBICS_UNSUPPORTED_ORDER_TYPE", "Auftragsart nicht unterstützt" } },
      { "091008", new[] { "EBICS_BANK_PUBKEY_UPDATE_REQUIRED", "Bankschlüssel müssen aktualisiert werden" } },
      { "091010", new[] { "EBICS_INVALID_XML", "Ungültiges XML" } },
      { "091011", new[] { "EBICS_INVALID_HOST_ID", "Ungültige Host-ID" } },
      { "091112", new[] { "EBICS_INVALID_ORDER_PARAMS", "Ungültige Auftragsparameter" } },
      { "091114", new[] { "EBICS_ORDERID_UNKNOWN", "Auftragsnummer unbekannt" } },
      { "091116", new[] { "EBICS_PROCESSING_ERROR", "Verarbeitungsfehler" } },
      { "091301", new[] { "EBICS_SIGNATURE_VERIFICATION_FAILED", "Prüfung der Unterschrift fehlgeschlagen" } },
      };

   public EbicsReturnCode(string sReturnCode, string sReportText)
      {
      ReturnCode = sReturnCode ?? throw new ArgumentNullException(nameof(sReturnCode));
      ReportText = sReportText;
      }

   public string ReturnCode { get; }

   /// <summary>Text der Bank; null, wenn die Bank keinen mitgeschickt hat.</summary>
   public string ReportText { get; }

   public bool OK => ReturnCode == "000000";

   /// <summary>OK, Hinweis oder Warnung (Klassen 00, 01, 03).</summary>
   public bool Success => ReturnCode.StartsWith("00") || ReturnCode.StartsWith("01") || ReturnCode.StartsWith("03");

   public static string GetSymbolicName(string sReturnCode, bool bBusiness)
      {
      string[] asCode;
      return sReturnCode != null && _dictCodes.TryGetValue(sReturnCode, out asCode) ? asCode[0] : "EBICS_UNKNOWN_" + sReturnCode;
      }

   public static string GetReportText(string sSymbolicName, bool bBusiness)
      {
      foreach (string[] asCode in _dictCodes.Values)
         {
         if (asCode[0] == sSymbolicName)
            { return asCode[1]; }
         }
      return (bBusiness ? "Unbekannter fachlicher Returncode " : "Unbekannter technischer Returncode ") + sSymbolicName;
      }

   public override string ToString()
      {
      return ReturnCode + " " + (ReportText ?? GetReportText(GetSymbolicName(ReturnCode, false), false));
      }
   }

   #endregion

   #region Parameter

   public class EbicsDateRange
   {
   public EbicsDateRange(DateTime tsStart, DateTime tsEnd)
      {
      if (tsEnd < tsStart)
         { throw new ArgumentException("EbicsDateRange: Ende vor Beginn", nameof(tsEnd)); }

      DateRangeStart = tsStart.Date;
      DateRangeEnd = tsEnd.Date;
      }

   public DateTime DateRangeStart { get; }
   public DateTime DateRangeEnd { get; }
   }

   public abstract class EbicsOrderParams
   {
   }

   public class EbicsStandardOrderParams : EbicsOrderParams
   {
   public EbicsDateRange DateRange { get; set; }
   }

   /// <summary>Parameter der VEU-Aufträge, die einen Auftrag auswählen (HVE, HVS, HVD).</summary>
   public class EbicsHVPickOrderParams : EbicsOrderParams
   {
   public EbicsHVPickOrderParams(string sElementName)
      {
      ElementName = sElementName;
      }

   public string ElementName { get; }
   public string OrderID { get; set; }
   public string OrderType { get; set; }
   }

   #endregion

   #region Auftrag

   public class EbicsOrder
   {
   public string OrderType { get; set; }
   public bool Upload { get; set; }
   public string OrderAttribute { get; set; }
   public EbicsOrderParams OrderParams { get; set; }

   /// <summary>Upload: die zu sendenden Daten; Download: die empfangenen Daten (null ohne Antwort).</summary>
   public EbicsDataBuffer OrderData { get; set; }

   public EbicsReturnCode TechnicalReturnCode { get; internal set; }
   public EbicsReturnCode BusinessReturnCode { get; internal set; }
   public string TransactionTraceText { get; internal set; }

   /// <summary>Technisch und (falls vorhanden) fachlich erfolgreich.</summary>
   public bool Success => TechnicalReturnCode != null && TechnicalReturnCode.Success && (BusinessReturnCode == null || BusinessReturnCode.Success);

   protected EbicsOrder(string sOrderType, bool bUpload)
      {
      OrderType = sOrderType;
      Upload = bUpload;
      OrderAttribute = bUpload ? "OZHNN" : "DZHNN";
      }

   public EbicsOrder()
      {
      }

   protected XmlDocument GetOrderDataXml()
      {
      return OrderData == null || OrderData.Length == 0 ? null : EbicsUtil.DataToXml(OrderData);
      }

   internal static IEnumerable<XmlElement> Elements(XmlNode xmlParent, string sLocalName)
      {
      return xmlParent.SelectNodes("descendant::*[local-name()='" + sLocalName + "']").Cast<XmlElement>();
      }

   internal static string Text(XmlNode xmlParent, string sLocalName)
      {
      XmlElement xmlElement = Elements(xmlParent, sLocalName).FirstOrDefault();
      return xmlElement?.InnerText.Trim();
      }
   }

   public class EbicsOrderHPB : EbicsOrder
   {
   public EbicsOrderHPB() : base("HPB", false) { }

   public EbicsPubKeyInfo AuthenticationPubKeyInfo => _GetKey("AuthenticationPubKeyInfo");
   public EbicsPubKeyInfo EncryptionPubKeyInfo => _GetKey("EncryptionPubKeyInfo");

   EbicsPubKeyInfo _GetKey(string sElement)
      {
      XmlDocument xmlData = GetOrderDataXml();
      XmlElement xmlKey = xmlData == null ? null : Elements(xmlData, sElement).FirstOrDefault();
      return xmlKey == null ? null : EbicsPubKeyInfo.FromXml(xmlKey);
      }
   }

   public class EbicsHKDResponseOrderData
   {
   public List<string> AccountInfos { get; } = new List<string>();
   }

   /// <summary>Kunden- und Teilnehmerdaten (HKD); ResponseOrderData ist null ohne Antwortdaten.</summary>
   public class EbicsOrderHKD : EbicsOrder
   {
   public EbicsOrderHKD() : base("HKD", false) { }

   /// <summary>Die Konten der Antwort (je AccountInfo dessen ID).</summary>
   public EbicsHKDResponseOrderData ResponseOrderData
      {
      get
         {
         XmlDocument xmlData = GetOrderDataXml();
         if (xmlData == null)
            { return null; }

         var aData = new EbicsHKDResponseOrderData();
         foreach (XmlElement xmlAccount in Elements(xmlData, "AccountInfo"))
            { aData.AccountInfos.Add(xmlAccount.GetAttribute("ID")); }

         return aData;
         }
      }
   }

   public class EbicsOrderHTD : EbicsOrder
   {
   public EbicsOrderHTD() : base("HTD", false) { }
   }

   public class EbicsOrderSTA : EbicsOrder
   {
   public EbicsOrderSTA() : base("STA", false) { }
   }

   public class EbicsOrderVMK : EbicsOrder
   {
   public EbicsOrderVMK() : base("VMK", false) { }
   }

   public class EbicsOrderAZV : EbicsOrder
   {
   public EbicsOrderAZV(byte[] abData) : base("AZV", true)
      {
      OrderData = new EbicsDataBuffer(abData);
      OrderParams = new EbicsStandardOrderParams();
      }
   }

   public class EbicsOrderCamtDocument
   {
   public EbicsOrderCamtDocument(string sFileName, byte[] abFileData)
      {
      FileName = sFileName;
      FileData = abFileData;
      }

   public string FileName { get; }
   public byte[] FileData { get; }
   }

   /// <summary>CAMT-Download: die Antwort ist ein ZIP mit je einer CAMT-Datei, ohne ZIP eine einzige Datei.</summary>
   public abstract class EbicsOrderCamt : EbicsOrder
   {
   protected EbicsOrderCamt(string sOrderType) : base(sOrderType, false) { }

   public IEnumerable<EbicsOrderCamtDocument> CamtDocuments
      {
      get
         {
         var lstDocuments = new List<EbicsOrderCamtDocument>();
         if (OrderData == null || OrderData.Length == 0)
            { return lstDocuments; }

         if (OrderData.Length < 4 || OrderData[0] != 0x50 || OrderData[1] != 0x4B)
            {
            lstDocuments.Add(new EbicsOrderCamtDocument(OrderType + ".xml", OrderData.Bytes));
            return lstDocuments;
            }

         using (var aArchive = new ZipArchive(OrderData.OpenRead(), ZipArchiveMode.Read))
            {
            foreach (ZipArchiveEntry aEntry in aArchive.Entries)
               {
               using (Stream aStream = aEntry.Open())
               using (var aTarget = new MemoryStream())
                  {
                  aStream.CopyTo(aTarget);
                  lstDocuments.Add(new EbicsOrderCamtDocument(aEntry.FullName, aTarget.ToArray()));
                  }
               }
            }

         return lstDocuments;
         }
      }
   }

   public class EbicsOrderC52 : EbicsOrderCamt
   {
   public EbicsOrderC52() : base("C52") { }
   }

   public class EbicsOrderC53 : EbicsOrderCamt
   {
   public EbicsOrderC53() : base("C53") { }
   }

   #endregion

   #region Protokolle

   public abstract class EbicsOrderProtocol : EbicsOrder
   {
   protected EbicsOrderProtocol(string sOrderType, DateTime tsFrom, DateTime tsTo) : base(sOrderType, false)
      {
      OrderParams = new EbicsStandardOrderParams { DateRange = new EbicsDateRange(tsFrom, tsTo) };
      }

   /// <summary>Die Einträge des Protokolls aus OrderData (leer ohne Antwortdaten).</summary>
   public EbicsProtocolEntries ProtocolEntries
      {
      get
         {
         var aEntries = new EbicsProtocolEntries();
         if (OrderData != null && OrderData.Length > 0)
            { FillEntries(aEntries); }

         return aEntries;
         }
      }

   protected abstract void FillEntries(EbicsProtocolEntries aEntries);
   }

   /// <summary>Kundenprotokoll als Text (PTK): eine Zeile je Eintrag, "TT.MM.JJJJ HH:MM:SS Auftragsart Text".</summary>
   public class EbicsOrderPTK : EbicsOrderProtocol
   {
   public EbicsOrderPTK(DateTime tsFrom, DateTime tsTo) : base("PTK", tsFrom, tsTo) { }

   protected override void FillEntries(EbicsProtocolEntries aEntries)
      {
      foreach (string sLine in OrderData.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
         {
         string[] asParts = sLine.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
         DateTime tsEntry;
         if (asParts.Length < 4 || !DateTime.TryParseExact(asParts[0] + " " + asParts[1], "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out tsEntry))
            { continue; }

         aEntries.Add(new EbicsProtocolEntry { TimeStamp = tsEntry, OrderType = asParts[2], OrderText = asParts[2], Text = asParts[3], ResultText = asParts[3], ResultCode = -1 });
         }
      }
   }

   /// <summary>Kundenprotokoll im XML-Format (HAC, pain.002): ein Eintrag je OrgnlPmtInfAndSts.</summary>
   public class EbicsOrderHAC : EbicsOrderProtocol
   {
   public EbicsOrderHAC(DateTime tsFrom, DateTime tsTo) : base("HAC", tsFrom, tsTo) { }

   protected override void FillEntries(EbicsProtocolEntries aEntries)
      {
      XmlDocument xmlData = GetOrderDataXml();
      foreach (XmlElement xmlStatus in Elements(xmlData, "OrgnlPmtInfAndSts"))
         {
         var aEntry = new EbicsProtocolEntry { ResultCode = -1, ExternalReasonCode = Text(xmlStatus, "Cd") };
         foreach (XmlElement xmlInfo in Elements(xmlStatus, "AddtlInf"))
            {
            string sInfo = xmlInfo.InnerText.Trim();
            int nColon = sInfo.IndexOf(':');
            string sKey = nColon > 0 ? sInfo.Substring(0, nColon).Trim() : "";
            string sValue = nColon > 0 ? sInfo.Substring(nColon + 1).Trim() : sInfo;
            if (sKey == "ORDER_HAC_ACTION" || sInfo.StartsWith("ORDER_HAC_"))
               { aEntry.ActionText = sInfo; }
            else if (sKey.EndsWith("Auftragsart") || sKey.EndsWith("Order type") || sKey == "OrderType")
               { aEntry.OrderType = sValue; aEntry.OrderText = sValue; }
            else if (aEntry.Text == null)
               { aEntry.Text = sInfo; }
            else
               { aEntry.ActionDescription = (aEntry.ActionDescription == null ? "" : aEntry.ActionDescription + " ") + sInfo; }
            }

         string sTime = Text(xmlStatus, "CreDtTm") ?? Text(xmlData, "CreDtTm");
         DateTime tsEntry;
         if (sTime != null && DateTime.TryParse(sTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out tsEntry))
            { aEntry.TimeStamp = tsEntry; }

         aEntry.ResultText = aEntry.ExternalReasonCode;
         aEntries.Add(aEntry);
         }
      }
   }

   public class EbicsProtocolEntry
   {
   public DateTime TimeStamp { get; set; }
   public string OrderType { get; set; }
   public string OrderText { get; set; }
   public string ResultText { get; set; }
   public string ActionText { get; set; }
   public string ActionDescription { get; set; }
   public string Text { get; set; }
   public string DisplayFile { get; set; }

   /// <summary>Numerischer Ergebniscode (PTK); -1, wenn er aus ActionText/ExternalReasonCode folgt (HAC).</summary>
   public int ResultCode { get; set; }

   public string ExternalReasonCode { get; set; }
   }

   public class EbicsProtocolEntries : List<EbicsProtocolEntry>
   {
   }

   #endregion
   }
