// Ersatz (Stub) für Galvira.EBICS.EbicsVersion, EbicsVersionConverter, EbicsSecurityCode und EbicsErrorClass
// aus dem nicht erhältlichen Galvira-Kern; nur die von 018 (MibelixNet) aufgerufenen Member.
// Die Zahlwerte stehen in der Datenbank (BankDaten.HBCIVersion, Port, KeyLen, BankLand): EbicsSecurityCode
// ist daher ein Bitfeld, Signatur (A00x) im untersten Byte, Authentifikation (X00x) im zweiten,
// Verschlüsselung (E00x) im dritten, so wie die Aufrufer 2/4, 512 und 131072 prüfen.
using System;

namespace Galvira.EBICS
   {

   public enum EbicsVersion
   {
   H002 = 2,
   H003 = 3,
   H004 = 4,
   H005 = 5
   }

   [Flags]
   public enum EbicsSecurityCode
   {
   None = 0,
   X509_A004 = 0x000001,
   X509_A005 = 0x000002,
   X509_A006 = 0x000004,
   X509_X001 = 0x000100,
   X509_X002 = 0x000200,
   X509_E001 = 0x010000,
   X509_E002 = 0x020000
   }

   public enum EbicsErrorClass
   {
   Unspecified,
   None,
   Info,
   Warning,
   Error,
   Fatal
   }

   public static class EbicsVersionConverter
   {
   /// <summary>Die EBICS-Versionsnummer der Protokollversion, z.B. H005 -> "3.0".</summary>
   public static string GetVersionNumber(EbicsVersion eVersion)
      {
      switch (eVersion)
         {
         case EbicsVersion.H002: return "2.3";
         case EbicsVersion.H003: return "2.4";
         case EbicsVersion.H004: return "2.5";
         case EbicsVersion.H005: return "3.0";
         }
      throw new ArgumentOutOfRangeException(nameof(eVersion));
      }

   public static string ToString(EbicsVersion eVersion)
      {
      if (!Enum.IsDefined(typeof(EbicsVersion), eVersion))
         { throw new ArgumentOutOfRangeException(nameof(eVersion)); }

      return eVersion.ToString();
      }

   /// <summary>XML-Namensraum der Protokollversion.</summary>
   public static string GetEbicsNamespace(EbicsVersion eVersion)
      {
      switch (eVersion)
         {
         case EbicsVersion.H002: return "http://www.ebics.org/H002";
         case EbicsVersion.H003: return "http://www.ebics.org/H003";
         case EbicsVersion.H004: return "urn:org:ebics:H004";
         case EbicsVersion.H005: return "urn:org:ebics:H005";
         }
      throw new ArgumentOutOfRangeException(nameof(eVersion));
      }
   }

   }
