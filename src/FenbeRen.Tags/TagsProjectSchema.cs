/*
 * Reads the embedded schema resource into a string once, on first access, and exposes it paired
 * with an empty namespace, since the schema has no target namespace.
 */
namespace FenbeRen.Tags;

/// <summary>核心 schema：描述运行时加载、设计器生成的项目文件（无目标命名空间，根元素 <c>&lt;Project&gt;</c>）。</summary>
public static class TagsProjectSchema
{
    private static readonly Lazy<string> Content = new(() =>
    {
        // The resource name must match the embedded resource's logical name, or no stream is
        // returned.
        using var stream = typeof(TagsProjectSchema).Assembly.GetManifestResourceStream("FenbeRen.Tags.TagsProject.xsd")!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    });

    public static IEnumerable<(string Namespace, string Content)> GetSchemaContents() => [(string.Empty, Content.Value)];
}
