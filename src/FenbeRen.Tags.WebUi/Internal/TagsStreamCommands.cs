using System.Globalization;

namespace FenbeRen.Tags.WebUi.Internal;

/// <summary>
/// Writes and rescans dispatched from the Tags stream. A test point cannot be written or rescanned
/// directly from the outside — both are tag group intents, routed through <see cref="ITagsProject.WriteIntent"/>
/// into the owning entry group's intent queue, and applied by that entry's own poll cycle.
/// </summary>
internal static class TagsStreamCommands
{
    /// <summary>
    /// Enqueues a value write on the test point's entry group and waits until that entry has applied it.
    /// </summary>
    public static async Task<CommandOutcome> WriteValueAsync(ITagsProjectCtrl ctrl, WriteTagValueRequest request, TimeSpan timeout)
    {
        // Resolving, the read-only check and parsing all run before anything is enqueued, so a
        // rejected request never reaches the entry's intent queue.
        if (!TryResolve(ctrl, request.Path, out var target, out var failure))
            return failure;
        // The read-only check comes before parsing, so a read-only tag reports the conflict even
        // when the text would not parse.
        if (target.Tag.IsReadOnly())
            return CommandOutcome.Conflict("测点只读（access=RO），不能写入：" + target.Tag.TagName());
        if (!TryParseValue(target.Tag, request.Raw, out var value, out var error))
            return CommandOutcome.BadRequest(error!);

        return await ExecuteAsync(target, () => target.Tag.Value = value!, timeout).ConfigureAwait(false);
    }

    /// <summary>
    /// Enqueues a rescan on the test point's entry group: the entry's own poll cycle marks the
    /// test point as not yet scanned.
    /// </summary>
    public static Task<CommandOutcome> RescanAsync(ITagsProjectCtrl ctrl, RescanTagRequest request, TimeSpan timeout)
    {
        if (!TryResolve(ctrl, request.Path, out var target, out var failure))
            return Task.FromResult(failure);

        return ExecuteAsync(target, () => ResetScanned(target.Tag), timeout);
    }

    /// <summary>
    /// Marks a test point as not yet scanned so the scan cycle gathers it again. A test point inside
    /// a cbnt resets the cbnt itself instead.
    /// </summary>
    internal static void ResetScanned(ITag tag)
    {
        var container = tag.Parent;
        // Only a cbnt parent redirects the reset; a leaf under a plain group clears its own flag.
        if (container?.IsTagCbnt == true)
            container.Map(cbnt =>
            {
                // The second Map callback covers every non-cbnt case and does nothing; both return
                // values are discarded.
                cbnt.IsScanned = false;
                return 0;
            }, _ => 0);
        else
            tag.IsScanned = false;
    }

    /// <summary>
    /// Enqueues an entry-group intent and waits until its entry has run it — a completed wait means
    /// the write reached the device (or failed trying). A disabled or non-polling entry leaves the
    /// intent pending; the client is told so, and the intent waits on the queue until the entry
    /// polls again.
    /// </summary>
    private static async Task<CommandOutcome> ExecuteAsync(Target target, Action mutate, TimeSpan timeout)
    {
        Task done;
        try
        {
            if (!target.Project.WriteIntent(target.Entry.TagName(), new TagGrpWriteIntent(ApplyAsync), out done))
            {
                // A false return still hands back a task; it is awaited and its fault swallowed so
                // the fault is not left unobserved.
                await ObserveAsync(done).ConfigureAwait(false);
                return CommandOutcome.Conflict("该入口的写入意图队列已满，请稍后重试");
            }
        }
        catch (Exception ex)
        {
            // Anything thrown while enqueueing becomes a Failure outcome carrying the exception
            // message.
            return CommandOutcome.Failure(ex.Message);
        }

        // The timeout only ends this wait. The intent stays queued and still runs when the entry
        // polls, so a Timeout outcome does not mean the write was dropped.
        var completed = await Task.WhenAny(done, Task.Delay(timeout)).ConfigureAwait(false);
        if (!ReferenceEquals(completed, done))
            return CommandOutcome.Timeout($"等待 {(int)timeout.TotalSeconds}s 仍未被执行：入口可能被禁用或不轮询（意图会在它恢复轮询后执行）");

        try
        {
            // done has already completed; awaiting it rethrows its fault so the fault becomes a
            // Failure outcome.
            await done.ConfigureAwait(false);
            return CommandOutcome.Ok;
        }
        catch (Exception ex)
        {
            return CommandOutcome.Failure(ex.Message);
        }

        // Runs synchronously inside the entry's poll cycle; the group and token arguments are not
        // used.
        ValueTask ApplyAsync(ITagGrp _, CancellationToken __)
        {
            mutate();
            return ValueTask.CompletedTask;
        }
    }

