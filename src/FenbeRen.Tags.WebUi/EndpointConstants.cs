/*
 * Defines the route prefix and sub-paths for the tag web endpoints, plus a helper that inserts a
 * key route parameter.
 */
namespace FenbeRen.Tags.WebUi;

public static class EndpointConstants
{
    public const string DefaultPrefix = "/fenberen.tags";
    internal const string KeyedRouteValue = "keyed";
    internal const string UiPath = "/ui";
    internal const string DesignerPath = "/designer";
    internal const string TreePath = "/tree";
    internal const string StreamPath = "/stream";
    internal const string WriteValuePath = "/value";
    internal const string RescanPath = "/rescan";
    internal const string CatalogPath = "/catalog";

    /// <summary>
    /// Keyed("/tree") yields "/{keyed}/tree", because the tripled braces emit literal braces around
    /// the route value name.
    /// </summary>
    internal static string Keyed(string path) => $"/{{{KeyedRouteValue}}}{path}";
}
