/*
 * Holds setup flags and endpoint segment lists, with the lists starting empty rather than null.
 */
namespace APIUtils.Setup;

public class ApplicationSetupOptions
{
    public bool UseAuthToken { get; set; }
    public List<string> AuthEndpointSegments { get; set; } = [];
    public List<string> IgnoreAuthEndpointSegments { get; set; } = [];
    public bool EnableXmlFormatters { get; set; }
}