    /// <summary>Awaits a task only to observe its outcome, swallowing any fault.</summary>
    private static async Task ObserveAsync(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Resolves a test-point path against the root entry group. Paths address test-point leaves, so a
    /// container on the path (or a group, or a missing node) is rejected with a human-readable error
    /// rather than being silently re-addressed.
    /// </summary>
    private static bool TryResolve(ITagsProjectCtrl ctrl, string? path, out Target target, out CommandOutcome failure)
    {
        target = default;
        failure = default;
        // A whitespace-only path counts as empty.
        if (string.IsNullOrWhiteSpace(path))
        {
            failure = CommandOutcome.BadRequest("path 不能为空");
            return false;
        }
        if (ctrl.Project is not { } project)
        {
            failure = CommandOutcome.Conflict("项目未运行");
            return false;
        }

        ITag tag;
        try
        {
            // A group, a cbnt or any other non-leaf result is refused; only a TagUnit goes on.
            if (project.Tags.Descendant(path) is not TagUnion.TagUnit unit)
            {
                failure = CommandOutcome.BadRequest("不是叶测点，无法对其操作：" + path);
                return false;
            }
            tag = unit.Value;
        }
        catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException or ArgumentException)
        {
            // Only these three exception types mean not found; any other exception from Descendant
            // propagates out of the public method.
            failure = CommandOutcome.BadRequest("测点不存在：" + path);
            return false;
        }

        // A leaf outside every entry group has no intent queue and is never polled, so there is
        // nothing to enqueue on.
        if (tag.SearchEntry() is not { } entry)
        {
            failure = CommandOutcome.Conflict("测点不在任何入口内（不会被轮询）：" + path);
            return false;
        }

        target = new Target(project, tag, entry);
        return true;
    }

    /// <summary>
    /// Parses the operator-typed text into the tag's value type. Floating point uses the invariant
    /// decimal format with scientific notation, so the NaN rendered on the stream reads back as NaN.
    /// </summary>
    private static bool TryParseValue(ITag tag, string? raw, out object? value, out string? error)
    {
        value = null;
        error = null;
        if (raw is null)
        {
            error = "raw 不能为空";
            return false;
        }

        try
        {
            switch (tag.TagKind())
            {
                case "BYTE":
                    // NumberStyles.Integer accepts surrounding whitespace and a leading sign.
                    // "1e3" or "1,000" throws FormatException, and "-1" for UINT16 or "256" for
                    // BYTE throws OverflowException; both land in the catch below.
                    value = byte.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "INT16":
                    value = short.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "UINT16":
                    value = ushort.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "INT32":
                    value = int.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "UINT32":
                    value = uint.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "INT64":
                    value = long.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "UINT64":
                    value = ulong.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                case "FLOAT":
                    value = float.Parse(raw, FloatFormat, CultureInfo.InvariantCulture);
                    return true;
                case "DOUBLE":
                    value = double.Parse(raw, FloatFormat, CultureInfo.InvariantCulture);
                    return true;
                case "BIT" or "DI" or "DO":
                    if (!TryParseBool(raw, out var flag))
                    {
                        error = "无法解析为布尔值（接受 true/false/1/0）：" + raw;
                        return false;
                    }
                    value = flag;
                    return true;
                case "STR":
                    value = raw;
                    return true;
                default:
                    // Matching on the kind is case-sensitive, so any kind not listed exactly as
                    // above is refused.
                    error = $"不支持用文本写入的类型：{tag.TagKind()}（当前值类型：{tag.Value?.GetType().Name ?? "null"}）";
                    return false;
            }
        }
        catch (Exception ex) when (ex is FormatException or OverflowException)
        {
            error = "无法解析为 " + tag.TagKind() + "：" + raw;
            return false;
        }
    }

    private static bool TryParseBool(string raw, out bool value)
    {
        // bool.TryParse accepts "true" and "false" in any letter case with surrounding whitespace.
        // "1" and "0" must match exactly, so " 1" is refused.
        if (bool.TryParse(raw, out value))
            return true;
        if (raw == "1")
        {
            value = true;
            return true;
        }
        if (raw == "0")
        {
            value = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Without AllowThousands, "1,5" is refused rather than read as fifteen.
    /// </summary>
    private const NumberStyles FloatFormat =
        NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign
        | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

    private readonly struct Target(ITagsProject project, ITag tag, ITagGrp entry)
    {
        public ITagsProject Project { get; } = project;
        public ITag Tag { get; } = tag;
        public ITagGrp Entry { get; } = entry;
    }
}
