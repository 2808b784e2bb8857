// Ersatz (Stub) für Galvira.Interweb.UrlQueryParams aus dem nicht erhältlichen Galvira-Kern;
// nur die von 055_GalviraEBICS aufgerufenen Member: Name/Wert-Paare in Reihenfolge, als
// URL-Query bzw. Formulardaten geschrieben (name=wert&..., beide Teile URL-kodiert).
using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Interweb
   {

   public class UrlQueryParams
   {
   readonly List<KeyValuePair<string, string>> _lstParams = new List<KeyValuePair<string, string>>();

   public int Count { get { return _lstParams.Count; } }

   public void Add(string sName, string sValue)
      {
      if (sName == null)
         { throw new ArgumentNullException(nameof(sName)); }

      _lstParams.Add(new KeyValuePair<string, string>(sName, sValue));
      }

   public override string ToString()
      {
      var sb = new StringBuilder();
      foreach (var aParam in _lstParams)
         {
         if (sb.Length > 0)
            { sb.Append('&'); }

         sb.Append(Uri.EscapeDataString(aParam.Key)).Append('=').Append(Uri.EscapeDataString(aParam.Value ?? ""));
         }

      return sb.ToString();
      }
   }

   }
