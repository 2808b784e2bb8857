// Ersatz (Stub) für Galvira.EBICS.EbicsPubKeyInfo aus dem nicht erhältlichen Galvira-Kern; nur die von
// 018 (MibelixNet) aufgerufenen Member. Ein öffentlicher RSA-Schlüssel (Modulus, Exponent); gespeichert
// als ASCII-Text im XML-Aufbau der EBICS-Schlüsselelemente (PubKeyValue/RSAKeyValue), so dass derselbe
// Leser die Bankschlüssel aus einer HPB-Antwort nimmt.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Galvira.EBICS
   {

   public class EbicsPubKeyInfo
   {
   const string XMLDSIG = "http://www.w3.org/2000/09/xmldsig#";

   public byte[] Modulus { get; private set; }
   public byte[] Exponent { get; private set; }

   public int ModulusBitLength
      {
      get
         {
         if (Modulus == null)
            { return 0; }

         int nStart = 0;
         while (nStart < Modulus.Length && Modulus[nStart] == 0)
            { nStart++; }

         if (nStart == Modulus.Length)
            { return 0; }

         int nBits = (Modulus.Length - nStart - 1) * 8;
         for (int nFirst = Modulus[nStart]; nFirst != 0; nFirst >>= 1)
            { nBits++; }

         return nBits;
         }
      }

   internal static EbicsPubKeyInfo FromParameters(RSAParameters aParameters)
      {
      return new EbicsPubKeyInfo { Modulus = aParameters.Modulus, Exponent = aParameters.Exponent };
      }

   /// <summary>Liest Modulus und Exponent aus dem ersten Vorkommen unterhalb von xmlParent (Namensraum egal).</summary>
   internal static EbicsPubKeyInfo FromXml(XmlNode xmlParent)
      {
      XmlNode xmlModulus = _FindLocal(xmlParent, "Modulus");
      XmlNode xmlExponent = _FindLocal(xmlParent, "Exponent");
      if (xmlModulus == null || xmlExponent == null)
         { return null; }

      return new EbicsPubKeyInfo
         {
         Modulus = Convert.FromBase64String(xmlModulus.InnerText.Trim()),
         Exponent = Convert.FromBase64String(xmlExponent.InnerText.Trim())
         };
      }

   public void Load(Stream aStream, EbicsVersion eVersion)
      {
      var xmlDocument = new XmlDocument();
      xmlDocument.Load(aStream);
      EbicsPubKeyInfo aKey = FromXml(xmlDocument.DocumentElement);
      if (aKey == null)
         { throw new InvalidDataException("EbicsPubKeyInfo::Load: kein RSA-Schlüssel"); }

      Modulus = aKey.Modulus;
      Exponent = aKey.Exponent;
      }

   public void Save(Stream aStream, EbicsVersion eVersion)
      {
      if (Modulus == null || Exponent == null)
         { throw new InvalidOperationException("EbicsPubKeyInfo::Save: kein Schlüssel"); }

      string sXml = "<PubKeyValue xmlns:ds=\"" + XMLDSIG + "\"><ds:RSAKeyValue><ds:Modulus>" + Convert.ToBase64String(Modulus) +
         "</ds:Modulus><ds:Exponent>" + Convert.ToBase64String(Exponent) + "</ds:Exponent></ds:RSAKeyValue></PubKeyValue>";
      byte[] abXml = Encoding.ASCII.GetBytes(sXml);
      aStream.Write(abXml, 0, abXml.Length);
      }

   /// <summary>Hashwert nach EBICS: SHA-256 über "Exponent Modulus" in Hex (klein, ohne führende Nullen).</summary>
   internal byte[] GetHash()
      {
      string sText = _ToHex(Exponent) + " " + _ToHex(Modulus);
      using (var aSha = SHA256.Create())
         { return aSha.ComputeHash(Encoding.ASCII.GetBytes(sText)); }
      }

   static string _ToHex(byte[] abValue)
      {
      string sHex = BitConverter.ToString(abValue).Replace("-", "").ToLowerInvariant().TrimStart('0');
      return sHex.Length == 0 ? "0" : sHex;
      }

   static XmlNode _FindLocal(XmlNode xmlParent, string sLocalName)
      {
      foreach (XmlNode xmlChild in xmlParent.ChildNodes)
         {
         if (xmlChild.NodeType != XmlNodeType.Element)
            { continue; }

         if (xmlChild.LocalName == sLocalName)
            { return xmlChild; }

         XmlNode xmlFound = _FindLocal(xmlChild, sLocalName);
         if (xmlFound != null)
            { return xmlFound; }
         }

      return null;
      }
   }

   }
