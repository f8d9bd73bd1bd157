using System.Collections.Generic;
using FenbeRen.Tags;
using FenbeRen.Tags.Core;

namespace FenbeRen.Tags.WebUi;

/// <summary>
/// DTO exposed to the browser for a single driver type: field metadata,
/// attribute inventory and default namespace.
/// </summary>
public sealed record DesignerDriverDto(
    string Name,
    string DisplayName,
    string? Namespace,
    string Prefix,
    IReadOnlyList<DesignerFieldDto> Fields,
    IReadOnlyList<DesignerFieldDto> TagAttributes,
    IReadOnlyList<DesignerFieldDto> CbntAttributes);
