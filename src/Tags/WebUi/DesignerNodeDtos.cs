using System.Collections.Generic;

namespace FenbeRen.Tags.WebUi;

/// <summary>
/// A designer node with its fields and the drivers it applies to.
/// </summary>
public sealed record DesignerNodeDto(
	string name,
	string? help,
	IReadOnlyList<DesignerFieldDto> fields,
	IReadOnlyList<string> drivers,
	bool structSupported,
	bool tagReadback,
	string? driverArgumentTip);

/// <summary>
/// A designer field. Every optional constraint may be null.
/// </summary>
public sealed record DesignerFieldDto(
	string Name,
	string? Type,
	string? Kind,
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
