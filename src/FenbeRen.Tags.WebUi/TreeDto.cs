using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FenbeRen.Tags.WebUi;

/// <summary>A node of the tag tree; the JSON property `kind` tells its type.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(TagGrpNodeDto), "grp")]
[JsonDerivedType(typeof(TagCbntNodeDto), "cbnt")]
[JsonDerivedType(typeof(TagLeafNodeDto), "tag")]
public abstract record TagNodeDto(
  string Path,
  [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)]
  string? Parent,
  int Depth,
  string Name,
  string? ChannelName,
  string AccessMode
);

/// <summary>A group (`grp`). Its settings: EntryKey, IsEntry, IsEnabled, ScanIntervalMs.</summary>
public sealed record TagGrpNodeDto(
  string Path,
  string? Parent,
  int Depth,
  string Name,
  string? ChannelName,
  string AccessMode,
  string? EntryKey,
  bool IsEntry,
  bool IsEnabled,
  int? ScanIntervalMs
) : TagNodeDto(Path, Parent, Depth, Name, ChannelName, AccessMode);

/// <summary>A cbnt block (`cbnt`), scanned as a whole from its start address.</summary>
public sealed record TagCbntNodeDto(
  string Path,
  string? Parent,
  int Depth,
  string Name,
  string? ChannelName,
  string AccessMode,
  bool IsEnabled,
  string? StartAddress
) : TagNodeDto(Path, Parent, Depth, Name, ChannelName, AccessMode);

/// <summary>A test point (`tag`): its address, size and value type (`TagKind`).</summary>
public sealed record TagLeafNodeDto(
  string Path,
  string? Parent,
  int Depth,
  string Name,
  string? ChannelName,
  string AccessMode,
  string TagKind,
  string Address,
  int? TagSize,
  bool IsReadOnly
) : TagNodeDto(Path, Parent, Depth, Name, ChannelName, AccessMode);

/// <summary>The whole tree of nodes.</summary>
public sealed record TreeDto(
  long Epoch,
  bool IsStarted,
  string? RootName,
  IReadOnlyList<TagNodeDto> Nodes
);
