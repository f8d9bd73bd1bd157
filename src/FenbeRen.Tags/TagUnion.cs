/*
 * A closed union of the three kinds of group child. Accept dispatches each case to the matching
 * overload of ITagUnionVisitor.
 */
namespace FenbeRen.Tags;

/// <summary>组的子节点：组、cbnt 块或测点之一。</summary>
public abstract class TagUnion
{
    /// <summary>
    /// Nested classes can still call the private constructor, but no type outside TagUnion can
    /// derive from it.
    /// </summary>
    private TagUnion()
    {
    }

    public abstract void Accept(ITagUnionVisitor visitor);

    public sealed class TagGrp(ITagGrp value) : TagUnion
    {
        public ITagGrp Value { get; } = value;

        public override void Accept(ITagUnionVisitor visitor) => visitor.Visit(this);
    }

    public sealed class TagCbnt(ITagCbnt value) : TagUnion
    {
        public ITagCbnt Value { get; } = value;

        public override void Accept(ITagUnionVisitor visitor) => visitor.Visit(this);
    }

    public sealed class TagUnit(ITag value) : TagUnion
    {
        public ITag Value { get; } = value;

        public override void Accept(ITagUnionVisitor visitor) => visitor.Visit(this);
    }
}

public interface ITagUnionVisitor
{
    void Visit(TagUnion.TagGrp grp);

    void Visit(TagUnion.TagCbnt cbnt);

    void Visit(TagUnion.TagUnit tag);
}
