/*
 * Starts real projects from TestProjects on the memory device and checks runner behaviour end to
 * end. The tests cover gathering, writing an intent before its task completes, rescan, disabled
 * entries and a full queue, device write failures, attach and detach across runs, and project-file
 * errors. Most tests first await StartGatheredAsync so that entry e1 has gathered before they act.
 */
using FenbeRen.Tags.Core;
using FenbeRen.Tags.WebUi;
using FenbeRen.Tags.WebUi.Internal;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenbeRen.Tags.Tests;

public class TagsProjectTests
{
    [Fact]
    public async Task Started_project_gathers_its_points_from_the_device()
    {
        using var projects = new TestProjects();
        await projects.StartGatheredAsync();

        // Nothing has written to the device yet, so each value is the device's zero for its type:
        // 0 for INT32 and an empty string for STR.
        Assert.Equal(0, projects.Tag("e1/i32").Value);
        Assert.Equal(string.Empty, projects.Tag("e1/s").Value);
        Assert.True(((TagUnion.TagCbnt)projects.Ctrl.Project!.Tags.Descendant("e1/blk")).Value.IsScanned);
        // Entry off is disabled, so its point is never gathered.
        Assert.False(projects.Tag("off/x").IsScanned);
    }

    [Fact]
    public async Task Written_intent_reaches_the_device_before_its_task_completes()
    {
        using var projects = new TestProjects();
        var project = await projects.StartGatheredAsync();
        var tag = projects.Tag("e1/i32");

        Assert.True(project.WriteIntent("e1", new TagGrpWriteIntent((_, _) =>
        {
            tag.Value = 42;
            return ValueTask.CompletedTask;
        }), out var done));
        // done completes only after the driver write succeeded and the tag was marked written, so
        // the device already holds 42 when read back.
        await done.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.False(tag.IsDirty);
        var channel = tag.SearchChannel()!;
        Assert.Equal(42, await projects.Device.ReadAsync(channel, tag, default));
    }

    [Fact]
    public async Task Rescan_regathers_a_point_whose_device_value_changed()
    {
        using var projects = new TestProjects();
        await projects.StartGatheredAsync();
        var tag = projects.Tag("e1/blk/b1");
        // Writing to the device directly goes around the runner. b1 is already scanned and is not
        // read again, so it stays 0 until the rescan.
        await projects.Device.WriteAsync(tag.SearchChannel()!, tag, (ushort)7, default);
        await Task.Delay(100);
        Assert.Equal((ushort)0, tag.Value);

        var outcome = await TagsStreamCommands.RescanAsync(projects.Ctrl, new RescanTagRequest("e1/blk/b1"), TimeSpan.FromSeconds(10));

        Assert.Equal(CommandOutcome.Ok, outcome);
        await TestProjects.WaitUntil(() => Equals(tag.Value, (ushort)7));
    }

    [Fact]
    public async Task Intent_on_a_disabled_entry_stays_pending_and_a_full_queue_answers_false()
    {
        using var projects = new TestProjects();
        var project = await projects.StartGatheredAsync();
        var intent = new TagGrpWriteIntent((_, _) => ValueTask.CompletedTask);

        var pending = new List<Task>();
        // Fills the disabled entry's queue to exactly 64; no turn runs there, so none of these
        // intents drain.
        for (var i = 0; i < TagsEntryRunner.IntentQueueCapacity; i++)
        {
            Assert.True(project.WriteIntent("off", intent, out var done));
            pending.Add(done);
        }
        Assert.False(project.WriteIntent("off", intent, out var refused));
        // The 65th intent is refused, and its task is already faulted when WriteIntent returns.
        Assert.True(refused.IsFaulted);

        await Task.Delay(100);
        Assert.All(pending, task => Assert.False(task.IsCompleted));
        projects.Ctrl.Stop();
        // Checked right after Stop returns, relying on the runner's final drain having cancelled
        // every queued task by then.
        Assert.All(pending, task => Assert.True(task.IsCanceled));
    }

