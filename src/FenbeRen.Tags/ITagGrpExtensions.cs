/*
 * Tree helpers built on the public node interfaces. ScanEntries walks groups depth first in child
 * order and collects every entry group, including nested ones. Descendant follows a
 * slash-separated path. The node extensions resolve inherited settings by walking Parent links up
 * to the root and taking the first descriptor that sets the value.
 */
namespace FenbeRen.Tags;

public static class ITagGrpExtensions
{
    /// <summary>全部入口组，按遍历顺序。</summary>
    public static IList<ITagGrp> ScanEntries(this ITagGrp root)
    {
        var entries = new List<ITagGrp>();
        Collect(root);
        return entries;

        void Collect(ITagGrp grp)
        {
            if (grp.Descriptor.IsEntry)
                entries.Add(grp);
            // Only group children are descended into, since a cbnt block holds only tags.
            foreach (var child in grp.Children.Values)
            {
                if (child is TagUnion.TagGrp sub)
                    Collect(sub.Value);
            }
        }
    }

    /// <summary>从本组起按 <c>a/b/c</c> 找到的节点；路径上缺名字时抛 <see cref="KeyNotFoundException"/>。</summary>
    public static TagUnion Descendant(this ITagGrp root, string path)
    {
        TagUnion node = new TagUnion.TagGrp(root);
        // A missing segment throws KeyNotFoundException from the dictionary indexer, and a segment
        // after a tag throws explicitly. For "g/c/t" where c is a cbnt, the result is a TagUnit
        // wrapping tag t.
        foreach (var name in path.Split('/'))
        {
            node = node switch
            {
                TagUnion.TagGrp grp => grp.Value.Children[name],
                TagUnion.TagCbnt cbnt => new TagUnion.TagUnit(cbnt.Value.Children[name]),
                _ => throw new KeyNotFoundException("测点下没有子节点：" + name),
            };
        }
        return node;
    }
}

public static class ITagNodeExtensions
{
    public static string TagName(this ITagNode node) => node.Descriptor.Name;

    /// <summary>最近的、设了通道的祖先（含自身）的通道；都没设时为 <c>null</c>。</summary>
    public static TagChannel? SearchChannel(this ITagNode node) => Search(node, d => d.Channel);

    public static string ChannelName(this TagChannel channel) => channel.Name;

    /// <summary>最近的、设了访问方式的祖先（含自身）的访问方式；都没设时为 RW。</summary>
    public static TagAccessMode SearchAccessMode(this ITagNode node) => Search(node, d => d.Access) ?? TagAccessMode.RW;

    /// <summary>最近的、设了扫描周期的祖先（含自身）的扫描周期（毫秒）。</summary>
    public static int? SearchScanInterval(this ITagNode node) => Search(node, d => d.ScanInterval);

    /// <summary>最近的入口组（含自身）；不在任何入口内时为 <c>null</c>。</summary>
    public static ITagGrp? SearchEntry(this ITagNode node)
    {
        for (ITagNode? current = node; current is not null; current = current.Parent)
        {
            if (current is ITagGrp { Descriptor.IsEntry: true } entry)
                return entry;
        }
        return null;
    }

    public static string TagKind(this ITag tag) => tag.Descriptor.Type ?? string.Empty;

    public static bool IsReadOnly(this ITag tag) => tag.SearchAccessMode() == TagAccessMode.RO;

    public static string NormalizedAddress(this ITag tag) => (tag.Descriptor.Address ?? string.Empty).Trim().ToUpperInvariant();

    public static int? TagSize(this ITag tag) => tag.Descriptor.Size;

    private static T Search<T>(ITagNode? node, Func<TagDescriptor, T> pick)
    {
        for (; node is not null; node = node.Parent)
        {
            var value = pick(node.Descriptor);
            // Every pick used here returns a nullable type, so the loop stops only on a set value
            // and otherwise ends with null.
            if (value is not null)
                return value;
        }
        return default!;
    }
}
