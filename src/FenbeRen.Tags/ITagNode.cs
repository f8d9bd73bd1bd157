/*
 * Public contracts for the project tree. Groups hold mixed children wrapped in TagUnion, cbnt
 * blocks hold only tags, and tags carry a writable value. Every node exposes its descriptor and
 * its parent container, which lets settings left null in a descriptor be inherited from ancestors.
 */
namespace FenbeRen.Tags;

/// <summary>项目树上的一个节点：组、cbnt 块或测点。</summary>
public interface ITagNode
{
    /// <summary>节点在项目文件里的设定。</summary>
    TagDescriptor Descriptor { get; }

    /// <summary>所在的组或 cbnt 块；根组为 <c>null</c>。</summary>
    ITagContainer? Parent { get; }
}

/// <summary>容纳子节点的组或 cbnt 块。</summary>
public interface ITagContainer : ITagNode
{
    bool IsEnabled { get; }

    bool IsTagCbnt { get; }

    /// <summary>
    /// The shown implementations call the function matching their own kind, so callers can branch
    /// without type tests.
    /// </summary>
    T Map<T>(Func<ITagCbnt, T> cbnt, Func<ITagGrp, T> grp);
}

/// <summary>组：入口组按自己的扫描周期轮询它下面的测点。</summary>
public interface ITagGrp : ITagContainer
{
    /// <summary>子节点，按名字，保持项目文件里的顺序。</summary>
    IReadOnlyDictionary<string, TagUnion> Children { get; }
}

/// <summary>cbnt 块：从起始地址起整块采集的一组测点。</summary>
public interface ITagCbnt : ITagContainer
{
    string? StartAddress { get; }

    IReadOnlyDictionary<string, ITag> Children { get; }

    /// <summary>整块是否已采集；置 <c>false</c> 后下一轮重新采集整块。</summary>
    bool IsScanned { get; set; }
}

/// <summary>测点。</summary>
public interface ITag : ITagNode
{
    /// <summary>当前值；写入会把测点标为脏，由入口的下一轮写到设备。</summary>
    object? Value { get; set; }

    DateTime Timestamp { get; }

    bool IsDirty { get; }

    /// <summary>是否已采集；置 <c>false</c> 后下一轮重新采集。</summary>
    bool IsScanned { get; set; }
}

/// <summary>
/// RO makes IsReadOnly true. RW is also the result when no node up to the root sets an access mode.
/// </summary>
public enum TagAccessMode
{
    RO,
    RW,
}

/// <summary>通道：经名为 <see cref="Driver"/> 的驱动到达一台设备。</summary>
public sealed record TagChannel(string Name, string Driver);

/// <summary>项目文件里一个节点的设定；没设的为 <c>null</c>，由祖先节点的设定补上。</summary>
public sealed record TagDescriptor(
    string Name,
    bool IsEntry = false,
    bool IsEnabled = true,
    int? ScanInterval = null,
    TagChannel? Channel = null,
    TagAccessMode? Access = null,
    string? Type = null,
    string? Address = null,
    int? Size = null,
    string? StartAddress = null);
