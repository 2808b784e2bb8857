/*
 * Pairs an HTTP status with the parsed JSON body returned by the Endpoints methods. A body of
 * JsonType.None is stored as null. When the status is outside 200–299 and a body exists, that body
 * must be a JsonObject and is read into ErrorResponse; otherwise the constructor throws
 * ArgumentException. HttpSuccess is true for 200 through 299, so 204 counts as success but 301
 * does not.
 */
using System;
using Galvira.Json;

namespace Galvira.EBICS.ZV
   {

   public class HttpJsonResponse
   {
   public HttpJsonResponse(int nHttpStatus, JsonValue jsonResponse = null)
      {
      if (jsonResponse?.JsonType == JsonType.None)
         { jsonResponse = null; }

      HttpStatus = nHttpStatus;
      JsonResponse = jsonResponse;

      if (!IsHttpSuccess(nHttpStatus) && jsonResponse != null)
         {
         var jsonErrorResponse = jsonResponse as JsonObject;
         if (jsonErrorResponse == null)
            { throw new ArgumentException("jsonResponse must be null or of type JsonObject (if httpStatus is error status)", nameof(jsonResponse)); }

         this.ErrorResponse = ErrorResponse.FromJson(jsonErrorResponse);
         }
      }

   public static bool IsHttpSuccess(int nHttpStatus)
      {
      return (nHttpStatus >= 200) && (nHttpStatus < 300);
      }


   public int HttpStatus { get; }
   public JsonValue JsonResponse { get; }

   public ErrorResponse ErrorResponse { get; }

   public bool HttpSuccess { get { return IsHttpSuccess(HttpStatus); } }
   }

   }
