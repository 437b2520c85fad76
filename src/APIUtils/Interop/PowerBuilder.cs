/*
 * Passes a request to a PowerBuilder routine through a COM object and reads its results back.
 * Invoke adds a "metodo" entry, then each entry of the model's dictionary, then the caller's Ip,
 * Token and Integracao values, all through the COM "Add" method. It then calls "invoke" with the
 * user object and library names. Afterwards it reads "objRet" through "Get" and throws with the
 * text of "erro" when that is false. Every call goes through one COM instance, created on first
 * use and kept for the life of this object.
 */
using System.Reflection;
using APIUtils.Exceptions;
using APIUtils.Rest;

namespace APIUtils.Interop;

public sealed class PowerBuilder
{
    private readonly string UserObject;
    private readonly string COMObjectName;
    private readonly string Library;

    /// <summary>
    /// Filled on the first read of COMObject and reused for every later call, so all parameters and
    /// results of this instance go to the same COM object.
    /// </summary>
    private object comObjectSingleton;

    public PowerBuilder(string userObject)
    {
        UserObject = userObject;
        COMObjectName = "webservices11.ucom_invoke_function";
        Library = "webservices.pbd";
    }

    /// <summary>
    /// A null context is passed on as is; the private Invoke checks for it and then adds no Ip,
    /// Token or Integracao entries.
    /// </summary>
    public void Invoke(string method, BaseModel model, RequestContext? context)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        SetMethod(method);
        AddParameterObject(model.ToDictionary());
        Invoke(context!);
    }

    public string GetResultString(string varname)
    {
        var result = InvokeMember("Get", varname);
        return result.ToString();
    }

    public int GetResultInt(string varname)
    {
        // The value is trimmed before parsing, so " 12 " becomes 12; text that is not a whole
        // number makes Int32.Parse throw.
        return Int32.Parse(GetResultString(varname)?.Trim());
    }

    public decimal GetResultDecimal(string varname)
    {
        return Convert.ToDecimal(GetResultString(varname)?.Trim());
    }

    public bool Success()
    {
        // bool.TryParse ignores case, so "True" and "false" are accepted. Any other text, such as
        // "1", raises PowerBuilderInteropException with the returned value in the message.
        var r = GetResultString("objRet")?.Trim();
        if (!bool.TryParse(r, out bool result))
        {
            throw new PowerBuilderInteropException("PowerBuilder retornou um valor diferente de true ou false. Valor retornado: " + r);
        }
        return result;
    }

    public bool HasError()
    {
        return !Success();
    }

    private string GetError()
    {
        return GetResultString("erro");
    }

    private void Invoke(RequestContext context)
    {
        if (context != null)
        {
            AddParameter("Ip", context.IpAddress ?? "");
            AddParameter("Token", context.XAuthToken ?? "");
            AddParameter("Integracao", context.Integracao ?? "");
        }

        // This must come after every Add call, because the results are only read through "Get"
        // once it returns.
        InvokeMember("invoke", [UserObject, Library]);

        // HasError reads "objRet". When it is false, the text read from "erro" becomes the
        // exception message.
        if (HasError())
            throw new PowerBuilderInteropException(GetError());
    }

    private void AddParameterObject(IDictionary<string, object> dict)
    {
        foreach (var entry in dict)
        {
            InvokeMember("Add", [entry.Key, entry.Value]);
        }
    }

    private void SetMethod(string method)
    {
        AddParameter("metodo", method);
    }

    private void AddParameter(string key, object value)
    {
        InvokeMember("Add", [key, value]);
    }

    private object InvokeMember(string name, object arg)
    {
        return InvokeMember(name, [arg]);
    }

    private object InvokeMember(string name, object[] args)
    {
        try
        {
            return COMObjectType.InvokeMember(
                name,
                BindingFlags.InvokeMethod,
                null,
                COMObject,
                args
            );
        }
        catch (Exception ex)
        {
            // Any failure of the reflection call, including one raised inside the COM method, is
            // rethrown as PowerBuilderInteropException carrying only the original message.
            throw new PowerBuilderInteropException(ex.Message);
        }
    }

    private Type COMObjectType
    {
        get
        {
            // The type is looked up from the ProgID on every access; only the instance is cached.
            return Type.GetTypeFromProgID(COMObjectName);
        }
    }

    private object COMObject
    {
        get
        {
            if (comObjectSingleton == null)
                comObjectSingleton = Activator.CreateInstance(COMObjectType);

            return comObjectSingleton;
        }
    }
}
