using System.Text.Json.Serialization;

namespace FenbeRen.Tags.WebUi;

[JsonSourceGenerationOptions(
    PropertyNamingPolicy       = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter     = true,
    DefaultIgnoreCondition      = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(TreeDto))]
[JsonSerializable(typeof(StateDto))]
[JsonSerializable(typeof(EntryValuesDto))]
[JsonSerializable(typeof(WriteTagValueRequest))]
[JsonSerializable(typeof(RescanTagRequest))]
[JsonSerializable(typeof(CommandResult))]
[JsonSerializable(typeof(DesignerCatalogDto))]
internal sealed partial class TagsStreamJsonContext : JsonSerializerContext
{
}
