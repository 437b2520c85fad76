/*
 * Builds the JSON envelope an ASP.NET Core endpoint returns. Each public constructor fills the
 * envelope and, through SetCommonFields, also writes the status code and the JSON content type
 * onto the given HttpResponse, so creating one is what sets the HTTP status. Details and result
 * are left null when absent, so the JSON output drops them.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace APIUtils.Rest;

    public class ApiResponse {

        /// <summary>
        /// XmlIgnore on each property keeps all of them out of XML serialization; only the JSON
        /// form carries them.
        /// </summary>
        [XmlIgnore]
        public int StatusCodigo { get; private set; }

        [XmlIgnore]
        public string StatusDescricao { get; private set; }

        /// <summary>
        /// Null values of this property and the next two are left out of the JSON, while
        /// StatusCodigo and StatusDescricao are always written.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Mensagem { get; private set; }

        [XmlIgnore]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string>? Detalhes { get; private set; }

        [XmlIgnore]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Object? Resultado { get; private set; }



        /// <summary>
        /// Serialize infers ApiResponse as the type here, so properties a subclass adds are not
        /// included in this text.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Lets subclasses build an instance without touching any HttpResponse; all properties stay
        /// at their defaults.
        /// </summary>
        protected ApiResponse()
        {
        }

        public ApiResponse(
            HttpResponse response,
            int statusCode,
            string message
        ) {
            SetCommonFields(response, statusCode, message);
            Detalhes  = null;
            Resultado = null;
        }

        public ApiResponse(
            HttpResponse response,
            int statusCode,
            string message,
            string detail
        ) {
            SetCommonFields(response, statusCode, message);
            // A single detail string becomes a one-item list, so Detalhes has the same shape as
            // with the list overload.
            Detalhes  = [detail];
            Resultado = null;
        }

        public ApiResponse(
            HttpResponse response,
            int statusCode,
            string message,
            Object result
        ) {
            SetCommonFields(response, statusCode, message);
            Detalhes  = null;
            Resultado = result;
        }

        public ApiResponse(
            HttpResponse response,
            int statusCode,
            string message,
            string detail,
            Object result
        ) {
            SetCommonFields(response, statusCode, message);
            Detalhes  = [detail];
            Resultado = result;
        }

        public ApiResponse(
            HttpResponse response,
            int statusCode,
            string message,
            List<string> details,
            Object result
        ) {
            SetCommonFields(response, statusCode, message);
            Detalhes  = details;
            Resultado = result;
        }

        /// <summary>
        /// Changes to the response must happen before it starts sending, since ASP.NET Core rejects
        /// status changes after the headers go out.
        /// </summary>
        private void SetCommonFields(HttpResponse response, int statusCode, string message) {
            response.ContentType     = "application/json";
            response.StatusCode      = statusCode;
            StatusCodigo             = statusCode;
            // Standard reason text for the code, e.g. 404 gives "Not Found"; an unrecognised code
            // yields an empty string.
            StatusDescricao          = Microsoft.AspNetCore.WebUtilities.ReasonPhrases.GetReasonPhrase(statusCode);
            Mensagem                 = message;
        }
    }
