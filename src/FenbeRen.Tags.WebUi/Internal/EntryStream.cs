namespace FenbeRen.Tags.WebUi.Internal;

/// <summary>
/// One live entry-group stream: every client whose path falls at or below its path shares it.
/// </summary>
internal sealed class EntryStream
{
    public EntryStream(string key, string path, ITagGrp entry, IReadOnlyList<LeafTag> leaves,
        IReadOnlyList<ContainerNode> containers)
    {
        Key = key;
        Path = path;
        Entry = entry;
        Collector = new EntryValuesCollector(leaves, containers);
    }

    public string Key { get; }
    public string Path { get; }
    public ITagGrp Entry { get; }
    public EntryValuesCollector Collector { get; }

    /// <summary>Next event id.</summary>
    public long IncrementSeq() => Interlocked.Increment(ref _seq);

    /// <summary>
    /// Changed only through Interlocked.Increment, so concurrent callers get distinct ids; it
    /// starts at zero, so the first id is 1.
    /// </summary>
    private long _seq;
}
