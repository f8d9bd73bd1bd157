/*
 * Supplies System.Text.Json with fixed metadata for the web UI's request and DTO types, for
 * read-only lists of those DTOs and for a few primitive types, so that reading and writing run
 * through the delegates set up here. Each public property looks up its metadata once through
 * Options.GetTypeInfo and then keeps it in a backing field. Each Create_ method builds that
 * metadata for the given options. It first asks TryGetTypeInfoForRuntimeCustomConverter and only
 * assembles its own contract when that returns false, then stamps OriginatingResolver on either
 * result. The list writers call per-element handlers, so the output for a list depends on its
 * element type's handler in this same class. WriteTagValueRequest and TreeDto are read only
 * through parameterized constructors, whose parameter tables must stay in step with the argument
 * positions their creators use.
 */
#pragma warning disable 0162, 0219, 0414, 1591, 8073, 8603, 8604, 8631, 8613, 8762, 8765, 8767, 9107, CS0219

namespace FenbeRen.Tags.WebUi
{
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Collections.Generic;
    using global::System.Reflection;

    internal sealed partial class TagsStreamJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Describes TreeDto's four constructor parameters in positional order. Each Position must
        /// equal the index the constructor delegate reads from its argument array, and each Name is
        /// what incoming JSON members are matched against. None has a default. If the JSON lacks a
        /// member, its slot receives the DefaultValue given here: 0 for Epoch, false for IsStarted,
        /// and null for RootName and Nodes.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] TreeDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Epoch",
                ParameterType = typeof(long),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default(long),
            },
            new()
            {
                Name = "IsStarted",
                ParameterType = typeof(bool),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default(bool),
            },
            new()
            {
                Name = "RootName",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
            },
            new()
            {
                Name = "Nodes",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
            },
        };

        /// <summary>
        /// Returns WriteTagValueRequest metadata. It is fetched from Options on the first read and
        /// kept in _WriteTagValueRequest, so later reads skip the lookup. The ??= step is not
        /// atomic. Two first reads on different threads can both call GetTypeInfo, and the last
        /// assignment is the one that stays.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::FenbeRen.Tags.WebUi.WriteTagValueRequest> WriteTagValueRequest
        {
            get => _WriteTagValueRequest ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::FenbeRen.Tags.WebUi.WriteTagValueRequest>)Options.GetTypeInfo(typeof(global::FenbeRen.Tags.WebUi.WriteTagValueRequest));
        }

        /// <summary>
        /// Builds WriteTagValueRequest metadata for the given options. If
        /// TryGetTypeInfoForRuntimeCustomConverter supplies metadata, that is used unchanged.
        /// Otherwise an object contract is assembled from the creator, property, parameter and
        /// write delegates set below.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::FenbeRen.Tags.WebUi.WriteTagValueRequest> Create_WriteTagValueRequest(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::FenbeRen.Tags.WebUi.WriteTagValueRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::FenbeRen.Tags.WebUi.WriteTagValueRequest> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::FenbeRen.Tags.WebUi.WriteTagValueRequest>
                {
                    // ObjectCreator stays null because the type is built only through its
                    // two-argument constructor. The next delegate receives the read values in an
                    // array ordered by WriteTagValueRequestCtorParamInit. It casts args[0] to the
                    // path and args[1] to the raw text. For a payload with Path "a/b" and Raw
                    // "42", args is ["a/b", "42"], which yields new WriteTagValueRequest("a/b",
                    // "42"). Changing the parameter positions without changing these casts would
                    // swap the two values.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::FenbeRen.Tags.WebUi.WriteTagValueRequest((string)args[0],(string)args[1]),
                    PropertyMetadataInitializer = _ => WriteTagValueRequestPropInit(options),
                    ConstructorParameterMetadataInitializer = WriteTagValueRequestCtorParamInit,
                    SerializeHandler = WriteTagValueRequestSerializeHandler
                };

                // CreateObjectInfo combines the options with the values above. The type sets no
                // number-handling override of its own, so NumberHandling is left null and the
                // options' setting applies.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::FenbeRen.Tags.WebUi.WriteTagValueRequest>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so the metadata records this context as its source whether it
            // was built here or came from the converter check.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes WriteTagValueRequest's two string properties. Neither has a custom converter,
        /// an ignore condition or a JsonPropertyName, so each JSON name comes from PropertyName,
        /// passed through the options' naming policy.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] WriteTagValueRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::FenbeRen.Tags.WebUi.WriteTagValueRequest),
                Converter = null,
                Getter = static obj => ((global::FenbeRen.Tags.WebUi.WriteTagValueRequest)obj).Path,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Path",
                JsonPropertyName = null
            };
            // Path fills slot 0 and Raw fills slot 1 of the fixed two-element array. Adding a
            // property means raising the array size above as well, or the extra assignment runs
            // past its end.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::FenbeRen.Tags.WebUi.WriteTagValueRequest),
                Converter = null,
                Getter = static obj => ((global::FenbeRen.Tags.WebUi.WriteTagValueRequest)obj).Raw,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Raw",
                JsonPropertyName = null
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        /// <summary>
        /// Writes a WriteTagValueRequest straight to the writer without consulting property
        /// metadata. A null request becomes JSON null. Otherwise an object is written in which a
        /// null Path or Raw is left out entirely rather than written as null. With Path "a/b" and
        /// Raw null, the output holds only the member named by PropName_path.
        /// </summary>
        private void WriteTagValueRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::FenbeRen.Tags.WebUi.WriteTagValueRequest? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Each property is read once into a local, so the null check and the write see the
            // same value.
            var __value_Path = value.Path;
            if (__value_Path != null)
            {
                writer.WriteString(PropName_path, __value_Path);
            }
            var __value_Raw = value.Raw;
            if (__value_Raw != null)
            {
                writer.WriteString(PropName_raw, __value_Raw);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Parameter table for WriteTagValueRequest's two-argument constructor. Positions 0 and 1
        /// must match args[0] and args[1] in the creator delegate. Neither parameter has a default,
        /// so a member absent from the JSON reaches the constructor as null. That is also what a
        /// null member comes back as after the write handler has left it out.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] WriteTagValueRequestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Path",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
            },
            new()
            {
                Name = "Raw",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
            },
        };

        /// <summary>
        /// Metadata for a read-only list of ContainerFlagDto. It is kept in
        /// _IReadOnlyListContainerFlagDto after the first Options lookup.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>> IReadOnlyListContainerFlagDto
        {
            get => _IReadOnlyListContainerFlagDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>));
        }

        /// <summary>
        /// Builds the list contract for ContainerFlagDto unless the converter check supplies one.
        /// The element type given to CreateIEnumerableInfo must match the list's element type.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>> Create_IReadOnlyListContainerFlagDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>>
                {
                    // With a null ObjectCreator, creating the list instance on read is left to the
                    // library. The handler is used only for writing.
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListContainerFlagDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>, global::FenbeRen.Tags.WebUi.ContainerFlagDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes the list as a JSON array in enumeration order, handing each element to
        /// ContainerFlagDtoSerializeHandler. A null list becomes JSON null and an empty list
        /// becomes []. A null element is passed on unchanged, so how it appears depends on that
        /// element handler.
        /// </summary>
        private void IReadOnlyListContainerFlagDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.ContainerFlagDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::FenbeRen.Tags.WebUi.ContainerFlagDto element in value)
            {
                ContainerFlagDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Same caching pattern for lists of DesignerDriverDto. The backing field stays null until
        /// the first read.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>> IReadOnlyListDesignerDriverDto
        {
            get => _IReadOnlyListDesignerDriverDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>));
        }

        /// <summary>
        /// List contract for DesignerDriverDto. This path is taken only when
        /// TryGetTypeInfoForRuntimeCustomConverter returns false.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>> Create_IReadOnlyListDesignerDriverDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListDesignerDriverDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>, global::FenbeRen.Tags.WebUi.DesignerDriverDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Array writer for DesignerDriverDto lists. Each element's form is decided by
        /// DesignerDriverDtoSerializeHandler, so changing that handler changes every element
        /// written here.
        /// </summary>
        private void IReadOnlyListDesignerDriverDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerDriverDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::FenbeRen.Tags.WebUi.DesignerDriverDto element in value)
            {
                DesignerDriverDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for lists of DesignerFieldDto, fetched through Options on the first
        /// read.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>> IReadOnlyListDesignerFieldDto
        {
            get => _IReadOnlyListDesignerFieldDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>));
        }

        /// <summary>
        /// Builds DesignerFieldDto list metadata. NumberHandling is cleared to null, so the
        /// options' number handling applies to the list.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>> Create_IReadOnlyListDesignerFieldDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListDesignerFieldDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>, global::FenbeRen.Tags.WebUi.DesignerFieldDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes DesignerFieldDto lists. A null list gives null and an empty list gives [].
        /// Otherwise each element is written in order by DesignerFieldDtoSerializeHandler.
        /// </summary>
        private void IReadOnlyListDesignerFieldDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerFieldDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::FenbeRen.Tags.WebUi.DesignerFieldDto element in value)
            {
                DesignerFieldDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for lists of DesignerNodeDto.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>> IReadOnlyListDesignerNodeDto
        {
            get => _IReadOnlyListDesignerNodeDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>));
        }

        /// <summary>
        /// Builds DesignerNodeDto list metadata. OriginatingResolver is set after the if block, so
        /// it is applied whichever branch produced the metadata.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>> Create_IReadOnlyListDesignerNodeDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListDesignerNodeDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>, global::FenbeRen.Tags.WebUi.DesignerNodeDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes DesignerNodeDto lists by delegating each element to
        /// DesignerNodeDtoSerializeHandler, keeping the list's order.
        /// </summary>
        private void IReadOnlyListDesignerNodeDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.DesignerNodeDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::FenbeRen.Tags.WebUi.DesignerNodeDto element in value)
            {
                DesignerNodeDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for lists of TagNodeDto. This is the same list type that TreeDto's Nodes
        /// constructor parameter declares.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>> IReadOnlyListTagNodeDto
        {
            get => _IReadOnlyListTagNodeDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>));
        }

        /// <summary>
        /// Builds TagNodeDto list metadata, with the same fallback to
        /// TryGetTypeInfoForRuntimeCustomConverter as the other lists.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>> Create_IReadOnlyListTagNodeDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTagNodeDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>, global::FenbeRen.Tags.WebUi.TagNodeDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes TagNodeDto lists as a JSON array. A null list becomes JSON null.
        /// </summary>
        private void IReadOnlyListTagNodeDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagNodeDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::FenbeRen.Tags.WebUi.TagNodeDto element in value)
            {
                // Unlike the other lists, each element goes through JsonSerializer.Serialize with
                // the TagNodeDto metadata property. The element is therefore written by whatever
                // converter or handler that metadata selects, not by a fixed method call here. The
                // first such call also triggers that property's lazy lookup.
                global::System.Text.Json.JsonSerializer.Serialize(writer, element, TagNodeDto);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for lists of TagValueDto.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>> IReadOnlyListTagValueDto
        {
            get => _IReadOnlyListTagValueDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>));
        }

        /// <summary>
        /// Builds TagValueDto list metadata. The second type argument to CreateIEnumerableInfo
        /// names TagValueDto as the element type.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>> Create_IReadOnlyListTagValueDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTagValueDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>, global::FenbeRen.Tags.WebUi.TagValueDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes TagValueDto lists. Each element is handed to TagValueDtoSerializeHandler in
        /// order, between the array's start and end.
        /// </summary>
        private void IReadOnlyListTagValueDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::FenbeRen.Tags.WebUi.TagValueDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::FenbeRen.Tags.WebUi.TagValueDto element in value)
            {
                TagValueDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for read-only lists of strings.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> IReadOnlyListString
        {
            get => _IReadOnlyListString ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<string>));
        }

        /// <summary>
        /// Builds string list metadata. Reading elements relies on the library's string handling,
        /// since no element delegate is given here.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> Create_IReadOnlyListString(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<string>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListStringSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<string>, string>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a string list as a JSON array. A null list as a whole becomes null.
        /// </summary>
        private void IReadOnlyListStringSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<string>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (string element in value)
            {
                // WriteStringValue writes a null element as JSON null, so a list holding "a" and
                // null becomes ["a",null].
                writer.WriteStringValue(element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for DateTime values.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime> DateTime
        {
            get => _DateTime ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime>)Options.GetTypeInfo(typeof(global::System.DateTime));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime> Create_DateTime(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTime>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime> jsonTypeInfo))
            {
                // A plain value contract that uses the library's built-in DateTime converter,
                // unless the converter check has already supplied metadata.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTime>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for int values.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            get => _Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                // Uses the library's Int32Converter. Reading a JSON number that has a fractional
                // part or lies outside int's range fails rather than truncating.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for int?, which is distinct from the int metadata above.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?> NullableInt32
        {
            get => _NullableInt32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?>)Options.GetTypeInfo(typeof(int?));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?> Create_NullableInt32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?> jsonTypeInfo))
            {
                // GetNullableConverter<int> wraps the int converter for the given options. JSON
                // null reads as a null int? and a number such as 5 reads as 5. Writing mirrors
                // this.
                global::System.Text.Json.Serialization.JsonConverter? converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<int>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for long values, the type of TreeDto's Epoch parameter.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> Int64
        {
            get => _Int64 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long>)Options.GetTypeInfo(typeof(long));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> Create_Int64(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<long>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> jsonTypeInfo))
            {
                // Uses the library's Int64Converter, which covers long's full range. A number
                // outside that range fails to read instead of wrapping.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<long>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int64Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for string values.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String
        {
            get => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                // Uses the library's StringConverter, under which JSON null reads as a null
                // string.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
