/*
 * Holds the error body a service returns with a failed HTTP status, as code, message and
 * diagnostic strings, and converts it to and from a JsonObject. BuildJson always writes the code
 * but adds message and diagnostic only when they are not empty. FromJson reads the code by cast
 * and reads the other two through GetIfNotEmpty.
 */
using Galvira.Json;

namespace Galvira.EBICS.ZV
   {
   public class ErrorResponse
   {
   const string FIELD_CODE = "code";
   const string FIELD_MESSAGE = "message";
   const string FIELD_DIAGNOSTIC = "diagnostic";


   public ErrorResponse(string sCode, string sMessage = null, string sDiagnostic = null)
      {
      Code = sCode;
      Message = sMessage;
      Diagnostic = sDiagnostic;
      }

   public JsonObject BuildJson()
      {
      JsonObject aJson = new JsonObject();
      aJson[FIELD_CODE] = Code;
      aJson.SetIfNotEmpty(FIELD_MESSAGE, Message);
      aJson.SetIfNotEmpty(FIELD_DIAGNOSTIC, Diagnostic);

      return aJson;
      }

   public static ErrorResponse FromJson(JsonObject jsonErrorResponse)
      {
      return new ErrorResponse((string)jsonErrorResponse[FIELD_CODE],
                               jsonErrorResponse.GetIfNotEmpty(FIELD_MESSAGE),
                               jsonErrorResponse.GetIfNotEmpty(FIELD_DIAGNOSTIC));
      }


   public string Code { get; }
   public string Message { get; }
   public string Diagnostic { get; }
   }

   }