    [Fact]
    public async Task Device_failure_faults_the_intent_and_the_write_command()
    {
        // BrokenDriver reads 0 but throws on every write, so gathering still succeeds and
        // StartGatheredAsync can finish.
        var xml = TestProjects.Xml.Replace("driver=\"memory\"", "driver=\"broken\"");
        using var projects = new TestProjects(xml, services => services.AddSingleton<ITagDriver, BrokenDriver>());
        await projects.StartGatheredAsync();

        var outcome = await TagsStreamCommands.WriteValueAsync(projects.Ctrl, new WriteTagValueRequest("e1/i32", "5"), TimeSpan.FromSeconds(10));

        // The device's exception becomes status 500 with its message, and the point stays dirty.
        Assert.Equal(500, outcome.StatusCode);
        Assert.Equal("设备拒绝写入", outcome.Error);
        Assert.True(projects.Tag("e1/i32").IsDirty);

        // 块里有写不成的测点时，重扫不把整块标为已采集。
        await TagsStreamCommands.WriteValueAsync(projects.Ctrl, new WriteTagValueRequest("e1/blk/b0", "5"), TimeSpan.FromSeconds(10));
        Assert.Equal(CommandOutcome.Ok, await TagsStreamCommands.RescanAsync(projects.Ctrl, new RescanTagRequest("e1/blk/b1"), TimeSpan.FromSeconds(10)));
        await Task.Delay(100);
        Assert.False(((TagUnion.TagCbnt)projects.Ctrl.Project!.Tags.Descendant("e1/blk")).Value.IsScanned);
    }

    [Fact]
    public void Stop_disposes_what_was_attached_and_the_next_start_attaches_with_a_new_run_id()
    {
        using var projects = new TestProjects();
        var runs = new List<long>();
        var detached = 0;
        // Records each run id passed to the attach callback and counts how many times its returned
        // disposable is disposed.
        using var attachment = projects.Ctrl.AttachRunningProject((_, runId) =>
        {
            runs.Add(runId);
            return new ActionDisposable(() => detached++);
        });

        projects.Start();
        projects.Ctrl.Stop();
        Assert.Equal(1, detached);
        Assert.False(projects.Ctrl.TryGetRunning(out _, out _));

        projects.Start();
        Assert.True(projects.Ctrl.TryGetRunning(out _, out var runId));
        // Run ids start at 1 and go up by one with each start.
        Assert.Equal([1L, 2L], runs);
        Assert.Equal(2, runId);
    }

    /// <summary>
    /// Each case hits a different load error; Start throws InvalidDataException and leaves no
    /// project running.
    /// </summary>
    [Theory]
    [InlineData("<Other />", "根元素必须是")]
    [InlineData("<Project name=\"p\"><Channel name=\"c\" driver=\"nope\" /></Project>", "未注册")]
    [InlineData("<Project name=\"p\"><Group name=\"g\" channel=\"missing\" /></Project>", "未声明的通道")]
    [InlineData("<Project name=\"p\"><Tag name=\"t\" type=\"INT16\" address=\"A\" /></Project>", "都没有设 channel")]
    [InlineData("<Project name=\"p\" channel=\"c\"><Channel name=\"c\" driver=\"memory\" /><Group name=\"g\" entry=\"true\" /><Group name=\"h\"><Group name=\"g\" entry=\"true\" /></Group></Project>", "入口组重名")]
    public void Project_file_errors_stop_the_start(string xml, string message)
    {
        using var projects = new TestProjects(xml);

        var error = Assert.Throws<InvalidDataException>(() => projects.Start());

        Assert.Contains(message, error.Message);
        Assert.Null(projects.Ctrl.Project);
    }

    private sealed class BrokenDriver : ITagDriver
    {
        public string Name => "broken";

        public ValueTask<object?> ReadAsync(TagChannel channel, ITag tag, CancellationToken cancellationToken) =>
            ValueTask.FromResult<object?>(0);

        public ValueTask WriteAsync(TagChannel channel, ITag tag, object? value, CancellationToken cancellationToken) =>
            throw new IOException("设备拒绝写入");
    }
}
