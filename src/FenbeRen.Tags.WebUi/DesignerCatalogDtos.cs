/*
 * Records that describe the designer catalog returned as JSON. The catalog is versioned and holds
 * a root node, a flat list of nodes, the drivers and the tag types. Nodes list their children as
 * plain strings, and fields can nest further fields through Children. AppliesToTypes and
 * AppliesToDrivers may be omitted.
 */
namespace FenbeRen.Tags.WebUi;

public sealed record DesignerCatalogDto(
    int Version,
    DesignerNodeDto Root,
    IReadOnlyList<DesignerNodeDto> Nodes,
    IReadOnlyList<DesignerDriverDto> Drivers,
    IReadOnlyList<string> TagTypes);

public sealed record DesignerNodeDto(
    string Name,
    string? Label,
    IReadOnlyList<DesignerFieldDto> Attributes,
    IReadOnlyList<string> Children,
    bool AllowsForeignElements,
    bool AllowsCustomAttributes,
    string? TextContent);

public sealed record DesignerFieldDto(
    string Name,
    string? Type,
    string Kind,
    bool Required,
    string? Default,
    IReadOnlyList<string>? EnumValues,
    decimal? Min,
    decimal? Max,
    int? MinLength,
    string? Label,
    int? Order,
    string? Group,
    string? Placeholder,
    string? Help,
    IReadOnlyList<DesignerFieldDto>? Children,
    IReadOnlyList<string>? AppliesToTypes = null,
    IReadOnlyList<string>? AppliesToDrivers = null);
