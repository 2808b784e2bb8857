// Ersatz (Stub) für die VEU-Aufträge des nicht erhältlichen Galvira-Kerns (verteilte elektronische
// Unterschrift): EbicsOrderHVZ, EbicsOrderHVU, EbicsOrderHVT, EbicsOrderHVE, EbicsOrderHVS, EbicsOrderDetails,
// EbicsOrderInfo, EbicsHVTResponseOrderData; nur die von 018 (MibelixNet) aufgerufenen Member.
// ProcessResponseOrderData liest die XML-Antwort (OrderDetails bzw. OrderInfo nach lokalen Namen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Galvira.EBICS
   {

   public class EbicsOriginatorInfo
   {
   public string Name { get; set; }
   public DateTime Timestamp { get; set; }
   }

   /// <summary>Ein Auftrag, der auf Unterschriften wartet.</summary>
   public class EbicsOrderDetails
   {
   public string OrderType { get; set; }
   public string OrderID { get; set; }
   public int TotalOrders { get; set; }
   public decimal TotalAmount { get; set; }
   public DateTime ScheduledDate { get; set; }
   public EbicsOriginatorInfo OriginatorInfo { get; set; } = new EbicsOriginatorInfo();

   /// <summary>Stand der Unterschriften, z.B. "1 von 2 Unterschriften".</summary>
   public string SigningInfo { get; set; }

   internal static EbicsOrderDetails FromXml(XmlElement xmlDetails)
      {
      var aDetails = new EbicsOrderDetails
         {
         OrderType = EbicsOrder.Text(xmlDetails, "AdminOrderType") ?? EbicsOrder.Text(xmlDetails, "OrderType"),
         OrderID = EbicsOrder.Text(xmlDetails, "OrderID")
         };

      int nTotal;
      if (int.TryParse(EbicsOrder.Text(xmlDetails, "TotalOrders"), out nTotal))
         { aDetails.TotalOrders = nTotal; }

      decimal dAmount;
      if (decimal.TryParse(EbicsOrder.Text(xmlDetails, "TotalAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out dAmount))
         { aDetails.TotalAmount = dAmount; }

      DateTime tsDate;
      string sDate = EbicsOrder.Text(xmlDetails, "ExecutionDate") ?? EbicsOrder.Text(xmlDetails, "RequestedExecutionDate");
      if (sDate != null && DateTime.TryParse(sDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out tsDate))
         { aDetails.ScheduledDate = tsDate; }

      XmlElement xmlOriginator = EbicsOrder.Elements(xmlDetails, "OriginatorInfo").FirstOrDefault();
      if (xmlOriginator != null)
         {
         aDetails.OriginatorInfo.Name = EbicsOrder.Text(xmlOriginator, "Name");
         if (DateTime.TryParse(EbicsOrder.Text(xmlOriginator, "Timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out tsDate))
            { aDetails.OriginatorInfo.Timestamp = tsDate; }
         }

      XmlElement xmlSigning = EbicsOrder.Elements(xmlDetails, "SigningInfo").FirstOrDefault();
      if (xmlSigning != null)
         { aDetails.SigningInfo = xmlSigning.GetAttribute("NumSigDone") + " von " + xmlSigning.GetAttribute("NumSigRequired") + " Unterschriften"; }

      return aDetails;
      }

   public override string ToString()
      {
      return OrderType + " " + OrderID + ": " + TotalOrders + " Aufträge, " + TotalAmount.ToString(CultureInfo.InvariantCulture) + ", " + SigningInfo;
      }
   }

   /// <summary>Ein Einzelauftrag eines VEU-Auftrags (HVT).</summary>
   public class EbicsOrderInfo
   {
   public string AccountNumber { get; set; }
   public string BankCode { get; set; }
   public string Amount { get; set; }
   public string Description { get; set; }

   public override string ToString()
      {
      return AccountNumber + " / " + BankCode + ": " + Amount + " " + Description;
      }
   }

   public class EbicsHVTResponseOrderData
   {
   public EbicsOrderInfo[] OrderInfos { get; internal set; } = new EbicsOrderInfo[0];
   }

   public abstract class EbicsOrderHVList : EbicsOrder
   {
   protected EbicsOrderHVList(string sOrderType) : base(sOrderType, false) { }

   public EbicsOrderDetails[] ResponseOrderDetails { get; private set; } = new EbicsOrderDetails[0];

   public void ProcessResponseOrderData(EbicsVersion eVersion)
      {
      XmlDocument xmlData = GetOrderDataXml();
      ResponseOrderDetails = xmlData == null ? new EbicsOrderDetails[0] :
         Elements(xmlData, "OrderDetails").Select(EbicsOrderDetails.FromXml).ToArray();
      }
   }

   public class EbicsOrderHVZ : EbicsOrderHVList
   {
   public EbicsOrderHVZ() : base("HVZ") { }
   }

   public class EbicsOrderHVU : EbicsOrderHVList
   {
   public EbicsOrderHVU() : base("HVU") { }
   }

   public class EbicsOrderHVT : EbicsOrder
   {
   public EbicsOrderHVT() : base("HVT", false) { }

   public EbicsHVTResponseOrderData ResponseOrderData { get; private set; }

   public void ProcessResponseOrderData(EbicsVersion eVersion)
      {
      var lstInfos = new List<EbicsOrderInfo>();
      XmlDocument xmlData = GetOrderDataXml();
      if (xmlData != null)
         {
         foreach (XmlElement xmlInfo in Elements(xmlData, "OrderInfo"))
            {
            lstInfos.Add(new EbicsOrderInfo
               {
               AccountNumber = Text(xmlInfo, "AccountNumber"),
               BankCode = Text(xmlInfo, "BankCode"),
               Amount = Text(xmlInfo, "Amount"),
               Description = Text(xmlInfo, "Description")
               });
            }
         }
      ResponseOrderData = new EbicsHVTResponseOrderData { OrderInfos = lstInfos.ToArray() };
      }
   }

   /// <summary>HVE (Unterschrift) bzw. HVS (Storno) zu einem wartenden Auftrag.</summary>
   public abstract class EbicsOrderHVPick : EbicsOrder
   {
   protected EbicsOrderHVPick(string sOrderType) : base(sOrderType, true) { }

   public void SetOrderParams(EbicsContact aContact, EbicsOrderDetails aDetails)
      {
      if (aDetails == null)
         { throw new ArgumentNullException(nameof(aDetails)); }

      OrderParams = new EbicsHVPickOrderParams(OrderType + "OrderParams")
         {
         OrderID = aDetails.OrderID,
         OrderType = aDetails.OrderType
         };
      }
   }

   public class EbicsOrderHVE : EbicsOrderHVPick
   {
   public EbicsOrderHVE() : base("HVE") { }
   }

   public class EbicsOrderHVS : EbicsOrderHVPick
   {
   public EbicsOrderHVS() : base("HVS") { }
   }

   }
