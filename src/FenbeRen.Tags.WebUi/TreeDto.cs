using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FenbeRen.Tags.WebUi;

/// <summary>Полиморфный DTO-узел `KindTagTree`. Дискриминатор — JSON-свойство `kind`.</summary>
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

/// <summary>Папка (`KindTagGrp`). Настройки папки — EntryKey, IsEntry, IsEnabled, ScanIntervalMs.</summary>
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

/// <summary>Вектор-хост области (`KindTagCbntLine`).</summary>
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

/// <summary>Атомарная метка (`KindTag`) — несёт адрес, размер и физическую обёртку-разрядность (`TagKind`).</summary>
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

/// <summary>Полное дерево узлов.</summary>
public sealed record TreeDto(
  long Epoch,
  bool IsStarted,
  string? RootName,
  IReadOnlyList<TagNodeDto> Nodes
);
