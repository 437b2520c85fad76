/*
 * String constants naming the auth token and CNPJ request parameters.
 */
namespace APIUtils.Constants;

public static class RequestParamNames
{
    public const string XAuthToken = "X-AUTH-TOKEN";
    public const string Cnpj = "CNPJ";
}
