/*
 * Sends JSON HTTP requests to paths under one base URL and turns the replies into caller-chosen
 * types. All instances share one HttpClient. Each public method builds its URL from BaseUrl,
 * attaches the no-cache header and any headers registered with AddHeader, and serializes a body if
 * there is one. It then sends the request, records the status code on the instance and reads the
 * JSON reply. Transport failures surface as RestClientException carrying the URL. Non-2xx replies
 * are not thrown, so callers check Success or StatusCode after each call.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using APIUtils.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace APIUtils.Rest;

    public class RestClient {

        protected readonly string BaseUrl;
        private readonly HeaderDictionary headers;

        /// <summary>
        /// Used in this class only by SetBodyJson: property names become camelCase and null
        /// properties are left out of request bodies; responses are read without these options.
        /// </summary>
        protected static readonly JsonSerializerOptions jsonOptions = new() {
            AllowTrailingCommas          = true,
            PropertyNameCaseInsensitive  = true,
            PropertyNamingPolicy         = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition       = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling               = JsonNumberHandling.AllowReadingFromString
        };
        /// <summary>
        /// One client serves every RestClient instance, so per-instance headers go on each request
        /// message rather than on the client.
        /// </summary>
        private static readonly HttpClient client = new();

        public RestClient(string baseUrl) {
            BaseUrl = baseUrl;
            headers = [];
        }

        /// <summary>
        /// Null until the first response arrives, then overwritten by each call, so it reflects
        /// only the latest request; a call that throws leaves the previous value in place.
        /// </summary>
        public HttpStatusCode? StatusCode { get; private set; }

        /// <summary>
        /// Inclusive 200–299 range: 204 gives true, 302 gives false, and null (no request yet)
        /// gives false because the pattern does not match null.
        /// </summary>
        public bool Success => StatusCode is >= HttpStatusCode.OK and <= (HttpStatusCode) 299;

        public bool NotSuccess => !Success;

        private string Url(string endpoint) => BaseUrl + endpoint;

        /// <summary>
        /// Endpoint "/users" and pathParam "7" give BaseUrl + "/users/7"; no encoding or slash
        /// trimming is done.
        /// </summary>
        private string UrlWithPathParam(string endpoint, string pathParam) => Url(endpoint) + "/" + pathParam;

        /// <summary>
        /// The query string is appended verbatim, so it must carry its own "?", e.g. "/items" +
        /// "?page=2".
        /// </summary>
        private string UrlWithQueryString(string endpoint, string queryString) => Url(endpoint) + queryString;

        /// <summary>
        /// Stored headers are copied onto every later request; adding the same key twice throws,
        /// because HeaderDictionary.Add rejects duplicates.
        /// </summary>
        public void AddHeader(string key, string value) => headers.Add(key, value);

        /// <summary>
        /// Returns default when the reply body is empty or whitespace, e.g. a 201 with no body.
        /// </summary>
        public async Task<T?> Post<T>(string endpoint, Object body) {
            string url = Url(endpoint);

            try {
                HttpRequestMessage request = new(HttpMethod.Post, url);

                SetHeaders(request);
                SetBodyJson(request, body);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        public async Task<T?> Put<T>(string endpoint, object id, Object body) {
            // A null ToString result becomes an empty segment, giving a URL that ends in "/".
            string url = UrlWithPathParam(endpoint, id.ToString() ?? "");

            try {
                HttpRequestMessage request = new(HttpMethod.Put, url);

                SetHeaders(request);
                SetBodyJson(request, body);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        public async Task<T?> Put<T>(string endpoint, Object body) {
            string url = Url(endpoint);

            try {
                HttpRequestMessage request = new(HttpMethod.Put, url);

                SetHeaders(request);
                SetBodyJson(request, body);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        /// <summary>
        /// Sends the PUT with no content at all, unlike the two overloads above.
        /// </summary>
        public async Task<T?> Put<T>(string endpoint) {
            string url = Url(endpoint);

            try {
                HttpRequestMessage request = new(HttpMethod.Put, url);

                SetHeaders(request);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        public async Task<T?> Get<T>(string endpoint) {
            string url = Url(endpoint);

            try {
                HttpRequestMessage request = new(HttpMethod.Get, url);

                SetHeaders(request);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        public async Task<T?> GetWithQueryString<T>(string endpoint, string queryString) {
            string url = UrlWithQueryString(endpoint, queryString);

            try {
                HttpRequestMessage request = new(HttpMethod.Get, url);

                SetHeaders(request);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        public async Task<T?> GetWithPathParam<T>(string endpoint, string pathParam) {
            string url = UrlWithPathParam(endpoint, pathParam);

            try {
                HttpRequestMessage request = new(HttpMethod.Get, url);

                SetHeaders(request);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        /// <summary>
        /// Segments are joined with "/": endpoint "/a" with "x", "y" gives BaseUrl + "/a/x/y"; an
        /// empty array leaves a trailing "/".
        /// </summary>
        public async Task<T?> GetWithPathParams<T>(string endpoint, params string[] pathParams) {
            string url = UrlWithPathParam(endpoint, string.Join('/', pathParams));

            try {
                HttpRequestMessage request = new(HttpMethod.Get, url);

                SetHeaders(request);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        /// <summary>
        /// DELETE carrying a JSON body, built the same way as Post.
        /// </summary>
        public async Task<T?> Delete<T>(string endpoint, Object body) {
            string url = Url(endpoint);

            try {
                HttpRequestMessage request = new(HttpMethod.Delete, url);

                SetHeaders(request);
                SetBodyJson(request, body);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return await ReadJsonFromResponseContent<T?>(response);

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        /// <summary>
        /// Returns the raw response content unread, for payloads that are not JSON; the caller
        /// reads it. StatusCode is set but not checked, so error bodies are returned as well.
        /// </summary>
        public async Task<HttpContent> GetHttpContent(string endpoint, string pathParam) {

            string url = UrlWithPathParam(endpoint, pathParam);

            try {
                HttpRequestMessage request = new(HttpMethod.Get, url);

                SetHeaders(request);

                HttpResponseMessage response = await client.SendAsync(request);

                StatusCode = response.StatusCode;

                return response.Content;

            } catch (HttpRequestException ex) {
                throw new RestClientException(url, ex);
            }
        }

        private static void SetBodyJson(HttpRequestMessage request, Object body) {
            string jsonBody  = JsonSerializer.Serialize(body, jsonOptions);
            request.Content  = new StringContent(jsonBody, Encoding.UTF8, "application/json");
        }

        private void SetHeaders(HttpRequestMessage request) {

            // Added ahead of the stored headers on every request.
            request.Headers.Add("cache-control" , "no-cache");

            foreach (var header in headers) {
                var  key   = header.Key;
                // The StringValues cast yields one string; several values under one key arrive as
                // a single comma-joined value.
                var  value = (string) header.Value!;

                request.Headers.Add(key, value);
            }
        }

        private static async Task<T?> ReadJsonFromResponseContent<T>(HttpResponseMessage response) {

            // The body is read as text first only to spot empty replies, e.g. 204 No Content,
            // which yield default instead of a JSON parse error.
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(content)) {
                return default;
            }

            // Malformed JSON on a non-2xx reply, such as an HTML error page, is swallowed and
            // gives default; on a 2xx reply the JsonException reaches the caller.
            try {
                return await response.Content.ReadFromJsonAsync<T?>();
            } catch (JsonException) when (!response.IsSuccessStatusCode) {
                return default;
            }
        }
    }
