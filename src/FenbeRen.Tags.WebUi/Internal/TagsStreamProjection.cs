using System.Globalization;

namespace FenbeRen.Tags.WebUi.Internal;

/// <summary>
/// Tracks previously delivered values and flag states for one entry group, and turns them into the
/// update events every subscriber needs — one traversal, whatever the listener count.
/// Tags and container groups aren't shared across entry groups, so reference-identity dictionaries
/// are sound: no two entries observe the same tag or cbnt.
/// </summary>
internal sealed class EntryValuesCollector
{
    /// <summary>
    /// The constructor seeds the previous state with the values at construction, so the first Diff
    /// reports only later changes. The starting values reach clients through full frames built by
    /// GetAll.
    /// </summary>
    public EntryValuesCollector(IReadOnlyList<LeafTag> leaves, IReadOnlyList<ContainerNode> containers)
    {
        _leaves = leaves;
        _containers = containers;
        foreach (var leaf in leaves)
        {
            var tag = leaf.Tag;
            _previousLeafValues[tag] = new Previous(tag.Value, tag.IsDirty, tag.IsScanned);
        }
        foreach (var container in containers)
            _prevContainerIsEnabledFlags[container.Identity] = container.IsEnabled;
    }

    /// <summary>Returns the delta, or null when nothing changed since the previous diff.</summary>
    public EntryDelta? Diff()
    {
        // Diff and GetAll share this lock and never take the hub's lock. The hub can therefore
        // call GetAll while holding its own lock without inverting lock order.
        lock (_gate)
        {
            List<TagValueDto>? changed = null;
            foreach (var leaf in _leaves)
            {
                var tag = leaf.Tag;
                var value = tag.Value;
                var isDirty = tag.IsDirty;
                var isScanned = tag.IsScanned;
                // Equals on boxed values compares by value, and double.NaN.Equals(double.NaN) is
                // true, so a value that stays NaN is not re-reported every turn.
                if (_previousLeafValues.TryGetValue(tag, out var previous)
                    && Equals(previous.Value, value)
                    && previous.IsDirty == isDirty
                    && previous.IsScanned == isScanned)
                    continue;

                // A change in IsDirty or IsScanned alone also emits the leaf with its current
                // value, which is how a rescan shows up.
                _previousLeafValues[tag] = new Previous(value, isDirty, isScanned);
                (changed ??= []).Add(CreateValueDto(leaf));
            }

            // containerFlags is always allocated, while changed is created only when the first
            // leaf differs.
            var containerFlags = new List<ContainerFlagDto>();
            foreach (var container in _containers)
            {
                var current = container.IsEnabled;
                // Only flips of IsEnabled are reported. Because flags are seeded in the
                // constructor, the first diff sends none unless one flipped.
                if (_prevContainerIsEnabledFlags.TryGetValue(container.Identity, out var was) && was == current)
                    continue;
                _prevContainerIsEnabledFlags[container.Identity] = current;
                containerFlags.Add(new ContainerFlagDto(container.Path, current));
            }

            // Each Diff advances the stored state, so a delta that is later dropped is never
            // produced again.
            return changed is null && containerFlags.Count == 0 ? null : new EntryDelta(changed ?? [], containerFlags);
        }
    }

    /// <summary>Every test point, as a full frame carries it.</summary>
    public List<TagValueDto> GetAll()
    {
        lock (_gate)
        {
            var all = new List<TagValueDto>(_leaves.Count);
            foreach (var leaf in _leaves)
                all.Add(CreateValueDto(leaf));
            return all;
        }
    }

    private static TagValueDto CreateValueDto(LeafTag leaf)
    {
        var tag = leaf.Tag;
        var (value, timestamp) = ReadStable(tag);
        // Decimal kinds arrive as a number string rather than taking the JSON number path, so
        // Infinity / NaN reach the client as sentinels instead of a closed stream.
        var text = Convert.ToString(value, CultureInfo.InvariantCulture);
        return new TagValueDto(leaf.Path, tag.TagKind(), text, timestamp, tag.IsDirty, tag.IsScanned);
    }

    /// <summary>
    /// Reads (value, timestamp) until the two are consistent across a single observation. ITag exposes no
    /// atomic snapshot — a read racing a refresh can return Value from one generation with Timestamp
    /// from the next. Bounded retries close the window without locking; a sustained tear still returns
    /// the latest pair rather than spinning forever.
    /// </summary>
    private static (object? value, DateTime timestamp) ReadStable(ITag tag)
    {
        // At most three attempts. Equal timestamps before and after the Value read mean no refresh
        // landed in between.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            var ts1 = tag.Timestamp;
            var value = tag.Value;
            var ts2 = tag.Timestamp;
            if (ts1 == ts2)
                return (value, ts2);
        }

