/*
 * Supplies System.Text.Json serialization metadata for the tags web contracts: the tree, state,
 * entry-values and designer-catalog payloads, the write and rescan requests, and the command
 * result. Property names are camelCase, null members are left out when writing, and enums are
 * written as strings. A serializer call reaches the public GetTypeInfo(Type), which goes through
 * the Options instance; the explicit IJsonTypeInfoResolver.GetTypeInfo then matches the requested
 * type against a fixed list and calls one Create_ method per type. The private static helpers find
 * a converter registered on the options and turn a converter factory into a concrete converter, so
 * a type can be handled by such a converter instead. The pre-encoded property names at the end are
 * static and shared by every instance.
 */
#nullable enable
namespace FenbeRen.Tags.WebUi;

[global::System.Text.Json.Serialization.JsonSourceGenerationOptions(
    PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.TreeDto))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.StateDto))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.EntryValuesDto))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.WriteTagValueRequest))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.RescanTagRequest))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.CommandResult))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::FenbeRen.Tags.WebUi.DesignerCatalogDto))]
[global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "8.0.15.2219")]
sealed partial class TagsStreamJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Default <see cref="TagsStreamJsonContext"/> for parameterless <see cref="global::System.Text.Json.JsonSerializer"/> serialization methods.
    /// </summary>
    public static global::FenbeRen.Tags.WebUi.TagsStreamJsonContext Default { get; } = new global::FenbeRen.Tags.WebUi.TagsStreamJsonContext(new global::System.Text.Json.JsonSerializerOptions(s_defaultOptions));

    /// <summary>
    /// The default serialization options applicable to this instance.
    /// </summary>
    protected override global::System.Text.Json.JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

    /// <summary>
    /// Default options for this context: camelCase names and WhenWritingNull, the same two settings
    /// given in the JsonSourceGenerationOptions attribute. GeneratedSerializerOptions exposes this
    /// instance, and Default is built from a copy made with the JsonSerializerOptions copy
    /// constructor, so later changes to that copy do not touch this static object.
    /// </summary>
    private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new()
    {
        DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = global::System.Text.Json.JsonNamingPolicy.CamelCase,
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="TagsStreamJsonContext"/> class.
    /// </summary>
    public TagsStreamJsonContext()
        : base(null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TagsStreamJsonContext"/> class
    /// with a specified <see cref="global::System.Text.Json.JsonSerializerOptions"/>.
    /// </summary>
    public TagsStreamJsonContext(global::System.Text.Json.JsonSerializerOptions options)
        : base(options)
    {
    }

    /// <summary>
    /// Succeeds only when some converter registered in options.Converters can handle
    /// TJsonMetadataType; the converter is then wrapped as value metadata, so it serializes the
    /// type as a single unit in place of any per-property metadata. On false the out value is null
    /// and must not be used.
    /// </summary>
    private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
    {
        // Finds the first matching registered converter, with any factory already expanded to a
        // concrete converter.
        global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
        if (converter != null)
        {
            // CreateValueInfo binds the converter to these options, so the result is only valid
            // for this options instance.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
            return true;
        }

        // An out parameter has to be assigned on every path; null! silences the nullable warning,
        // and callers must check the return value before reading jsonTypeInfo.
        jsonTypeInfo = null!;
        return false;
    }

    /// <summary>
    /// Walks options.Converters in registration order and stops at the first converter whose
    /// CanConvert accepts the type. For example, if the converters at index 0 and index 2 both
    /// accept decimal, index 0 wins and index 2 is never consulted. Returns null when the list is
    /// empty or nothing matches.
    /// </summary>
    private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
    {
        for (int i = 0; i < options.Converters.Count; i++)
        {
            // A null entry in the list is possible, so the check below uses ?. and compares with
            // true; a null converter gives null, which is not true, and the loop moves on.
            global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
            if (converter?.CanConvert(type) == true)
            {
                // CanConvert was just checked, so validation is turned off to avoid calling it a
                // second time.
                return ExpandConverter(type, converter, options, validateCanConvert: false);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a converter that can be used directly for type. A plain converter comes back
    /// unchanged; a JsonConverterFactory is asked to build the concrete converter for type.
    /// </summary>
    private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
    {
        // Skipped when validateCanConvert is false. A caller passing true gets an
        // InvalidOperationException naming both the converter and the type if they don't match.
        if (validateCanConvert && !converter.CanConvert(type))
        {
            throw new global::System.InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
        }

        if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
        {
            // Only one level of expansion is done: the factory's result is never expanded again.
            converter = factory.CreateConverter(type, options)!;
            // A factory that returns null or another factory is rejected, so the method never
            // returns null and never returns a factory. The ! above only hides the nullable
            // warning; this check is what actually catches null.
            if (converter is null || converter is global::System.Text.Json.Serialization.JsonConverterFactory)
            {
                throw new global::System.InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
            }
        }

        return converter;
    }

    /// <inheritdoc/>
    public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
    {
        // The TryGetTypeInfo return value is ignored, because typeInfo is null whenever lookup
        // fails. A type with no metadata gives null, not an exception.
        Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? typeInfo);
        return typeInfo;
    }

    /// <summary>
    /// Matching uses exact Type equality, not assignability. A List&lt;string&gt; instance
    /// requested as its own runtime type does not match IReadOnlyList&lt;string&gt;, and a subtype
    /// of TagNodeDto not listed here does not match TagNodeDto. Every branch tests a different
    /// type, so the order of the checks never changes the result.
    /// </summary>
    global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
    {
        // The chain covers more than the seven root types in the JsonSerializable attributes. It
        // also handles the primitive, nullable, element and collection types those payloads are
        // built from, such as bool, long, DateTime, int?, string and IReadOnlyList<TagValueDto>.
        if (type == typeof(bool))
        {
            return Create_Boolean(options);
        }

        if (type == typeof(decimal))
        {
            return Create_Decimal(options);
        }

        // decimal? is a separate Type from decimal, so each gets its own entry. The same holds for
        // int? and int further down.
        if (type == typeof(global::System.Nullable<decimal>))
        {
            return Create_NullableDecimal(options);
        }

        if (type == typeof(global::System.Nullable<int>))
        {
            return Create_NullableInt32(options);
        }

        if (type == typeof(long))
        {
            return Create_Int64(options);
        }

        if (type == typeof(global::System.DateTime))
        {
            return Create_DateTime(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.CommandResult))
        {
            return Create_CommandResult(options);
        }

        // The interface type itself is matched here; the entry for the element type
        // ContainerFlagDto comes right after.
        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>))
        {
            return Create_IReadOnlyListContainerFlagDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.ContainerFlagDto))
        {
            return Create_ContainerFlagDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.DesignerCatalogDto))
        {
            return Create_DesignerCatalogDto(options);
        }

        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>))
        {
            return Create_IReadOnlyListDesignerDriverDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.DesignerDriverDto))
        {
            return Create_DesignerDriverDto(options);
        }

        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>))
        {
            return Create_IReadOnlyListDesignerFieldDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.DesignerFieldDto))
        {
            return Create_DesignerFieldDto(options);
        }

        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>))
        {
            return Create_IReadOnlyListDesignerNodeDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.DesignerNodeDto))
        {
            return Create_DesignerNodeDto(options);
        }

        // Both the element type string and IReadOnlyList<string> have entries, because a list and
        // its elements each need their own metadata.
        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<string>))
        {
            return Create_IReadOnlyListString(options);
        }

        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>))
        {
            return Create_IReadOnlyListTagNodeDto(options);
        }

        if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>))
        {
            return Create_IReadOnlyListTagValueDto(options);
        }

        if (type == typeof(int))
        {
            return Create_Int32(options);
        }

        if (type == typeof(string))
        {
            return Create_String(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.EntryValuesDto))
        {
            return Create_EntryValuesDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.RescanTagRequest))
        {
            return Create_RescanTagRequest(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.StateDto))
        {
            return Create_StateDto(options);
        }

        // The three derived node types come before TagNodeDto, but because matching is by exact
        // equality, moving TagNodeDto above them would change nothing.
        if (type == typeof(global::FenbeRen.Tags.WebUi.TagCbntNodeDto))
        {
            return Create_TagCbntNodeDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.TagGrpNodeDto))
        {
            return Create_TagGrpNodeDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.TagLeafNodeDto))
        {
            return Create_TagLeafNodeDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.TagNodeDto))
        {
            return Create_TagNodeDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.TagValueDto))
        {
            return Create_TagValueDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.TreeDto))
        {
            return Create_TreeDto(options);
        }

        if (type == typeof(global::FenbeRen.Tags.WebUi.WriteTagValueRequest))
        {
            return Create_WriteTagValueRequest(options);
        }

        // Returning null tells the caller this resolver has no metadata for the type; the public
        // GetTypeInfo above then gives null as well.
        return null;
    }

    /// <summary>
    /// Property names encoded once as JsonEncodedText and kept for the life of the process, so
    /// writing a name does not repeat the escaping each time. Every string here uses only ASCII
    /// letters, so the encoded form equals the plain text.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText PropName_ok = global::System.Text.Json.JsonEncodedText.Encode("ok");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_error = global::System.Text.Json.JsonEncodedText.Encode("error");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_path = global::System.Text.Json.JsonEncodedText.Encode("path");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_isEnabled = global::System.Text.Json.JsonEncodedText.Encode("isEnabled");
    /// <summary>
    /// Each string is already camelCase, matching the naming policy, for example isEnabled,
    /// tagTypes and scanIntervalMs.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText PropName_version = global::System.Text.Json.JsonEncodedText.Encode("version");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_root = global::System.Text.Json.JsonEncodedText.Encode("root");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_nodes = global::System.Text.Json.JsonEncodedText.Encode("nodes");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_drivers = global::System.Text.Json.JsonEncodedText.Encode("drivers");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_tagTypes = global::System.Text.Json.JsonEncodedText.Encode("tagTypes");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_name = global::System.Text.Json.JsonEncodedText.Encode("name");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_displayName = global::System.Text.Json.JsonEncodedText.Encode("displayName");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_namespace = global::System.Text.Json.JsonEncodedText.Encode("namespace");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_prefix = global::System.Text.Json.JsonEncodedText.Encode("prefix");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_fields = global::System.Text.Json.JsonEncodedText.Encode("fields");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_tagAttributes = global::System.Text.Json.JsonEncodedText.Encode("tagAttributes");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_cbntAttributes = global::System.Text.Json.JsonEncodedText.Encode("cbntAttributes");
    /// <summary>
    /// type and default are reserved words in C#, but as JSON property names they are plain strings
    /// and need no escaping.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText PropName_type = global::System.Text.Json.JsonEncodedText.Encode("type");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_kind = global::System.Text.Json.JsonEncodedText.Encode("kind");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_required = global::System.Text.Json.JsonEncodedText.Encode("required");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_default = global::System.Text.Json.JsonEncodedText.Encode("default");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_enumValues = global::System.Text.Json.JsonEncodedText.Encode("enumValues");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_min = global::System.Text.Json.JsonEncodedText.Encode("min");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_max = global::System.Text.Json.JsonEncodedText.Encode("max");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_minLength = global::System.Text.Json.JsonEncodedText.Encode("minLength");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_label = global::System.Text.Json.JsonEncodedText.Encode("label");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_order = global::System.Text.Json.JsonEncodedText.Encode("order");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_group = global::System.Text.Json.JsonEncodedText.Encode("group");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_placeholder = global::System.Text.Json.JsonEncodedText.Encode("placeholder");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_help = global::System.Text.Json.JsonEncodedText.Encode("help");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_children = global::System.Text.Json.JsonEncodedText.Encode("children");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_appliesToTypes = global::System.Text.Json.JsonEncodedText.Encode("appliesToTypes");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_appliesToDrivers = global::System.Text.Json.JsonEncodedText.Encode("appliesToDrivers");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_attributes = global::System.Text.Json.JsonEncodedText.Encode("attributes");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_allowsForeignElements = global::System.Text.Json.JsonEncodedText.Encode("allowsForeignElements");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_allowsCustomAttributes = global::System.Text.Json.JsonEncodedText.Encode("allowsCustomAttributes");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_textContent = global::System.Text.Json.JsonEncodedText.Encode("textContent");
    /// <summary>
    /// One field exists for each distinct name, with no duplicates; the field name is always
    /// PropName_ followed by the exact JSON text.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText PropName_epoch = global::System.Text.Json.JsonEncodedText.Encode("epoch");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_entry = global::System.Text.Json.JsonEncodedText.Encode("entry");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_seq = global::System.Text.Json.JsonEncodedText.Encode("seq");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_sampledAtUtc = global::System.Text.Json.JsonEncodedText.Encode("sampledAtUtc");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_full = global::System.Text.Json.JsonEncodedText.Encode("full");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_values = global::System.Text.Json.JsonEncodedText.Encode("values");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_containerFlags = global::System.Text.Json.JsonEncodedText.Encode("containerFlags");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_isStarted = global::System.Text.Json.JsonEncodedText.Encode("isStarted");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_projectRoot = global::System.Text.Json.JsonEncodedText.Encode("projectRoot");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_startAddress = global::System.Text.Json.JsonEncodedText.Encode("startAddress");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_parent = global::System.Text.Json.JsonEncodedText.Encode("parent");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_depth = global::System.Text.Json.JsonEncodedText.Encode("depth");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_channelName = global::System.Text.Json.JsonEncodedText.Encode("channelName");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_accessMode = global::System.Text.Json.JsonEncodedText.Encode("accessMode");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_entryKey = global::System.Text.Json.JsonEncodedText.Encode("entryKey");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_isEntry = global::System.Text.Json.JsonEncodedText.Encode("isEntry");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_scanIntervalMs = global::System.Text.Json.JsonEncodedText.Encode("scanIntervalMs");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_tagKind = global::System.Text.Json.JsonEncodedText.Encode("tagKind");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_address = global::System.Text.Json.JsonEncodedText.Encode("address");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_tagSize = global::System.Text.Json.JsonEncodedText.Encode("tagSize");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_isReadOnly = global::System.Text.Json.JsonEncodedText.Encode("isReadOnly");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_raw = global::System.Text.Json.JsonEncodedText.Encode("raw");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_timestampUtc = global::System.Text.Json.JsonEncodedText.Encode("timestampUtc");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_isDirty = global::System.Text.Json.JsonEncodedText.Encode("isDirty");
    private static readonly global::System.Text.Json.JsonEncodedText PropName_isScanned = global::System.Text.Json.JsonEncodedText.Encode("isScanned");
    /// <summary>
    /// The last of the names; any new entry follows the same pattern of one static readonly
    /// JsonEncodedText per JSON property name.
    /// </summary>
    private static readonly global::System.Text.Json.JsonEncodedText PropName_rootName = global::System.Text.Json.JsonEncodedText.Encode("rootName");
}
