/*
 * Runtime implementations of the project tree's nodes. Groups and cbnt blocks hold ordinal-keyed
 * child dictionaries and answer Map by calling the branch for their own kind. A tag keeps its
 * value with a timestamp and a dirty flag. Setting Value marks the tag dirty and, while its entry
 * group is recording an intent, appends it to that list. Gathered and Written are the device-side
 * updates and leave the recording alone.
 */
namespace FenbeRen.Tags.Core;

internal sealed class RuntimeTagGrp(TagDescriptor descriptor, ITagContainer? parent) : ITagGrp
{
    public TagDescriptor Descriptor { get; } = descriptor;

    public ITagContainer? Parent { get; } = parent;

    public bool IsEnabled => Descriptor.IsEnabled;

    public bool IsTagCbnt => false;

    public Dictionary<string, TagUnion> Children { get; } = new(StringComparer.Ordinal);

    IReadOnlyDictionary<string, TagUnion> ITagGrp.Children => Children;

    /// <summary>入口组执行一条意图时，记下被它写脏的测点；不在执行意图时为 <c>null</c>。</summary>
    internal List<RuntimeTag>? Recording { get; set; }

    public T Map<T>(Func<ITagCbnt, T> cbnt, Func<ITagGrp, T> grp) => grp(this);
}

internal sealed class RuntimeTagCbnt(TagDescriptor descriptor, ITagContainer parent) : ITagCbnt
{
    public TagDescriptor Descriptor { get; } = descriptor;

    public ITagContainer? Parent { get; } = parent;

    public bool IsEnabled => Descriptor.IsEnabled;

    public bool IsTagCbnt => true;

    public string? StartAddress => Descriptor.StartAddress;

    public Dictionary<string, ITag> Children { get; } = new(StringComparer.Ordinal);

    IReadOnlyDictionary<string, ITag> ITagCbnt.Children => Children;

    public bool IsScanned { get; set; }

    public T Map<T>(Func<ITagCbnt, T> cbnt, Func<ITagGrp, T> grp) => cbnt(this);
}

internal sealed class RuntimeTag(TagDescriptor descriptor, ITagContainer parent, RuntimeTagGrp? entry) : ITag
{
    private object? _value;

    public TagDescriptor Descriptor { get; } = descriptor;

    public ITagContainer? Parent { get; } = parent;

    public object? Value
    {
        get => _value;
        set
        {
            _value = value;
            Timestamp = DateTime.UtcNow;
            IsDirty = true;
            // A tag assigned twice during one intent is added twice. Entry is null for tags
            // outside any entry group, so those tags are never recorded.
            entry?.Recording?.Add(this);
        }
    }

    public DateTime Timestamp { get; private set; }

    public bool IsDirty { get; private set; }

    public bool IsScanned { get; set; }

    /// <summary>从设备采集到的值。</summary>
    internal void Gathered(object? value)
    {
        // Bypasses the setter, so a scanned value neither marks the tag dirty nor is recorded.
        _value = value;
        Timestamp = DateTime.UtcNow;
        IsScanned = true;
    }

    /// <summary>脏值已写到设备。</summary>
    internal void Written()
    {
        IsDirty = false;
        Timestamp = DateTime.UtcNow;
    }
}
