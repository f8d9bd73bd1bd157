/*
 * Builds the runtime tree from project.xml. Channels are read first from the root's Channel
 * children so that nodes can refer to them by name. Fill then walks groups, cbnt blocks and tags
 * recursively, builds each node's descriptor from its attributes and registers groups marked as
 * entries by name. Each tag is bound to its nearest enclosing entry group. Missing attributes,
 * unregistered drivers, undeclared channels, duplicate names and tags without a type or an
 * inherited channel throw InvalidDataException.
 */
using System.Xml.Linq;

namespace FenbeRen.Tags.Core;

/// <summary>从项目文件夹里的 <see cref="FileName"/>（核心 schema 的 <c>&lt;Project&gt;</c>）建出项目树。</summary>
internal sealed class TagsProjectLoader
{
    public const string FileName = "project.xml";

    private readonly Dictionary<string, TagChannel> _channels = new(StringComparer.Ordinal);
    /// <summary>入口组，按名字。</summary>
    private Dictionary<string, RuntimeTagGrp> Entries { get; } = new(StringComparer.Ordinal);

    public static (RuntimeTagGrp Tags, IReadOnlyDictionary<string, RuntimeTagGrp> Entries) Load(
        string projectRoot, IReadOnlyDictionary<string, ITagDriver> drivers)
    {
        var file = Path.Combine(projectRoot, FileName);
        var root = XDocument.Load(file).Root!;
        // Comparing the XName with a string means the root must be Project in no namespace.
        if (root.Name != "Project")
            throw new InvalidDataException($"项目文件 {file} 的根元素必须是无命名空间的 <Project>，实际是 <{root.Name}>。");

        var loader = new TagsProjectLoader();
        // Channels must be loaded before Describe(root), because the root itself may name a
        // channel.
        foreach (var element in root.Elements("Channel"))
        {
            var channel = new TagChannel(Required(element, "name"), Required(element, "driver"));
            if (!drivers.ContainsKey(channel.Driver))
                throw new InvalidDataException($"通道 {channel.Name} 的驱动 \"{channel.Driver}\" 未注册。");
            if (!loader._channels.TryAdd(channel.Name, channel))
                throw new InvalidDataException("通道重名：" + channel.Name);
        }

        var tags = new RuntimeTagGrp(loader.Describe(root), null);
        loader.Fill(tags, root, null);
        return (tags, loader.Entries);
    }

    private void Fill(RuntimeTagGrp grp, XElement element, RuntimeTagGrp? entry)
    {
        // 别的命名空间里的元素是驱动的设置，这里不管。
        foreach (var child in element.Elements().Where(e => e.Name.Namespace == XNamespace.None))
        {
            switch (child.Name.LocalName)
            {
                case "Group":
                    var sub = new RuntimeTagGrp(Describe(child), grp);
                    Add(grp, sub.Descriptor.Name, new TagUnion.TagGrp(sub));
                    // Entry names must be unique across the whole project, not just under one
                    // parent.
                    if (sub.Descriptor.IsEntry && !Entries.TryAdd(sub.Descriptor.Name, sub))
                        throw new InvalidDataException("入口组重名：" + sub.Descriptor.Name);
                    // An entry group becomes the entry for everything beneath it, and a nested
                    // entry takes over from the outer one. For example, in A(entry)/B/C(entry)/t,
                    // tag t is bound to C.
                    Fill(sub, child, sub.Descriptor.IsEntry ? sub : entry);
                    break;
                case "Cbnt":
                    var cbnt = new RuntimeTagCbnt(Describe(child), grp);
                    Add(grp, cbnt.Descriptor.Name, new TagUnion.TagCbnt(cbnt));
                    foreach (var tagElement in child.Elements("Tag"))
                    {
                        var tag = CreateTag(tagElement, cbnt, entry);
                        if (!cbnt.Children.TryAdd(tag.Descriptor.Name, tag))
                            throw new InvalidDataException($"{cbnt.Descriptor.Name} 下有重名节点：{tag.Descriptor.Name}");
                    }
                    break;
                case "Tag":
                    var unit = CreateTag(child, grp, entry);
                    Add(grp, unit.Descriptor.Name, new TagUnion.TagUnit(unit));
                    break;
            }
        }
    }

    private RuntimeTag CreateTag(XElement element, ITagContainer parent, RuntimeTagGrp? entry)
    {
        var tag = new RuntimeTag(Describe(element), parent, entry);
        if (tag.Descriptor.Type is null)
            throw new InvalidDataException($"测点 {tag.Descriptor.Name} 没有 type。");
        // Parent is already set, so SearchChannel can inherit a channel from any ancestor,
        // including the root.
        if (tag.SearchChannel() is null)
            throw new InvalidDataException($"测点 {tag.Descriptor.Name} 及其上级都没有设 channel。");
        return tag;
    }

    /// <summary>
    /// An absent attribute casts to null. A malformed bool or int throws FormatException, and an
    /// unknown access value throws from Enum.Parse. Type is upper-cased, so type="int" becomes INT.
    /// </summary>
    private TagDescriptor Describe(XElement element) => new(
        Name: Required(element, "name"),
        IsEntry: (bool?)element.Attribute("entry") ?? false,
        IsEnabled: (bool?)element.Attribute("enabled") ?? true,
        ScanInterval: (int?)element.Attribute("scanInterval"),
        Channel: (string?)element.Attribute("channel") is { } name
            ? _channels.GetValueOrDefault(name) ?? throw new InvalidDataException($"{Required(element, "name")} 引用了未声明的通道：{name}")
            : null,
        Access: (string?)element.Attribute("access") is { } access ? Enum.Parse<TagAccessMode>(access) : null,
        Type: ((string?)element.Attribute("type"))?.ToUpperInvariant(),
        Address: (string?)element.Attribute("address"),
        Size: (int?)element.Attribute("size"),
        StartAddress: (string?)element.Attribute("startAddress"));

    private static void Add(RuntimeTagGrp grp, string name, TagUnion node)
    {
        if (!grp.Children.TryAdd(name, node))
            throw new InvalidDataException($"{grp.Descriptor.Name} 下有重名节点：{name}");
    }

    private static string Required(XElement element, string attribute) =>
        (string?)element.Attribute(attribute)
        ?? throw new InvalidDataException($"<{element.Name.LocalName}> 缺少必填属性 {attribute}。");
}