        // After three torn attempts the pair is read once more without a check.
        return (tag.Value, tag.Timestamp);
    }

    private readonly IReadOnlyList<LeafTag> _leaves;
    private readonly IReadOnlyList<ContainerNode> _containers;
    private readonly object _gate = new();
    /// <summary>
    /// Reference equality keeps two tags that compare equal as separate keys.
    /// </summary>
    private readonly Dictionary<ITag, Previous> _previousLeafValues = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<object, bool> _prevContainerIsEnabledFlags = new(ReferenceEqualityComparer.Instance);

    private readonly struct Previous(object? value, bool isDirty, bool isScanned)
    {
        public object? Value { get; } = value;
        public bool IsDirty { get; } = isDirty;
        public bool IsScanned { get; } = isScanned;
    }
}

internal sealed class EntryDelta(List<TagValueDto> values, List<ContainerFlagDto> containerFlags)
{
    public List<TagValueDto> Values { get; } = values;
    public List<ContainerFlagDto> ContainerFlags { get; } = containerFlags;
}

/// <summary>
/// An immutable snapshot of the project — its tree and one stream per entry group, each with its
/// test points in traversal order and its container groups/cbnts. Built by one traversal from the
/// root group.
/// </summary>
internal sealed class ProjectIndex
{
    private ProjectIndex(long epoch, TreeDto tree, List<EntryStream> entries)
    {
        Epoch = epoch;
        Tree = tree;
        Entries = entries;
        // Keys are entry tag names compared ordinally. If two entries share a name, the later one
        // wins here while Entries keeps both.
        var byKey = new Dictionary<string, EntryStream>(StringComparer.Ordinal);
        foreach (var stream in entries)
            byKey[stream.Key] = stream;
        ByKey = byKey;
    }

    public long Epoch { get; }

    /// <summary>The tree snapshot built at this epoch.</summary>
    public TreeDto Tree { get; }

    /// <summary>Entry groups in the order <see cref="ITagGrpExtensions.ScanEntries"/> yields them.</summary>
    public IReadOnlyList<EntryStream> Entries { get; }

    public IReadOnlyDictionary<string, EntryStream> ByKey { get; }

    /// <summary>
    /// One traversal, merging the tree snapshot and per-entry accumulators. The entry groups come from
    /// <see cref="ITagGrpExtensions.ScanEntries"/> — the same visitation scan uses — and keep its order.
    /// </summary>
    public static ProjectIndex Build(long epoch, ITagsProject project)
    {
        var scanRoot = project.Tags;
        var entries = scanRoot.ScanEntries();

        var visitor = new IndexVisitor(entries);
        new TagUnion.TagGrp(scanRoot).Accept(visitor);

        var indexed = new List<EntryStream>(entries.Count);
        foreach (var entry in entries)
        {
            // An entry the traversal never reached has no accumulator and gets no stream.
            if (visitor.Collected.TryGetValue(entry, out var acc))
                indexed.Add(new EntryStream(entry.TagName(), acc.Path, entry, acc.Leaves, acc.Containers));
        }

        var tree = new TreeDto(epoch, true, scanRoot.TagName(), visitor.Nodes);
        return new ProjectIndex(epoch, tree, indexed);
    }

    /// <summary>Visits the traversal once, building tree nodes and entry accumulators.</summary>
    private sealed class IndexVisitor : ITagUnionVisitor
    {
        private readonly HashSet<ITagGrp> _entrySet;
        private string? _parentPath;
        private int _depth;
        private EntryAccumulator? _entry;

        public IndexVisitor(IList<ITagGrp> entryGroups)
        {
            _entrySet = new HashSet<ITagGrp>(entryGroups, ReferenceEqualityComparer.Instance);
        }

        public List<TagNodeDto> Nodes { get; } = [];

        public Dictionary<ITagGrp, EntryAccumulator> Collected { get; } =
            new(ReferenceEqualityComparer.Instance);

