using APIUtils.Constants;

namespace APIUtils.Exceptions;

/// <summary>
/// Exceção para quando o token de acesso não é fornecido numa API *REST*.
/// </summary>
public class XAuthTokenNotProvidedException : Exception
{
    /// <summary>
    /// The header name from RequestParamNames fills the resource message's placeholder.
    /// </summary>
    public XAuthTokenNotProvidedException() :
        base(string.Format(Resource.XAuthTokenNotProvided, RequestParamNames.XAuthToken)) { }
}
