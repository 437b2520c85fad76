/*
 * Checks an HTTP content's Content-Type by an exact, case-sensitive match on its media type alone.
 */
using System.Net.Http;

namespace APIUtils.ExtensionMethods;

public static class HttpContentExtensions
{
    public static bool IsJson(this HttpContent content)
    {
        return content.HasType("application/json");
    }

    public static bool IsPdf(this HttpContent content)
    {
        return content.HasType("application/pdf");
    }

    public static bool HasType(this HttpContent httpContent, string mediaType)
    {
        // MediaType leaves out parameters, so "application/json; charset=utf-8" matches
        // "application/json"; a missing header gives null and so false.
        var mt = httpContent.Headers.ContentType?.MediaType;

        return mt == mediaType;
    }
}
