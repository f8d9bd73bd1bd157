/*
 * Checks how DesignerCatalog turns XSD text into the designer's catalog. With no providers it
 * describes only the core project nodes. A provider schema adds a driver built from its appinfo
 * elements and top-level elements. A schema that fails to parse shows up as an exception when
 * Catalog is read.
 */
using FenbeRen.Tags.WebUi.Internal;
using Xunit;

namespace FenbeRen.Tags.Tests;

public class DesignerCatalogTests
{
    [Fact]
    public void Core_schema_gives_the_project_nodes_with_their_fields()
    {
        // No schema providers are passed, so Drivers must be empty.
        var catalog = new DesignerCatalog().Catalog;

        Assert.Equal("Project", catalog.Root.Name);
        Assert.Equal("项目", catalog.Root.Label);
        Assert.Equal(["Channel", "Group", "Cbnt", "Tag"], catalog.Root.Children);
        Assert.Equal(["Channel", "Group", "Cbnt", "Tag"], catalog.Nodes.Select(n => n.Name));
        Assert.Empty(catalog.Drivers);

        // The indices follow the node order asserted above: Channel is 0 and Tag is 3.
        var channel = catalog.Nodes[0];
        Assert.True(channel.AllowsForeignElements);
        var tag = catalog.Nodes[3];
        Assert.True(tag.AllowsCustomAttributes);
        Assert.Equal(["name", "type", "address", "size", "access", "channel"], tag.Attributes.Select(a => a.Name));
        var type = tag.Attributes[1];
        Assert.Equal(("enum", true, "类型"), (type.Kind, type.Required, type.Label));
        // The type attribute's allowed values are the same list as the catalog's TagTypes.
        Assert.Equal(catalog.TagTypes, type.EnumValues);
        var size = tag.Attributes[3];
        Assert.Equal(("number", 1m), (size.Kind, size.Min));
        var enabled = catalog.Nodes[1].Attributes.Single(a => a.Name == "enabled");
        Assert.Equal(("bool", "true"), (enabled.Kind, enabled.Default));
    }

    [Fact]
    public void Driver_schema_shows_as_a_driver_with_its_attributes_and_prefix()
    {
        // The driver element has no prefix attribute, and the check below expects the prefix to
        // fall back to the driver name.
        var catalog = new DesignerCatalog([new Provider("urn:acme:modbus", """
            <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema" targetNamespace="urn:acme:modbus" elementFormDefault="qualified">
              <xs:annotation><xs:appinfo>
                <driver name="modbus" displayName="Modbus TCP" />
                <tagAttribute name="register" enumValues="holding, input" label="寄存器" order="2" />
                <tagAttribute name="unit" type="xs:unsignedByte" order="1" />
                <cbntAttribute name="batch" type="xs:boolean" />
              </xs:appinfo></xs:annotation>
              <xs:element name="Host" type="xs:string" />
              <xs:element name="Port"><xs:simpleType><xs:restriction base="xs:int"><xs:maxExclusive value="65536" /></xs:restriction></xs:simpleType></xs:element>
            </xs:schema>
            """)]).Catalog;

        var driver = Assert.Single(catalog.Drivers);
        Assert.Equal(("modbus", "Modbus TCP", "modbus"), (driver.Name, driver.DisplayName, driver.Prefix));
        // Attributes are ordered by their order value: unit (1) comes before register (2), though
        // register is declared first. "holding, input" is split and trimmed into two values.
        Assert.Equal(["unit", "register"], driver.TagAttributes.Select(a => a.Name));
        Assert.Equal("number", driver.TagAttributes[0].Kind);
        Assert.Equal(("enum", "寄存器"), (driver.TagAttributes[1].Kind, driver.TagAttributes[1].Label));
        Assert.Equal(["holding", "input"], driver.TagAttributes[1].EnumValues);
        Assert.Equal("bool", Assert.Single(driver.CbntAttributes).Kind);
        Assert.Equal(["Host", "Port"], driver.Fields.Select(f => f.Name));
        // The exclusive bound 65536 on an int becomes an inclusive Max of 65535.
        Assert.Equal(65535m, driver.Fields[1].Max);
    }

    [Fact]
    public void Schema_that_does_not_parse_gives_the_catalogs_error()
    {
        // Constructing with a broken schema does not throw; the error appears only when Catalog is
        // read below.
        var catalog = new DesignerCatalog([new Provider("urn:broken", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element")]);

        var error = Assert.Throws<InvalidOperationException>(() => catalog.Catalog);

        Assert.Contains("无法解析 schema \"urn:broken\"", error.Message);
    }

    private sealed class Provider(string ns, string content) : ITagsProjectSchemaProvider
    {
        public IEnumerable<(string Namespace, string Content)> GetSchemaContents() => [(ns, content)];
    }
}
