using System;
using System.Collections.Generic;

namespace FenbeRen.Tags.WebUi;

/// <summary>One row of the data grid: a tag's placement and most-recent value.</summary>
public sealed record TagValueDto(
    string Path,
    string TagKind,
    string? Raw,
    DateTime TimestampUtc,
    bool IsDirty,
    bool IsScanned);

/// <summary>Enable flag on a container.</summary>
public sealed record ContainerFlagDto(string Path, bool IsEnabled);

/// <summary>A full-snapshot or partial delivery for one entry.
/// <c>Full = true</c> means <c>Values</c> / <c>ContainerFlags</c> are
/// a complete snapshot.</summary>
public sealed record EntryValuesDto(
    long Epoch,
    string Entry,
    long Seq,
    DateTime SampledAtUtc,
    bool Full,
    IReadOnlyList<TagValueDto> Values,
    IReadOnlyList<ContainerFlagDto>? ContainerFlags);
