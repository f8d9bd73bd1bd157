/*
 * Loads a project folder into a tag tree and one runner per entry group. Callers then queue write
 * intents and subscribe to turn callbacks by entry name. Start launches each runner's loop on the
 * thread pool. Stop cancels all of them through one shared token and blocks until they finish.
 */
using Microsoft.Extensions.Logging;

namespace FenbeRen.Tags.Core;

/// <summary>一个加载好的项目：每个入口组各自轮询。</summary>
internal sealed class TagsProject : ITagsProject
{
    private readonly Dictionary<string, TagsEntryRunner> _entries = new(StringComparer.Ordinal);
    private readonly CancellationTokenSource _cts = new();
    private Task[] _loops = [];

    public TagsProject(string projectRoot, IReadOnlyDictionary<string, ITagDriver> drivers, ILogger logger)
    {
        ProjectRoot = projectRoot;
        var (tags, entries) = TagsProjectLoader.Load(projectRoot, drivers);
        Tags = tags;
        foreach (var (name, entry) in entries)
            _entries.Add(name, new TagsEntryRunner(entry, drivers, logger));
    }

    public string ProjectRoot { get; }

    public ITagGrp Tags { get; }

    public bool WriteIntent(string entryName, TagGrpWriteIntent intent, out Task done) =>
        GetEntry(entryName).TryEnqueue(intent, out done);

    public IDisposable SubscribeTurnProcess(string entryName, TagGrpTurnProcess process) =>
        GetEntry(entryName).Subscribe(process);

    public void Start() =>
        _loops = [.. _entries.Values.Select(entry => Task.Run(() => entry.RunAsync(_cts.Token)))];

    /// <summary>停止各入口的轮询并等它们结束；还在排队的意图被取消。</summary>
    public void Stop()
    {
        _cts.Cancel();
        // Waiting before disposal keeps the token source alive while the loops are still observing
        // its token.
        Task.WaitAll(_loops);
        _cts.Dispose();
    }

    /// <summary>
    /// An unknown entry name throws here rather than making WriteIntent return false.
    /// </summary>
    private TagsEntryRunner GetEntry(string entryName) =>
        _entries.GetValueOrDefault(entryName) ?? throw new KeyNotFoundException("项目里没有这个入口组：" + entryName);
}
