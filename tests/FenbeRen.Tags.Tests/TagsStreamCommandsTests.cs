using FenbeRen.Tags.WebUi;
using FenbeRen.Tags.WebUi.Internal;
using Xunit;

namespace FenbeRen.Tags.Tests;

public class TagsStreamCommandsTests
{
    [Fact]
    public async Task Values_parse_by_kind_family()
    {
        using var projects = new TestProjects();
        await projects.StartGatheredAsync();

        foreach (var (path, raw, expected) in new (string, string, object)[]
                 {
                     ("e1/i32", "-12", -12),
                     ("e1/u8", "255", (byte)255),
                     ("e1/f", "NaN", float.NaN),
                     ("e1/f", "1.5e3", 1500f),
                     ("e1/bit", "1", true),
                     ("e1/bit", "false", false),
                     ("e1/s", "你好 1", "你好 1"),
                 })
        {
            var outcome = await Write(projects, path, raw);
            Assert.Equal(CommandOutcome.Ok, outcome);
            // "NaN" parses to float.NaN, and boxed NaN equals itself under Equals. "1" is accepted
            // for a bit, while "yes" is not.
            Assert.Equal(expected, projects.Tag(path).Value);
        }
    }

    [Theory]
    [InlineData("e1/i32", "1.5", 400)]
    [InlineData("e1/u8", "256", 400)]
    [InlineData("e1/f", "1,5", 400)]
    [InlineData("e1/bit", "yes", 400)]
    [InlineData("e1/ro", "1", 409)]
    public async Task Unparsable_and_read_only_values_are_refused(string path, string raw, int status)
    {
        using var projects = new TestProjects();
        await projects.StartGatheredAsync();

        var outcome = await Write(projects, path, raw);

        Assert.Equal(status, outcome.StatusCode);
        // Refused values, 400 for unparsable and 409 for read-only, leave the tag clean.
        Assert.False(projects.Tag(path).IsDirty);
    }

    [Fact]
    public async Task Collector_diff_reports_only_what_changed()
    {
        using var projects = new TestProjects();
        await projects.StartGatheredAsync();
        var tag = projects.Tag("e1/s");
        // The project is stopped so that no turn changes the tag between Diff calls.
        projects.Ctrl.Stop();
        var cbnt = new SwitchableCbnt();
        var collector = new EntryValuesCollector([new LeafTag("e1/s", tag)], [new ContainerNode("e1/sw", null, cbnt)]);

        // Nothing has changed since the collector was built, so Diff gives null rather than an
        // empty delta.
        Assert.Null(collector.Diff());

        tag.Value = "v";
        var delta = collector.Diff()!;
        Assert.Equal("v", Assert.Single(delta.Values).Raw);
        Assert.True(delta.Values[0].IsDirty);
        // Each Diff moves the baseline, so the same change is reported only once.
        Assert.Null(collector.Diff());

        tag.IsScanned = false;
        Assert.False(Assert.Single(collector.Diff()!.Values).IsScanned);

        cbnt.IsEnabled = false;
        delta = collector.Diff()!;
        // Disabling the cbnt is reported as a container flag with no values.
        Assert.Empty(delta.Values);
        Assert.Equal(new ContainerFlagDto("e1/sw", false), Assert.Single(delta.ContainerFlags));
    }

    private static Task<CommandOutcome> Write(TestProjects projects, string path, string raw) =>
        TagsStreamCommands.WriteValueAsync(projects.Ctrl, new WriteTagValueRequest(path, raw), TimeSpan.FromSeconds(10));

    /// <summary>启用标志可切换的 cbnt：核心的容器标志取自项目文件，运行中不变。</summary>
    private sealed class SwitchableCbnt : ITagCbnt
    {
        public TagDescriptor Descriptor { get; } = new("sw");
        public ITagContainer? Parent => null;
        public bool IsEnabled { get; set; } = true;
        public bool IsTagCbnt => true;
        public string? StartAddress => null;
        public IReadOnlyDictionary<string, ITag> Children { get; } = new Dictionary<string, ITag>();
        public bool IsScanned { get; set; }
        public T Map<T>(Func<ITagCbnt, T> cbnt, Func<ITagGrp, T> grp) => cbnt(this);
    }
}
