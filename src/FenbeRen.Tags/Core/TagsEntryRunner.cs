/*
 * Runs the polling loop for one entry group. RunAsync waits the scan interval between turns and
 * calls TurnAsync only while the entry is enabled, so intents queued through TryEnqueue stay in a
 * bounded single-reader channel until an enabled turn drains them. Each intent runs with its own
 * list in Entry.Recording, and those lists are later matched against per-tag write failures to
 * settle each intent's task. A turn then writes every dirty point through the driver named by its
 * channel, gathers unscanned points and calls the subscribers added by Subscribe. When RunAsync
 * ends, the channel is closed and any intents still queued are cancelled.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;

namespace FenbeRen.Tags.Core;

/// <summary>
/// 一个入口组的轮询：启用时按自己的扫描周期一轮一轮地跑（禁用时意图留在队列里）。一轮依次：
/// 按序执行排队的意图；把它们写脏的测点经通道的驱动写到设备，随后完成各意图的任务（设备失败的为出错）；
/// 从设备采集启用的容器下尚未采集的测点（cbnt 块里的测点按块自己的标志整块采集）并标为已采集；
/// 最后调用轮次订阅者。
/// </summary>
internal sealed class TagsEntryRunner
{
    /// <summary>每个入口的意图队列容量。</summary>
    public const int IntentQueueCapacity = 64;

    /// <summary>入口及其上级都没设扫描周期时的周期（毫秒）。</summary>
    public const int DefaultScanInterval = 1000;

    /// <summary>
    /// TryEnqueue uses TryWrite, which ignores FullMode Wait and returns false when the queue is
    /// full, so with 64 intents pending the 65th is refused rather than waited on. Only the
    /// RunAsync path reads the channel, which keeps SingleReader valid.
    /// </summary>
    private readonly Channel<PendingIntent> _intents = Channel.CreateBounded<PendingIntent>(
        new BoundedChannelOptions(IntentQueueCapacity) { FullMode = BoundedChannelFullMode.Wait, SingleReader = true });
    private readonly IReadOnlyDictionary<string, ITagDriver> _drivers;
    private readonly ILogger _logger;
    private readonly object _gate = new();
    /// <summary>
    /// The array is copied on write under _gate, so TurnAsync can loop over the array it read
    /// without locking, even if the subscribers change during the turn.
    /// </summary>
    private TagGrpTurnProcess[] _processes = [];
    /// <summary>
    /// Counts only turns that reached the subscriber step, so the first such turn is number 1.
    /// </summary>
    private long _turn;

    public TagsEntryRunner(RuntimeTagGrp entry, IReadOnlyDictionary<string, ITagDriver> drivers, ILogger logger)
    {
        Entry = entry;
        _drivers = drivers;
        _logger = logger;
    }

    public RuntimeTagGrp Entry { get; }

    public bool TryEnqueue(TagGrpWriteIntent intent, out Task done)
    {
        var pending = new PendingIntent(intent);
        done = pending.Done.Task;
        if (_intents.Writer.TryWrite(pending))
            return true;
        // A refusal both returns false and faults the task, so a caller awaiting done also sees
        // the full-queue error.
        pending.Done.TrySetException(new InvalidOperationException($"入口 {Entry.Descriptor.Name} 的写入意图队列已满"));
        return false;
    }

    public IDisposable Subscribe(TagGrpTurnProcess process)
    {
        lock (_gate)
            _processes = [.. _processes, process];
        return new ActionDisposable(() =>
        {
            lock (_gate)
                _processes = [.. _processes.Where(p => p != process)];
        });
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // The interval is read once at start; when neither the entry nor its parents set one, it
        // falls back to 1000 ms.
        var interval = TimeSpan.FromMilliseconds(Entry.SearchScanInterval() ?? DefaultScanInterval);
        try
        {
            while (true)
            {
                // A disabled entry skips the turn but still waits the interval, so its intents
                // stay queued until the runner stops.
                if (Entry.IsEnabled)
                {
                    try
                    {
                        await TurnAsync(cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // A failed turn is only logged, and the loop goes on to the next delay.
                        _logger.LogError(ex, "入口 {Entry} 的一轮失败", Entry.Descriptor.Name);
                    }
                }
                // The delay comes after the turn, so the time from one turn to the next is the
                // turn's duration plus the interval.
                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
        finally
        {
            // The writer is completed first, so a TryEnqueue after this point fails instead of
            // slipping in after the drain. Every intent still queued then gets a cancelled task.
            _intents.Writer.TryComplete();
            while (_intents.Reader.TryRead(out var pending))
                pending.Done.TrySetCanceled();
        }
    }

    private async Task TurnAsync(CancellationToken cancellationToken)
    {
        // Only intents that returned normally are listed here; an intent that threw is faulted at
        // once, and its recorded tags are not tied to it.
        var ran = new List<(PendingIntent Intent, List<RuntimeTag> Tags)>();
        while (_intents.Reader.TryRead(out var pending))
        {
            var recorded = new List<RuntimeTag>();
            Entry.Recording = recorded;
            try
            {
                await pending.Intent(Entry, cancellationToken).ConfigureAwait(false);
                ran.Add((pending, recorded));
            }
            catch (Exception ex)
            {
                pending.Done.TrySetException(ex);
            }
            finally
            {
                // Recording is cleared even on failure, so tag changes made outside an intent are
                // not recorded against the previous one.
                Entry.Recording = null;
            }
        }

        // A tag whose write fails is not marked Written, so it stays dirty and the write is
        // retried on the next turn.
        var failures = new Dictionary<RuntimeTag, Exception>();
        foreach (var tag in Points(Entry))
        {
            if (!tag.IsDirty)
                continue;
            try
            {
                var channel = tag.SearchChannel()!;
                // A driver name with no registered driver throws KeyNotFoundException inside this
                // try, and it is recorded as that tag's failure.
                await _drivers[channel.Driver].WriteAsync(channel, tag, tag.Value, cancellationToken).ConfigureAwait(false);
                tag.Written();
            }
            catch (Exception ex)
            {
                failures[tag] = ex;
                _logger.LogWarning(ex, "写入测点 {Tag} 失败", tag.Descriptor.Name);
            }
        }
        foreach (var (pending, tags) in ran)
        {
            // For tags that did not fail, GetValueOrDefault gives null. Example: an intent
            // recorded [a, b] and b's write failed, so the task faults with b's exception. An
            // intent with no failed tags, including one that recorded none, completes
            // successfully.
            if (tags.Select(failures.GetValueOrDefault).FirstOrDefault(ex => ex is not null) is { } failure)
                pending.Done.TrySetException(failure);
            else
                pending.Done.TrySetResult();
        }

        // Gathering runs after the writes, so a point whose write failed is still dirty and is
        // skipped rather than overwritten by the device value.
        await GatherAsync(Entry, cancellationToken).ConfigureAwait(false);

        var turn = ++_turn;
        foreach (var process in _processes)
        {
            try
            {
                await process(Entry, turn, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "入口 {Entry} 的轮次回调失败", Entry.Descriptor.Name);
            }
        }
    }

    /// <summary>本入口的全部测点（不含嵌套入口组里的）。</summary>
    private static IEnumerable<RuntimeTag> Points(ITagGrp grp)
    {
        foreach (var child in grp.Children.Values)
        {
            switch (child)
            {
                // A nested group marked as an entry is skipped, so this runner never writes its
                // points. Enabled flags are not checked here, so dirty points under disabled
                // groups are still written.
                case TagUnion.TagGrp { Value: { Descriptor.IsEntry: false } sub }:
                    foreach (var tag in Points(sub))
                        yield return tag;
                    break;
                case TagUnion.TagCbnt cbnt:
                    foreach (var tag in cbnt.Value.Children.Values)
                        yield return (RuntimeTag)tag;
                    break;
                case TagUnion.TagUnit unit:
                    yield return (RuntimeTag)unit.Value;
                    break;
            }
        }
    }

    private async Task GatherAsync(ITagGrp grp, CancellationToken cancellationToken)
    {
        foreach (var child in grp.Children.Values)
        {
            switch (child)
            {
                // Unlike Points, gathering descends only into enabled non-entry groups.
                case TagUnion.TagGrp { Value: { Descriptor.IsEntry: false, IsEnabled: true } sub }:
                    await GatherAsync(sub, cancellationToken).ConfigureAwait(false);
                    break;
                // Example: b0 is dirty and b1 reads fine, so whole becomes false and IsScanned
                // stays false. The block, including b1, is then read again on later turns.
                case TagUnion.TagCbnt { Value: { IsEnabled: true, IsScanned: false } cbnt }:
                    var whole = true;
                    foreach (var tag in cbnt.Children.Values)
                        whole &= await GatherAsync((RuntimeTag)tag, cancellationToken).ConfigureAwait(false);
                    cbnt.IsScanned = whole;
                    break;
                // A unit point is read only while IsScanned is false.
                case TagUnion.TagUnit { Value: RuntimeTag { IsScanned: false } tag }:
                    await GatherAsync(tag, cancellationToken).ConfigureAwait(false);
                    break;
            }
        }
    }

    /// <summary>采集一个测点；脏的（写入未成功的）留到写成之后。</summary>
    private async Task<bool> GatherAsync(RuntimeTag tag, CancellationToken cancellationToken)
    {
        // A dirty point returns false so the device value does not replace a local value that has
        // not been written yet.
        if (tag.IsDirty)
            return false;
        try
        {
            var channel = tag.SearchChannel()!;
            tag.Gathered(await _drivers[channel.Driver].ReadAsync(channel, tag, cancellationToken).ConfigureAwait(false));
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "采集测点 {Tag} 失败", tag.Descriptor.Name);
            return false;
        }
    }

    private sealed class PendingIntent(TagGrpWriteIntent intent)
    {
        public TagGrpWriteIntent Intent { get; } = intent;

        /// <summary>
        /// Continuations of callers awaiting Done run asynchronously, so they do not run inline on
        /// the runner's turn.
        /// </summary>
        public TaskCompletionSource Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}

internal sealed class ActionDisposable(Action dispose) : IDisposable
{
    private Action? _dispose = dispose;

    /// <summary>
    /// Exchange ensures the action runs at most once, even if Dispose is called again or
    /// concurrently.
    /// </summary>
    public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
}
