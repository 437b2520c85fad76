using System.Net;

namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para falhas de comunicação em um cliente REST.
/// </summary>
public class RestClientException : Exception
{
    /// <summary>
    /// Null when the HttpRequestException carried no response status.
    /// </summary>
    public HttpStatusCode? StatusCode { get; private set; }

    public RestClientException(string url, HttpRequestException ex)
        : base(string.Format(Resource.RestClientError, url, ex.Message), ex)
    {
        StatusCode = ex.StatusCode;
    }

    /// <summary>
    /// Message-only failures are always reported as BadRequest.
    /// </summary>
    public RestClientException(string msg) : base(msg)
    {
        // Considerando que se espera uma mensagem se não der certo em alguma requisição de API
        StatusCode = HttpStatusCode.BadRequest;
    }
}
