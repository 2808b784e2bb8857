// Ersatz (Stub) für Galvira.EBICS.EbicsDataBuffer und EbicsUtil aus dem nicht erhältlichen Galvira-Kern;
// nur die von 018 (MibelixNet) aufgerufenen Member. Ein Puffer hält Auftragsdaten als Bytes; der
// Konstruktor mit Text nimmt Base64 (so wie ToBase64 es in BankDaten.GVs schreibt).
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Galvira.EBICS
   {

   public class EbicsDataBuffer
   {
   readonly byte[] _abData;

   public EbicsDataBuffer(byte[] abData)
      {
      if (abData == null)
         { throw new ArgumentNullException(nameof(abData)); }

      _abData = abData;
      }

   /// <param name="sBase64">Base64-Text, wie ihn ToBase64 liefert.</param>
   public EbicsDataBuffer(string sBase64)
   : this(Convert.FromBase64String(sBase64 ?? throw new ArgumentNullException(nameof(sBase64))))
      {
      }

   public int Length => _abData.Length;

   public byte this[int nIndex] => _abData[nIndex];

   public byte[] Bytes => _abData;

   public Stream OpenRead()
      {
      return new MemoryStream(_abData, false);
      }

   public string ToBase64()
      {
      return Convert.ToBase64String(_abData);
      }

   public string ToHex()
      {
      return BitConverter.ToString(_abData).Replace("-", "");
      }

   /// <summary>Der Inhalt als Text: UTF-8, wenn die Bytes gültiges UTF-8 sind, sonst ISO-8859-1
   /// (MT940 der Banken).</summary>
   public override string ToString()
      {
      try
         {
         return new UTF8Encoding(false, true).GetString(_abData);
         }
      catch (DecoderFallbackException)
         {
         return Encoding.GetEncoding(28591).GetString(_abData);
         }
      }
   }

   public static class EbicsUtil
   {
   public static XmlDocument DataToXml(EbicsDataBuffer aData)
      {
      if (aData == null)
         { throw new ArgumentNullException(nameof(aData)); }

      var xmlDocument = new XmlDocument();
      using (Stream aStream = aData.OpenRead())
         { xmlDocument.Load(aStream); }

      return xmlDocument;
      }
   }

   }