        public void Visit(TagUnion.TagGrp grp)
        {
            var g = grp.Value;
            // Enter runs before _entry is replaced, so the scope remembers the enclosing entry and
            // Leave restores it. A nested entry's nodes therefore go only to the nested entry.
            var scope = Enter(g.TagName());
            var isEntry = _entrySet.Contains(g);
            if (isEntry)
            {
                _entry = new EntryAccumulator(scope.Path);
                Collected[g] = _entry;
            }
            Nodes.Add(new TagGrpNodeDto(scope.Path, scope.ParentPath, scope.Depth, g.TagName(),
                g.SearchChannel()?.ChannelName(), g.SearchAccessMode().ToString(),
                isEntry ? g.TagName() : null, g.Descriptor.IsEntry,
                g.IsEnabled, g.SearchScanInterval()));
            // For an entry group _entry is already set here, so the entry group is the first of
            // its own containers.
            _entry?.Containers.Add(new ContainerNode(scope.Path, g, null));

            foreach (var child in g.Children.Values)
                child.Accept(this);
            Leave(scope);
        }

        public void Visit(TagUnion.TagCbnt cbnt)
        {
            var c = cbnt.Value;
            var scope = Enter(c.TagName());
            Nodes.Add(new TagCbntNodeDto(scope.Path, scope.ParentPath, scope.Depth, c.TagName(),
                c.SearchChannel()?.ChannelName(), c.SearchAccessMode().ToString(), c.IsEnabled, c.StartAddress));
            _entry?.Containers.Add(new ContainerNode(scope.Path, null, c));

            // Children of a cbnt are always recorded as leaves and never dispatched through
            // Accept.
            foreach (var tag in c.Children.Values)
                VisitTag(tag);
            Leave(scope);
        }

        public void Visit(TagUnion.TagUnit tag) => VisitTag(tag.Value);

        private void VisitTag(ITag tag)
        {
            var path = Combine(_parentPath, tag.TagName());
            Nodes.Add(new TagLeafNodeDto(path, _parentPath, _depth, tag.TagName(),
                tag.SearchChannel()?.ChannelName(), tag.SearchAccessMode().ToString(),
                tag.TagKind(), tag.NormalizedAddress(), tag.TagSize(), tag.IsReadOnly()));
            _entry?.Leaves.Add(new LeafTag(path, tag));
        }

        private Scope Enter(string name)
        {
            var scope = new Scope(Combine(_parentPath, name), _parentPath, _depth, _entry);
            _parentPath = scope.Path;
            // The root is at depth 0 and its children at 1.
            _depth = scope.Depth + 1;
            return scope;
        }

        private void Leave(Scope scope)
        {
            _parentPath = scope.ParentPath;
            _depth = scope.Depth;
            _entry = scope.PreviousEntry;
        }

        /// <summary>
        /// For example, the root (parent null) gets "", its child "A" gets "A", and a child "B" of
        /// that gets "A/B".
        /// </summary>
        private static string Combine(string? parentPath, string name) =>
            parentPath is null ? string.Empty : parentPath.Length == 0 ? name : parentPath + "/" + name;

        private readonly struct Scope(string path, string? parentPath, int depth, EntryAccumulator? previousEntry)
        {
            public string Path { get; } = path;
            public string? ParentPath { get; } = parentPath;
            public int Depth { get; } = depth;
            public EntryAccumulator? PreviousEntry { get; } = previousEntry;
        }
    }

    private sealed class EntryAccumulator(string path)
    {
        public string Path { get; } = path;

        public List<LeafTag> Leaves { get; } = [];

        public List<ContainerNode> Containers { get; } = [];
    }
}

/// <summary>A test point as seen at the index's traversal position — path plus live value holder.</summary>
internal readonly struct LeafTag(string path, ITag tag)
{
    public string Path { get; } = path;

    public ITag Tag { get; } = tag;
}

/// <summary>
/// A container node keyed by reference — a group by its node, a cbnt by its own object — so the
/// path of a deleted node is not aliased to a node built later.
/// </summary>
internal readonly struct ContainerNode(string path, ITagGrp? grp, ITagCbnt? cbnt)
{
    public string Path { get; } = path;

    public ITagGrp? Grp { get; } = grp;

    public ITagCbnt? Cbnt { get; } = cbnt;

    /// <summary>
    /// The visitor always sets exactly one of Grp and Cbnt, so Identity is never null and the
    /// null-forgiving read in IsEnabled happens only for a cbnt.
    /// </summary>
    public object? Identity => (object?)Grp ?? Cbnt;

    public bool IsEnabled => Grp?.IsEnabled ?? Cbnt!.IsEnabled;
}
