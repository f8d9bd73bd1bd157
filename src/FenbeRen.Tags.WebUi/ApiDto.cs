using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenbeRen.Tags.WebUi;

public sealed record TreeDto(
    long Epoch,
    bool IsStarted,
    string? RootName,
    IReadOnlyList<TagNodeDto> Nodes);

public abstract record TagNodeDto(
    string Path,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    string? Parent,
    int Depth,
    string? Name,
    string? ChannelName,
    string? AccessMode);

public sealed record TagLeafNodeDto(
    string Path,
    string? Parent,
    int Depth,
    string? Name,
    string? ChannelName,
    string? AccessMode,
    string? TagKind,
    string? Address,
    int? TagSize,
    bool IsReadOnly)
    : TagNodeDto(Path, Parent, Depth, Name, ChannelName, AccessMode);

public sealed record TagValueDto(
    string Path,
    string? TagKind,
    string? Raw,
    DateTime TimestampUtc,
    bool IsDirty,
    bool IsScanned);
