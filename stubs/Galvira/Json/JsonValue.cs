// Ersatz (Stub) für Galvira.Json (JsonValue, JsonType, JsonObject, JsonArray) aus dem nicht erhältlichen
// Galvira-Kern; nur die von 055_GalviraEBICS aufgerufenen Member, geschrieben aus deren Aufrufen.
// Das Parsen und Schreiben von JSON übernimmt Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galvira.Json
   {
   /// <summary>None steht für "kein Wert" (JsonValue.Null, auch das JSON-Literal null).</summary>
   public enum JsonType
   {
   None,
   Object,
   Array,
   String,
   Number,
   Boolean
   }

   public class JsonValue
   {
   public static readonly JsonValue Null = new JsonValue(JsonType.None, null);

   readonly object _oValue;

   protected JsonValue(JsonType eType, object oValue)
      {
      JsonType = eType;
      _oValue = oValue;
      }

   public JsonType JsonType { get; }

   #region Parsen

   public static JsonValue Parse(string sJson)
      {
      if (sJson == null)
         { throw new ArgumentNullException(nameof(sJson)); }

      using (var aReader = new JsonTextReader(new StringReader(sJson)) { DateParseHandling = DateParseHandling.None })
         {
         JToken aToken = JToken.ReadFrom(aReader);
         // Nach dem Wert darf nur noch Leerraum folgen.
         if (aReader.Read())
            { throw new FormatException("JsonValue.Parse: unexpected data after JSON value"); }

         return _FromToken(aToken);
         }
      }

   static JsonValue _FromToken(JToken aToken)
      {
      switch (aToken.Type)
         {
         case JTokenType.Object:
            var jsonObject = new JsonObject();
            foreach (var aProperty in ((JObject)aToken).Properties())
               { jsonObject[aProperty.Name] = _FromToken(aProperty.Value); }
            return jsonObject;

         case JTokenType.Array:
            var jsonArray = new JsonArray();
            foreach (var aItem in (JArray)aToken)
               { jsonArray.Add(_FromToken(aItem)); }
            return jsonArray;

         case JTokenType.String:
            return new JsonValue(JsonType.String, (string)aToken);

         case JTokenType.Integer:
         case JTokenType.Float:
            return new JsonValue(JsonType.Number, ((JValue)aToken).Value);

         case JTokenType.Boolean:
            return new JsonValue(JsonType.Boolean, (bool)aToken);

         case JTokenType.Null:
            return Null;
         }

      throw new FormatException("JsonValue.Parse: unsupported JSON token " + aToken.Type);
      }

   #endregion

   #region Schreiben

   internal virtual JToken ToToken()
      {
      return (JsonType == JsonType.None) ? JValue.CreateNull() : new JValue(_oValue);
      }

   /// <summary>Kompaktes JSON.</summary>
   public override string ToString()
      {
      return ToToken().ToString(Formatting.None);
      }

   #endregion

   #region Umwandlungen

   public static implicit operator JsonValue(string sValue)
      {
      return (sValue == null) ? Null : new JsonValue(JsonType.String, sValue);
      }

   /// <summary>Kein Wert gibt null; ein anderer Typ als String wirft.</summary>
   public static explicit operator string(JsonValue jsonValue)
      {
      if (jsonValue == null || jsonValue.JsonType == JsonType.None)
         { return null; }

      if (jsonValue.JsonType != JsonType.String)
         { throw new InvalidCastException("JsonValue of type " + jsonValue.JsonType + " is not a string"); }

      return (string)jsonValue._oValue;
      }

   #endregion
   }

   public class JsonObject : JsonValue
   {
   readonly Dictionary<string, JsonValue> _vMembers = new Dictionary<string, JsonValue>();
   readonly List<string> _lstNames = new List<string>();

   public JsonObject()
   : base(JsonType.Object, null)
      {
      }

   /// <summary>Ein fehlender Name gibt null.</summary>
   public JsonValue this[string sName]
      {
      get
         {
         _vMembers.TryGetValue(sName, out JsonValue jsonValue);
         return jsonValue;
         }
      set
         {
         if (!_vMembers.ContainsKey(sName))
            { _lstNames.Add(sName); }

         _vMembers[sName] = value ?? Null;
         }
      }

   public void SetIfNotEmpty(string sName, string sValue)
      {
      if (!String.IsNullOrEmpty(sValue))
         { this[sName] = sValue; }
      }

   /// <summary>Der String-Wert, oder null, wenn er fehlt, leer oder kein String ist.</summary>
   public string GetIfNotEmpty(string sName)
      {
      JsonValue jsonValue = this[sName];
      if (jsonValue == null || jsonValue.JsonType != JsonType.String)
         { return null; }

      string sValue = (string)jsonValue;
      return String.IsNullOrEmpty(sValue) ? null : sValue;
      }

   internal override JToken ToToken()
      {
      var aObject = new JObject();
      foreach (string sName in _lstNames)
         { aObject[sName] = _vMembers[sName].ToToken(); }

      return aObject;
      }
   }

   public class JsonArray : JsonValue, IEnumerable<JsonValue>
   {
   readonly List<JsonValue> _lstItems = new List<JsonValue>();

   public JsonArray()
   : base(JsonType.Array, null)
      {
      }

   public int Count { get { return _lstItems.Count; } }

   internal void Add(JsonValue jsonValue)
      {
      _lstItems.Add(jsonValue ?? Null);
      }

   public IEnumerator<JsonValue> GetEnumerator()
      {
      return _lstItems.GetEnumerator();
      }

   IEnumerator IEnumerable.GetEnumerator()
      {
      return GetEnumerator();
      }

   internal override JToken ToToken()
      {
      var aArray = new JArray();
      foreach (var jsonValue in _lstItems)
         { aArray.Add(jsonValue.ToToken()); }

      return aArray;
      }
   }

   }
