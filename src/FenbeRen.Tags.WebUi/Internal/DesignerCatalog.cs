/*
 * Builds a designer catalog from XML Schema text alone, once and on first request. Build gathers
 * the core schema contents and then each provider's contents. It reads their xs:appinfo
 * annotations into one lookup table with LINQ to XML and compiles the same texts into one
 * XmlSchemaSet. NodeCollector walks the compiled type graph depth-first from the global Project
 * element to produce the structure nodes. CollectDrivers turns every target namespace whose schema
 * text declares a driver into a driver entry with its panels. Both paths use the shared
 * SchemaAnnotations table for labels, order, group, placeholder and help, and both reduce simple
 * types through DescribeSimpleType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace FenbeRen.Tags.WebUi.Internal;

/// <summary>
/// 从 schema 本身推导出设计器向导需要的元数据，唯一来源是 schema：
/// <para>1. 结构：从核心 schema 的 <c>&lt;Project&gt;</c> 全局元素声明起算，沿元素/类型遍历得到
/// 各节点、节点上能填的属性以及它的子元素。</para>
/// <para>2. 驱动：所有 schema（核心加各实现层）编译到一起，声明了 <c>&lt;driver&gt;</c> 的目标命名空间
/// 各算一个驱动；驱动的属性取自同一 appinfo 里的 <c>&lt;tagAttribute&gt;</c> 与 <c>&lt;cbntAttribute&gt;</c> 声明。</para>
/// </summary>
internal sealed class DesignerCatalog
{
    /// <summary>元数据版本号。</summary>
    public const int CurrentVersion = 1;

    /// <summary>项目文件的根元素名。</summary>
    public const string RootElementName = "Project";

    /// <summary>
    /// Holds the built catalog. The factory runs on the first read of Catalog, and with the default
    /// Lazy mode it runs once even under concurrent reads. An exception it throws is cached and
    /// rethrown on later reads.
    /// </summary>
    private readonly Lazy<DesignerCatalogDto> _catalog;

    /// <param name="providers">各实现层；只用作附加 schema 来源（见 <see cref="ITagsProjectSchemaProvider.GetSchemaContents"/>）。</param>
    public DesignerCatalog(IEnumerable<ITagsProjectSchemaProvider>? providers = null)
    {
        // The providers sequence is captured here and only enumerated inside Build, so a lazily
        // produced sequence is walked at the first Catalog access rather than at construction.
        _catalog = new Lazy<DesignerCatalogDto>(() => Build(providers));
    }

    /// <summary>设计器当前加载的目录。</summary>
    public DesignerCatalogDto Catalog => _catalog.Value;

    /// <summary>
    /// Order matters here: annotations are read from the raw texts before compilation. A malformed
    /// text is skipped silently by that read and then surfaces as an exception from Compile.
    /// </summary>
    private static DesignerCatalogDto Build(IEnumerable<ITagsProjectSchemaProvider>? providers)
    {
        var sources = new List<(string Namespace, string Content)>();
        // Core contents come first. In the annotation and driver tables, keys are assigned by
        // overwriting, so a later provider text with the same target namespace and key replaces
        // the core entry.
        sources.AddRange(TagsProjectSchema.GetSchemaContents());
        if (providers is not null)
        {
            foreach (var provider in providers)
                sources.AddRange(provider.GetSchemaContents());
        }

        var annotations = new SchemaAnnotations(sources);
        var set = Compile(sources);

        // The lookup uses a name with no namespace, so the root must be declared in a schema
        // without a target namespace. The object table yields null when the name is absent, which
        // the null-coalescing operator turns into the exception.
        var root = set.GlobalElements[new XmlQualifiedName(RootElementName)] as XmlSchemaElement
                   ?? throw new InvalidOperationException($"核心 schema 里没有 <{RootElementName}> 的全局元素声明，无法构建设计器元数据。");

        // 结构只从核心 schema 的根元素走出来。
        var collector = new NodeCollector(annotations);
        // Visit adds the element it is given before visiting any child, so the root always lands
        // at Nodes[0]. The Root and Skip(1) split in the return relies on this.
        collector.Visit(root);

        // 驱动按目标命名空间各自定清单。
        var drivers = CollectDrivers(set, annotations);

        return new DesignerCatalogDto(
            Version: CurrentVersion,
            Root: collector.Nodes[0],
            Nodes: [.. collector.Nodes.Skip(1)],
            Drivers: drivers,
            TagTypes: BuiltinTagTypes()
        );
    }

    /// <summary>把所有 schema 编译成一个 XmlSchemaSet。</summary>
    private static XmlSchemaSet Compile(IEnumerable<(string Namespace, string Content)> sources)
    {
        var set = new XmlSchemaSet();
        foreach (var (ns, content) in sources)
        {
            using var textReader = new StringReader(content);
            using var reader = XmlReader.Create(textReader);
            try
            {
                // XmlSchema.Read is given no validation handler, so a schema error is thrown
                // rather than reported. The catch wraps it with the source's namespace for
                // context.
                set.Add(XmlSchema.Read(reader, null));
            }
            catch (Exception ex) when (ex is XmlSchemaException or XmlException)
            {
                throw new InvalidOperationException($"无法解析 schema \"{ns}\"：{ex.Message}", ex);
            }
        }

        // Compile resolves types, particles and attribute uses across all added schemas; its own
        // schema errors propagate unwrapped. ElementSchemaType, ContentTypeParticle and
        // AttributeUses, which are read later, are only filled after this call.
        set.Compile();
        return set;
    }

    /// <summary>
    /// 清单里的已知 typeName。
    /// </summary>
    private static IReadOnlyList<string> BuiltinTagTypes()
        =>
        [
            "BIT", "BYTE", "INT16", "UINT16", "INT32", "UINT32", "INT64", "UINT64", "FLOAT", "DOUBLE",
            "STR", "DI", "DO"
        ];

    /// <summary>
    /// 每个声明了 <c>&lt;driver&gt;</c> 的目标命名空间取作一个驱动，同名驱动只取第一次出现的；
    /// 没有声明的命名空间不算驱动。结果按驱动名（序数比较）排序。
    /// </summary>
    private static IReadOnlyList<DesignerDriverDto> CollectDrivers(
        XmlSchemaSet set,
        SchemaAnnotations annotations)
    {
        var drivers = new List<DesignerDriverDto>();
        // Deduplication is on the driver name, not the namespace. If two namespaces declare the
        // same name, only the one enumerated first by set.Schemas() is kept.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (XmlSchema schema in set.Schemas())
        {
            var ns = schema.TargetNamespace;
            // Schemas without a target namespace, such as the one holding Project, never count as
            // drivers.
            if (string.IsNullOrEmpty(ns))
                continue;

            // A namespace yields a driver only if its annotation text declared a driver element
            // with a non-blank name.
            var meta = annotations.GetDriver(ns);
            if (meta is null || !seen.Add(meta.Name))
                continue;

            // schema.Elements.Values 是该命名空间顶层的全部元素声明，各自成为一个面板。
            var panels = new List<DesignerFieldDto>();
            foreach (XmlSchemaElement element in schema.Elements.Values)
            {
                // Top-level elements are passed with required false; requiredness from minOccurs
                // applies only to nested children inside DescribeElement.
                panels.Add(DescribeElement(element, ns, annotations, required: false));
            }

            // A missing display name falls back to the driver name, and a missing prefix is
            // derived from the namespace. Panels are sorted by ui order with unordered ones last,
            // and because OrderBy is stable, ties keep table order.
            drivers.Add(new DesignerDriverDto(
                Name: meta.Name,
                DisplayName: meta.DisplayName ?? meta.Name,
                Namespace: ns,
                Prefix: meta.Prefix ?? DerivePrefix(ns),
                Fields: [.. panels.OrderBy(f => f.Order ?? int.MaxValue)],
                TagAttributes: meta.TagAttributes,
                CbntAttributes: meta.CbntAttributes
            ));
        }

        // 与语言文化无关的排序。
        return [.. drivers.OrderBy(d => d.Name, StringComparer.Ordinal)];
    }

    /// <summary>为没有声明前缀的驱动给一个能对上 XSD 字母表的前缀。</summary>
    private static string DerivePrefix(string ns)
    {
        // Takes the text after the last colon; with no colon, LastIndexOf gives -1 and the whole
        // string is used. Example: "urn:x:plc" gives "plc".
        var tail = ns[(ns.LastIndexOf(':') + 1)..];
        var prefix = new string(tail.Where(c => char.IsLetterOrDigit(c) || c is '-' or '.' or '_').ToArray());
        if (prefix.Length == 0)
            return "drv";
        // NCName 不能以数字、连字符、点号开头。
        if (!char.IsLetter(prefix[0]) && prefix[0] is not '_')
            return "d" + prefix;
        return prefix;
    }

    /// <summary>解析一个元素声明成设计器填报字段（叶子或分组）。</summary>
    private static DesignerFieldDto DescribeElement(XmlSchemaElement element, string ns, SchemaAnnotations annotations, bool required)
    {
        var name = element.QualifiedName.Name;
        // Element annotations are looked up under the namespace passed in, so a driver panel finds
        // ui entries recorded from the driver schema text with that target namespace.
        var ui = annotations.ElementUi(ns, name);
        var type = element.ElementSchemaType;

        // A complex element becomes a group whose children are its particle elements. Its
        // attributes and the wildcard flag are not carried into the field.
        if (type is XmlSchemaComplexType complex)
        {
            // The second value, whether a foreign wildcard is allowed, is not used for fields.
            var (children, _) = WalkParticle(complex.ContentTypeParticle);

            // Each child is described recursively in the same namespace and is required when its
            // minOccurs is above zero. The children are then sorted by ui order with unordered
            // ones last.
            return new DesignerFieldDto(
                Name: name,
                Type: null,
                Kind: "group",
                Required: required,
                Default: null,
                EnumValues: null,
                Min: null,
                Max: null,
                MinLength: null,
                Label: ui?.Label,
                Order: ui?.Order,
                Group: ui?.Group,
                Placeholder: ui?.Placeholder,
                Help: ui?.Help,
                Children: [.. children.Select(c => DescribeElement(c, ns, annotations, required: c.MinOccurs > 0)).OrderBy(f => f.Order ?? int.MaxValue)],
                AppliesToTypes: null,
                AppliesToDrivers: null);
        }

        // Anything not complex is cast to a simple type. If the cast yields null,
        // DescribeSimpleType falls back to a plain string shape.
        var shape = DescribeSimpleType(type as XmlSchemaSimpleType);
        return new DesignerFieldDto(
            Name: name,
            Type: shape.Type,
            Kind: shape.Kind,
            Required: required,
            Default: null,
            EnumValues: shape.Enums,
            Min: shape.Min,
            Max: shape.Max,
            MinLength: shape.MinLength,
            Label: ui?.Label,
            Order: ui?.Order,
            Group: ui?.Group,
            Placeholder: ui?.Placeholder,
            Help: ui?.Help,
            Children: null,
            AppliesToTypes: null,
            AppliesToDrivers: null
        );
    }

    /// <summary>解析一个属性声明成设计器填报字段。</summary>
    private static DesignerFieldDto DescribeAttribute(XmlSchemaAttribute attribute, string ownerTypeName, string ns, SchemaAnnotations annotations)
    {
        var name = attribute.QualifiedName.Name;
        // The key includes the owning type name, and annotations are recorded only for attributes
        // written directly under a named xs:complexType. An attribute therefore finds ui only when
        // it was recorded under this same type name.
        var ui = annotations.AttributeUi(ns, ownerTypeName, name);
        var shape = DescribeSimpleType(attribute.AttributeSchemaType);
        var required = attribute.Use == XmlSchemaUse.Required;

        // A default is reported only for optional attributes; a required attribute's default value
        // is dropped.
        return new DesignerFieldDto(
            Name: name,
            Type: shape.Type,
            Kind: shape.Kind,
            Required: required,
            Default: required ? null : attribute.DefaultValue,
            EnumValues: shape.Enums,
            Min: shape.Min,
            Max: shape.Max,
            MinLength: shape.MinLength,
            Label: ui?.Label,
            Order: ui?.Order,
            Group: ui?.Group,
            Placeholder: ui?.Placeholder,
            Help: ui?.Help,
            Children: null,
            AppliesToTypes: null,
            AppliesToDrivers: ui?.AppliesToDrivers
        );
    }

    /// <summary>把简单类型解析成设计器能用的 Type / Kind / 取值约束。非数值、非布尔、无枚举的一律按字符串。</summary>
    private static SimpleShape DescribeSimpleType(XmlSchemaSimpleType? type)
    {
        // Facets are read only from this type's own restriction; facets on base types further up
        // are not followed.
        var enums = new List<string>();
        decimal? min = null;
        decimal? max = null;
        int? minLength = null;

        if (type?.Content is XmlSchemaSimpleTypeRestriction restriction)
        {
            foreach (var facet in restriction.Facets.Cast<XmlSchemaFacet>())
            {
                switch (facet)
                {
                    // Empty enumeration values are skipped, so an empty string never appears as a
                    // choice.
                    case XmlSchemaEnumerationFacet e when !string.IsNullOrEmpty(e.Value):
                        enums.Add(e.Value);
                        break;
                    case XmlSchemaMinInclusiveFacet minInclusive:
                        // A value that fails to parse leaves the earlier bound in place, and a
                        // later facet of the same kind replaces the earlier one. No case handles
                        // minExclusive, so it leaves Min unchanged.
                        min = ParseDecimal(minInclusive.Value) ?? min;
                        break;
                    case XmlSchemaMaxInclusiveFacet maxInclusive:
                        max = ParseDecimal(maxInclusive.Value) ?? max;
                        break;
                    // Worked example: maxExclusive 100 gives Ceiling(100) - 1 = 99, and 10.5 gives
                    // 11 - 1 = 10, the largest integer below the bound.
                    case XmlSchemaMaxExclusiveFacet maxExclusive:
                        // Max 是含上界；设计器的数字框按整数步进，故取排除上界之下最大的整数。
                        max = ParseDecimal(maxExclusive.Value) is { } bound ? Math.Ceiling(bound) - 1 : max;
                        break;
                    case XmlSchemaMinLengthFacet minLengthFacet:
                        // minLength uses invariant integer parsing; a non-integer value keeps any
                        // earlier value.
                        minLength = int.TryParse(minLengthFacet.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var len) ? len : minLength;
                        break;
                }
            }
        }

        // TypeCode is the built-in type the simple type derives from, so a restriction of
        // xs:unsignedShort reports UnsignedShort. With no type or datatype it defaults to String.
        var code = type?.Datatype?.TypeCode ?? XmlTypeCode.String;
        if (code is XmlTypeCode.NonNegativeInteger or XmlTypeCode.PositiveInteger)
        {
            // This fills Min only when no minInclusive facet set it: nonNegativeInteger gets 0 and
            // positiveInteger gets 1.
            min ??= code == XmlTypeCode.NonNegativeInteger ? 0 : 1;
        }

        // Priority is any enumeration first, then boolean, then the numeric codes, else string, so
        // an enumeration over integers is still enum.
        var kind = enums.Count > 0
            ? "enum"
            : code == XmlTypeCode.Boolean
                ? "bool"
                : IsNumeric(code) ? "number" : "string";

        // Type is the enum member name as text, such as "Int" or "String".
        return new SimpleShape(
            Type: code.ToString(),
            Kind: kind,
            Enums: enums.Count == 0 ? null : enums,
            Min: min,
            Max: max,
            MinLength: minLength
        );
    }

    /// <summary>
    /// Lists the numeric type codes; any XmlTypeCode outside this list, including date and time
    /// types, becomes string.
    /// </summary>
    private static bool IsNumeric(XmlTypeCode code)
        => code is XmlTypeCode.Decimal or XmlTypeCode.Integer or XmlTypeCode.Double
            or XmlTypeCode.Float or XmlTypeCode.Byte or XmlTypeCode.Short or XmlTypeCode.Int
            or XmlTypeCode.Long or XmlTypeCode.UnsignedByte or XmlTypeCode.UnsignedShort
            or XmlTypeCode.UnsignedInt or XmlTypeCode.UnsignedLong
            or XmlTypeCode.NonPositiveInteger or XmlTypeCode.NonNegativeInteger
            or XmlTypeCode.PositiveInteger or XmlTypeCode.NegativeInteger;

    /// <summary>
    /// NumberStyles.Any with the invariant culture also accepts signs, thousands separators,
    /// exponents and currency symbols. Null or unparsable input yields null.
    /// </summary>
    private static decimal? ParseDecimal(string? value)
        => decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>沿 particle 树收集可见的元素声明，并标出是否有放开了别的命名空间的 <c>xs:any</c>。</summary>
    private static (List<XmlSchemaElement> Elements, bool AllowsForeign) WalkParticle(XmlSchemaParticle particle)
    {
        // Elements are collected in particle order. The walk flattens sequence, choice and all
        // groups alike, so each alternative of a choice is listed, and child element contents are
        // not entered.
        var elements = new List<XmlSchemaElement>();
        var allowsForeign = false;
        Walk(particle);
        return (elements, allowsForeign);

        void Walk(XmlSchemaParticle? current)
        {
            switch (current)
            {
                case XmlSchemaElement element:
                    elements.Add(element);
                    break;
                case XmlSchemaGroupBase group:
                    foreach (XmlSchemaObject item in group.Items)
                        Walk(item as XmlSchemaParticle);
                    break;
                case XmlSchemaAny any:
                    var anyNamespace = any.Namespace ?? string.Empty;
                    // The |= keeps the flag true once any wildcard in the tree allowed other
                    // namespaces.
                    allowsForeign |= anyNamespace.Contains("##other", StringComparison.Ordinal)
                                     || anyNamespace.Contains("##any", StringComparison.Ordinal);
                    break;
            }
        }
    }

    // ---- 遍历：按 schema 走出结构 ----

    /// <summary>
    /// 沿 schema 走出的结构：从根元素起，每个元素声明按名字只走一遍。
    /// </summary>
    private sealed class NodeCollector
    {
        private readonly SchemaAnnotations _annotations;
        /// <summary>
        /// Keyed by local name only, so two element declarations sharing a name in different places
        /// produce one node, the first one reached. This also ends recursion on self-referencing
        /// structures.
        /// </summary>
        private readonly HashSet<string> _seen = new(StringComparer.Ordinal);

        public NodeCollector(SchemaAnnotations annotations)
        {
            _annotations = annotations;
        }

        /// <summary>结构节点，<c>[0]</c> 是根（<c>&lt;Project&gt;</c>），其后按遍历顺序。</summary>
        public List<DesignerNodeDto> Nodes { get; } = [];

        /// <summary>
        /// Produces nodes depth-first in pre-order: a node is added before its children are
        /// visited.
        /// </summary>
        public void Visit(XmlSchemaElement element)
        {
            var name = element.QualifiedName.Name;
            if (string.IsNullOrEmpty(name) || !_seen.Add(name))
                return; // 无名的或已经走过的节点到此为止。

            if (element.ElementSchemaType is XmlSchemaComplexType complex)
            {
                var typeName = complex.QualifiedName.Name; // 没名字就是匿名复杂类型，回退到元素声明身上的标注。
                // Type annotations are looked up with an empty namespace, so only named types from
                // schemas without a target namespace match. The element fallback is also keyed on
                // the empty namespace.
                var ui = _annotations.TypeUi(typeName) ?? _annotations.ElementUi(string.Empty, name);

                var (children, allowsForeign) = DesignerCatalog.WalkParticle(complex.ContentTypeParticle);
                // Children lists every child name, including children already visited elsewhere
                // that get no second node. AllowsCustomAttributes is true when the type has any
                // attribute wildcard.
                Nodes.Add(new DesignerNodeDto(
                    Name: name,
                    Label: ui?.Label,
                    Attributes: DescribeAttributes(complex, typeName),
                    Children: [.. children.Select(c => c.QualifiedName.Name)],
                    AllowsForeignElements: allowsForeign,
                    AllowsCustomAttributes: complex.AttributeWildcard != null,
                    TextContent: null
                ));

                // Recursion comes after the node is added, which keeps each parent ahead of its
                // descendants in Nodes.
                foreach (var child in children)
                    Visit(child);
            }
            else
            {
                // 简单类型的节点。
                var ui = _annotations.ElementUi(string.Empty, name);
                // Simple-typed elements get no attributes or children. The text hint is help, then
                // placeholder, then the fixed default.
                Nodes.Add(new DesignerNodeDto(
                    Name: name,
                    Label: ui?.Label,
                    Attributes: [],
                    Children: [],
                    AllowsForeignElements: false,
                    AllowsCustomAttributes: false,
                    TextContent: ui?.Help ?? ui?.Placeholder ?? "文本"
                ));
            }
        }

        /// <summary>这个节点块上能填什么属性：复杂类型的全部非 prohibited 属性，
        /// 按标注的 ui:order 排序（没有的排在后面），同序时按声明顺序。
        /// </summary>
        private DesignerFieldDto[] DescribeAttributes(XmlSchemaComplexType complex, string typeName)
        {
            // Sequence records the position in AttributeUses so that ties can be broken by it.
            // AttributeUses is filled by schema compilation and includes attributes from attribute
            // groups and base types.
            var attributes = new List<(int Sequence, DesignerFieldDto Field)>();
            var attributeSequence = 0;

            foreach (XmlSchemaAttribute attribute in complex.AttributeUses.Values)
            {
                if (attribute.Use == XmlSchemaUse.Prohibited)
                    continue;

                // Attributes are described in the empty namespace, matching how the structure
                // annotations are keyed.
                var field = DesignerCatalog.DescribeAttribute(attribute, typeName, string.Empty, _annotations);
                attributes.Add((attributeSequence, field));
                attributeSequence++;
            }

            // Worked example: a with order 2, b with none and c with order 1 come out as c, a, b.
            // Two unordered attributes keep their relative sequence.
            return attributes
                .OrderBy(pair => pair.Field.Order ?? int.MaxValue) // null 的排在后面
                .ThenBy(pair => pair.Sequence)
                .Select(pair => pair.Field)
                .ToArray();
        }
    }

    /// <summary>一个简单类型归出的填报 Type / Kind / 取值约束。</summary>
    private sealed record SimpleShape(
        string Type,
        string Kind,
        IReadOnlyList<string>? Enums,
        decimal? Min,
        decimal? Max,
        int? MinLength
    );

    /// <summary>
    /// 面板/属性上来自 XSD <c>xs:appinfo</c> 里 <c>&lt;ui&gt;</c> 标注的说明性信息。
    /// </summary>
    private sealed record UiInfo(
        string? Label,
        int? Order,
        string? Group,
        string? Placeholder,
        string? Help,
        IReadOnlyList<string>? AppliesToDrivers = null);

    /// <summary>一条驱动声明（<c>&lt;xs:appinfo&gt;&lt;driver .../&gt;&lt;tagAttribute* .../&gt;&lt;cbntAttribute* .../&gt;&lt;/&gt;</c>）。</summary>
    private sealed record DriverAnnotation(
        string Name,
        string? DisplayName,
        string? Prefix,
        IReadOnlyList<DesignerFieldDto> TagAttributes,
        IReadOnlyList<DesignerFieldDto> CbntAttributes);

    /// <summary>汇聚后的标注表：所有 schema 的标注合在一个表里。</summary>
    private sealed class SchemaAnnotations
    {
        /// <summary>
        /// Driver metadata per target namespace; a later text with the same namespace replaces the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<string, DriverAnnotation> _drivers = new(StringComparer.Ordinal);
        /// <summary>
        /// UI annotations keyed by target namespace plus name. Assignment overwrites, so a later
        /// text or a later element with the same key wins.
        /// </summary>
        private readonly Dictionary<(string Namespace, string Name), UiInfo> _types = [];
        private readonly Dictionary<(string Namespace, string Name), UiInfo> _elements = [];
        /// <summary>
        /// Attribute annotations also carry the owning complex type name, so the same attribute
        /// name can hold different ui on different types.
        /// </summary>
        private readonly Dictionary<(string Namespace, string TypeName, string Name), UiInfo> _attributes = [];

        public SchemaAnnotations(IEnumerable<(string Namespace, string Content)> sources)
        {
            // The namespace in each source tuple is ignored; keys use the targetNamespace
            // attribute read from the text itself.
            foreach (var (_, content) in sources)
            {
                Add(content);
            }
        }

        public DriverAnnotation? GetDriver(string ns)
            => _drivers.GetValueOrDefault(ns);

        public UiInfo? TypeUi(string typeName)
            => _types.GetValueOrDefault((string.Empty, typeName));

        public UiInfo? ElementUi(string ns, string name)
            => _elements.GetValueOrDefault((ns, name));

        public UiInfo? AttributeUi(string ns, string ownerTypeName, string name)
            => _attributes.GetValueOrDefault((ns, ownerTypeName, name));

        private void Add(string content)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(content);
            }
            catch (XmlException)
            {
                // schema 解析失败由编译那一步报出来，这里静默跳过。
                return;
            }

            var root = document.Root;
            if (root is null)
                return;

            // A schema with no targetNamespace is stored under the empty string, which is where
            // the structure lookups search.
            var ns = (string?)root.Attribute("targetNamespace") ?? string.Empty;

            if (ParseDriver(root) is { } driver)
            {
                _drivers[ns] = driver;
            }

            // 所有具名元素声明上的标注。
            foreach (var element in root.Descendants(Xs + "element"))
            {
                var name = (string?)element.Attribute("name");
                if (name is null)
                    continue;
                if (ParseUi(element) is { } ui)
                    _elements[(ns, name)] = ui;
            }

            foreach (var complexType in root.Descendants(Xs + "complexType"))
            {
                var name = (string?)complexType.Attribute("name");
                if (name is null)
                    continue;

                if (ParseUi(complexType) is { } ui)
                    _types[(ns, name)] = ui;

                // Elements looks only at direct children, so attributes placed inside
                // complexContent or an extension are not recorded.
                foreach (var attribute in complexType.Elements(Xs + "attribute"))
                {
                    var attrName = (string?)attribute.Attribute("name");
                    if (attrName is null)
                        continue;
                    if (ParseUi(attribute) is { } attrUi)
                        _attributes[(ns, name, attrName)] = attrUi;
                }
            }
        }

        private static DriverAnnotation? ParseDriver(XElement schema)
        {
            // Only the first driver element in the schema's own annotation counts.
            var driver = AppinfoChild(schema, "driver");
            var name = (string?)driver?.Attribute("name");
            if (string.IsNullOrWhiteSpace(name))
                return null;

            return new DriverAnnotation(
                Name: name,
                DisplayName: (string?)driver!.Attribute("displayName") ?? (string?)driver.Attribute("label"),
                Prefix: (string?)driver.Attribute("prefix"),
                TagAttributes: ParseAttributeDeclarations(schema, "tagAttribute"),
                CbntAttributes: ParseAttributeDeclarations(schema, "cbntAttribute")
            );
        }

        /// <summary>
        /// Declarations without a usable name are dropped. The rest are sorted by order with
        /// missing ones last, and the stable sort keeps declaration order for ties.
        /// </summary>
        private static IReadOnlyList<DesignerFieldDto> ParseAttributeDeclarations(XElement schema, string localName)
        {
            var pairs = new List<(int Order, DesignerFieldDto Field)>();
            foreach (var element in AppinfoChildren(schema, localName))
            {
                if (ParseAttributeDeclaration(element) is { } field)
                    pairs.Add((field.Order ?? int.MaxValue, field));
            }

            return [.. pairs.OrderBy(p => p.Order).Select(p => p.Field)];
        }

        private static DesignerFieldDto? ParseAttributeDeclaration(XElement element)
        {
            var name = (string?)element.Attribute("name");
            if (string.IsNullOrWhiteSpace(name))
                return null;

            var type = (string?)element.Attribute("type");
            var enums = SplitList((string?)element.Attribute("enumValues"));
            // An explicit kind attribute wins. Otherwise a present enum list makes it enum, else
            // the kind is inferred from the type text.
            var kind = (string?)element.Attribute("kind")
                ?? (enums is not null ? "enum" : InferKind(type));

            return new DesignerFieldDto(
                Name: name,
                Type: type,
                Kind: kind,
                Required: bool.TryParse((string?)element.Attribute("required"), out var required) && required,
                Default: (string?)element.Attribute("default"),
                EnumValues: enums,
                Min: ParseDecimal((string?)element.Attribute("min")),
                Max: ParseDecimal((string?)element.Attribute("max")),
                MinLength: int.TryParse((string?)element.Attribute("minLength"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var len) ? len : null,
                Label: (string?)element.Attribute("label"),
                Order: int.TryParse((string?)element.Attribute("order"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var order) ? order : null,
                Group: (string?)element.Attribute("group"),
                Placeholder: (string?)element.Attribute("placeholder"),
                Help: (string?)element.Attribute("help") ?? (string?)element.Attribute("description"),
                Children: null,
                AppliesToTypes: SplitList((string?)element.Attribute("appliesToTypes")),
                AppliesToDrivers: null
            );
        }

        private static IReadOnlyList<string>? SplitList(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // Example: "a, ,b " splits into "a" and "b". Text of only commas and spaces yields
            // null rather than an empty list.
            var values = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return values.Length == 0 ? null : values;
        }

        /// <summary>由属性声明的类型名推断控件种类：布尔、数字，其余按字符串。</summary>
        private static string InferKind(string? type)
        {
            // Matching is by case-insensitive substring, so "xs:unsignedInt" and "xs:short" both
            // give number and "xs:boolean" gives bool. The boolean check runs first.
            var t = type ?? string.Empty;
            if (t.Contains("boolean", StringComparison.OrdinalIgnoreCase))
                return "bool";
            if (t.Contains("int", StringComparison.OrdinalIgnoreCase)
                || t.Contains("short", StringComparison.OrdinalIgnoreCase)
                || t.Contains("byte", StringComparison.OrdinalIgnoreCase)
                || t.Contains("decimal", StringComparison.OrdinalIgnoreCase)
                || t.Contains("double", StringComparison.OrdinalIgnoreCase)
                || t.Contains("float", StringComparison.OrdinalIgnoreCase)
                || t.Contains("number", StringComparison.OrdinalIgnoreCase))
                return "number";
            return "string";
        }

        /// <summary>
        /// <c>&lt;xs:annotation&gt;&lt;xs:appinfo&gt;&lt;ui .../&gt;&lt;/xs:appinfo&gt;&lt;/xs:annotation&gt;</c>
        /// 内部的 <c>&lt;ui&gt;</c>；没有标注返回 null。
        /// </summary>
        private static UiInfo? ParseUi(XElement owner)
        {
            // Uses only the first ui element under the owner's first annotation and appinfo.
            var ui = AppinfoChild(owner, "ui");
            if (ui is null)
                return null;

            return new UiInfo(
                Label: (string?)ui.Attribute("label"),
                Order: int.TryParse((string?)ui.Attribute("order"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var order) ? order : null,
                Group: (string?)ui.Attribute("group"),
                Placeholder: (string?)ui.Attribute("placeholder"),
                Help: (string?)ui.Attribute("help") ?? (string?)ui.Attribute("description"),
                AppliesToDrivers: SplitList((string?)ui.Attribute("appliesToDrivers"))
            );
        }

        private static XElement? AppinfoChild(XElement owner, string localName)
            => AppinfoChildren(owner, localName).FirstOrDefault();

        /// <summary>
        /// Only the first xs:annotation and its first xs:appinfo are searched, and children are
        /// matched by local name in any namespace. A missing part gives an empty sequence.
        /// </summary>
        private static IEnumerable<XElement> AppinfoChildren(XElement owner, string localName)
            => owner.Element(Xs + "annotation")?.Element(Xs + "appinfo")?.Elements()
                .Where(e => e.Name.LocalName == localName) ?? Enumerable.Empty<XElement>();
    }

    /// <summary>
    /// The XML Schema namespace, combined with local names to build the XNames used in the lookups
    /// above.
    /// </summary>
    private static readonly XNamespace Xs = "http://www.w3.org/2001/XMLSchema";
}
