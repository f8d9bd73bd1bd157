using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenbeRen.Tags.WebUi
{
    [JsonSerializable(typeof(TreeDto))][JsonSerializable(typeof(StateDto))][JsonSerializable(typeof(EntryValuesDto))]
    [JsonSerializable(typeof(WriteTagValueRequest))][JsonSerializable(typeof(RescanTagRequest))][JsonSerializable(typeof(CommandResult))][JsonSerializable(typeof(DesignerCatalogDto))]
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UseStringEnumConverter = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    internal sealed partial class TagsStreamJsonContext : JsonSerializerContext { }
}
