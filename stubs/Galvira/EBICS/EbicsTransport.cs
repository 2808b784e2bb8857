// Ersatz (Stub) für Galvira.EBICS.EbicsTransaction, EbicsTransport und EbicsTransportWin32 aus dem nicht
// erhältlichen Galvira-Kern; nur die von 018 (MibelixNet) aufgerufenen Member.
// Der EBICS-Bankserver ist hier nicht zu haben: der Transport ist ein schlichter Ersatz, der jeden Auftrag
// mit dem technischen Returncode 061099 und dem Text "EBICS-Transport nicht verfügbar" beantwortet; es
// kommen keine Antwortdaten (OrderData bleibt bei Downloads null).
using System;
using System.Text;

namespace Galvira.EBICS
   {

   public class EbicsTransport
   {
   public const string NOT_AVAILABLE = "EBICS-Transport nicht verfügbar (kein EBICS-Bankserver in diesem Ersatz des Galvira-Kerns)";

   /// <summary>Führt eine Transaktion aus; Rückgabe, Returncodes und Antwortdaten stehen danach im Auftrag.</summary>
   internal virtual EbicsErrorClass Execute(EbicsTransaction aTransaction, StringBuilder sbTrace)
      {
      EbicsOrder aOrder = aTransaction.Order;
      sbTrace.AppendLine("Host " + aTransaction.Contact.HostID + " (" + aTransaction.Contact.HostURL + ")");
      sbTrace.AppendLine(NOT_AVAILABLE);

      if (!aOrder.Upload)
         { aOrder.OrderData = null; }

      aOrder.TechnicalReturnCode = new EbicsReturnCode("061099", NOT_AVAILABLE);
      aOrder.BusinessReturnCode = null;
      return EbicsErrorClass.Error;
      }
   }

   public class EbicsTransportWin32 : EbicsTransport
   {
   }

   public class EbicsTransaction
   {
   readonly StringBuilder _sbTrace = new StringBuilder();

   public EbicsTransaction(EbicsContact aContact, EbicsOrder aOrder, EbicsSecurityOperations aSecurityOperations)
      {
      Contact = aContact ?? throw new ArgumentNullException(nameof(aContact));
      Order = aOrder ?? throw new ArgumentNullException(nameof(aOrder));
      SecurityOperations = aSecurityOperations ?? throw new ArgumentNullException(nameof(aSecurityOperations));
      }

   internal EbicsContact Contact { get; }
   internal EbicsOrder Order { get; }
   internal EbicsSecurityOperations SecurityOperations { get; }

   public string Product { get; set; }
   public string ProductInstituteID { get; set; }

   public string TraceText => _sbTrace.ToString();

   public EbicsErrorClass Execute(EbicsTransport aTransport)
      {
      if (aTransport == null)
         { throw new ArgumentNullException(nameof(aTransport)); }

      if (Order.Upload && Order.OrderData == null)
         { throw new InvalidOperationException("EbicsTransaction::Execute: Upload ohne Auftragsdaten"); }

      _sbTrace.AppendLine(DateTime.Now.ToString("s") + " " + Order.OrderType + " " + Order.OrderAttribute + (Order.Upload ? " Upload" : " Download") +
         ", Produkt " + Product + ", Teilnehmer " + Contact.PartnerID + "/" + Contact.UserID);
      EbicsErrorClass eResult = aTransport.Execute(this, _sbTrace);
      Order.TransactionTraceText = TraceText;
      return eResult;
      }
   }

   }
