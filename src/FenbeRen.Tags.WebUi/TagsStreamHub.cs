/*
 * Streams observation data from the controller's running tags project to server-sent-event
 * subscribers, called pipers. Start hooks the hub onto the running project. AttachProject then
 * builds a ProjectIndex, broadcasts a state frame and registers a turn callback for each entry.
 * OnTurn diffs the entry and queues the change in a bounded channel, and a single pump task turns
 * each queued batch into value frames for the pipers that watch that entry. A second task sends
 * heartbeat pings. The piper set and the frame fan-out are guarded by _gate, and the epoch (the
 * run id) lets stale callbacks and batches be dropped after a project swap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FenbeRen.Tags.WebUi.Internal;

namespace FenbeRen.Tags.WebUi;

/// <summary>观测流的广播枢纽：值流的唯一生产者。</summary>
internal sealed class TagsStreamHub : ITagsStreamHub, IDisposable
{
    private readonly ITagsProjectCtrl _ctrl;
    private readonly TagsStreamOptions _options;
    private readonly ILogger<TagsStreamHub>? _logger;
    private readonly object _gate = new object();
    /// <summary>
    /// Read and changed only under _gate.
    /// </summary>
    private readonly HashSet<SseFramesPiper> _pipers = new HashSet<SseFramesPiper>();
    /// <summary>
    /// Turn callbacks write to this channel concurrently, and only PumpAsync reads from it.
    /// </summary>
    private readonly Channel<PendingBatch> _pending;
    private IDisposable? _attachment;
    /// <summary>
    /// Volatile so that OnTurn, GetTree and Epoch can read the latest index, project and state
    /// without taking _gate.
    /// </summary>
    private volatile ProjectIndex? _index;
    private volatile ITagsProject? _project;
    private volatile StateDto _state = new(0, false, null);
    /// <summary>
    /// Mirrors _pipers.Count so OnTurn can skip diffing without taking the lock.
    /// </summary>
    private int _pipersCount;
    /// <summary>
    /// Set to 1 when a batch could not be queued; the pump clears it and resyncs all pipers.
    /// </summary>
    private int _overflow;
    /// <summary>
    /// Int flags so Interlocked can switch each one exactly once.
    /// </summary>
    private int _started;
    private int _stopped;
    private CancellationTokenSource? _cts;
    private Task? _pumpTask;
    private Task? _heartbeatTask;

    internal TagsStreamHub(ITagsProjectCtrl ctrl, TagsStreamOptions options, ILogger<TagsStreamHub>? logger = null)
    {
        ArgumentNullException.ThrowIfNull(ctrl);
        ArgumentNullException.ThrowIfNull(options);
        _ctrl = ctrl;
        _options = options;
        _logger = logger;
        if (options.ReconcileInterval <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(options), options.ReconcileInterval, "ReconcileInterval 必须大于 0");
        }
        if (options.HeartbeatInterval <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(options), options.HeartbeatInterval, "HeartbeatInterval 必须大于 0");
        }
        if (options.PiperQueueCapacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(options), options.PiperQueueCapacity, "SubscriberQueueCapacity 必须大于 0");
        }
        if (options.PendingQueueCapacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(options), options.PendingQueueCapacity, "PendingQueueCapacity 必须大于 0");
        }
        // FullMode is Wait, but OnTurn uses TryWrite, which returns false on a full channel
        // instead of blocking the callback.
        _pending = Channel.CreateBounded<PendingBatch>(new BoundedChannelOptions(options.PendingQueueCapacity)
        {
            FullMode = BoundedChannelFullMode.Wait,
            SingleReader = true,
            SingleWriter = false,
        });
    }

    /// <inheritdoc />
    public long Epoch => _state.Epoch;

    /// <inheritdoc />
    public void Start()
    {
        // A stopped hub cannot be started again.
        if (Volatile.Read(ref _stopped) != 0)
        {
            return;
        }
        // Only the first call gets past this check.
        if (Interlocked.Exchange(ref _started, 1) != 0)
        {
            return;
        }
        var cts = new CancellationTokenSource();
        _cts = cts;
        // The tasks capture the local token source, so Stop nulling _cts does not detach them from
        // cancellation.
        _pumpTask = Task.Run(() => PumpAsync(cts.Token));
        _heartbeatTask = Task.Run(() => HeartbeatAsync(cts.Token));
        // Attaching after both tasks are running gives batches queued by early callbacks a reader.
        _attachment = _ctrl.AttachRunningProject(AttachProject);
    }

    /// <inheritdoc />
    public void Stop()
    {
        // Setting _stopped inside the lock means a concurrent Subscribe either sees the flag and
        // completes its piper, or is added before this loop completes it.
        lock (_gate)
        {
            if (Interlocked.Exchange(ref _stopped, 1) != 0)
            {
                return;
            }
            foreach (var piper in _pipers)
            {
                piper.Complete();
            }
            _pipers.Clear();
            Interlocked.Exchange(ref _pipersCount, 0);
        }
        // Exchange ensures the attachment is disposed once; its OnDetached call then returns early
        // because _stopped is already set.
        Interlocked.Exchange(ref _attachment, null)?.Dispose();
        var source = Interlocked.Exchange(ref _cts, null);
        if (source != null)
        {
            try
            {
                source.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <inheritdoc />
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        Stop();
        // Only cancellation is swallowed; any other fault from the pump or heartbeat task
        // propagates to the caller.
        foreach (var task in new[] { _pumpTask, _heartbeatTask })
        {
            if (task != null)
            {
                try
                {
                    await task.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
        _pumpTask = null;
        _heartbeatTask = null;
    }

    /// <inheritdoc />
    public TreeDto GetTree()
    {
        var index = _index;
        var state = _state;
        // With no index or no started state, an empty tree carrying the current epoch is returned.
        return index is null || !state.IsStarted
            ? new TreeDto(state.Epoch, false, string.Empty, Array.Empty<TagNodeDto>())
            : index.Tree;
    }

    /// <summary>订阅共享值流：为本 piper 建立自己的队列。
    /// 先补发 state 与按当前集合过滤的全量帧，再加入分派集。</summary>
    public SseFramesPiper Subscribe(IReadOnlySet<string> entries)
    {
        var piper = new SseFramesPiper(this, entries, _options.PiperQueueCapacity);
        lock (_gate)
        {
            if (Volatile.Read(ref _stopped) != 0)
            {
                piper.Complete();
                return piper;
            }
            // The state frame and full snapshots are queued before the piper joins _pipers, all
            // under _gate, so no delta for this piper can precede its snapshot.
            piper.Enqueue(SseFrames.State(_state));
            var index = _index;
            if (index != null && _state.IsStarted)
            {
                foreach (var stream in index.Entries)
                {
                    if (piper.ContainsEntry(stream.Key))
                    {
                        piper.Enqueue(BuildFullFrameLocked(index, stream));
                    }
                }
            }
            _pipers.Add(piper);
            Interlocked.Increment(ref _pipersCount);
        }
        return piper;
    }

    /// <inheritdoc />
    public void RemovePiper(SseFramesPiper piper)
    {
        lock (_gate)
        {
            // The count is decremented only when the piper was actually present, so a repeated
            // removal leaves it consistent.
            if (_pipers.Remove(piper))
            {
                Interlocked.Decrement(ref _pipersCount);
            }
        }
    }

    /// <summary>重连补齐：state + 按当前集合过滤的全量帧。</summary>
    public IReadOnlyList<ReadOnlyMemory<byte>> BuildSyncFrames(SseFramesPiper piper)
    {
        // Built under _gate so the snapshot cannot interleave with a PublishFrame for the same
        // entries.
        lock (_gate)
        {
            var frames = new List<ReadOnlyMemory<byte>>{ SseFrames.State(_state) };
            var index = _index;
            if (index != null && _state.IsStarted)
            {
                foreach (var stream in index.Entries)
                {
                    if (piper.ContainsEntry(stream.Key))
                    {
                        frames.Add(BuildFullFrameLocked(index, stream));
                    }
                }
            }
            return frames;
        }
    }

    /// <inheritdoc />
    public void Dispose() => Stop();

    /// <summary>构建项目索引并广播状态，再为每个入口订阅轮次回调（<see cref="ITagsProject.SubscribeTurnProcess"/>）。</summary>
    private IDisposable AttachProject(ITagsProject project, long runId)
    {
        ProjectIndex index;
        try
        {
            // If building fails, the state is left unchanged and an attachment with an empty list
            // is returned; disposing it still runs OnDetached.
            index = ProjectIndex.Build(runId, project);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "构建观测索引失败（项目根目录={ProjectRoot}）", project.ProjectRoot);
            return new ProjectAttachment(this, runId, new List<IDisposable>(0));
        }

        lock (_gate)
        {
            _project = project;
            _index = index;
            _state = new StateDto(runId, true, project.ProjectRoot);
            // Existing pipers get the new state and are marked for resync, because their earlier
            // snapshots belong to the previous epoch.
            Broadcast(SseFrames.State(_state));
            foreach (var piper in _pipers)
            {
                piper.MarkResync();
            }
        }

        var subscriptions = new List<IDisposable>(index.Entries.Count);
        foreach (var stream in index.Entries)
        {
            // Stops adding subscriptions once the hub has been stopped.
            if (Volatile.Read(ref _stopped) != 0)
            {
                break;
            }
            var entryKey = stream.Key;
            try
            {
                subscriptions.Add(project.SubscribeTurnProcess(
                    entryKey,
                    (_, _, _) => { OnTurn(runId, entryKey); return Task.CompletedTask; }));
            }
            catch (Exception ex)
            {
                // A failed entry is skipped, and the remaining entries are still subscribed.
                _logger?.LogWarning(ex, "无法为入口 {Entry} 订阅轮次回调（项目可能已释放）：该入口只能观测结构，观测不到值", entryKey);
            }
        }

        return new ProjectAttachment(this, runId, subscriptions);
    }

    /// <summary>项目卸载：若仍有项目在运行则不覆盖全局态；否则仅当代标号相符时清空并广播停止状态。</summary>
    private void OnDetached(long runId)
    {
        if (Volatile.Read(ref _stopped) != 0)
        {
            return;
        }
        // While the controller reports a running project, the global state is left as it is.
        if (_ctrl.TryGetRunning(out _, out _))
        {
            return;
        }
        lock (_gate)
        {
            // An epoch mismatch means a newer project has already attached, so its state must not
            // be cleared.
            if (_project is null || _state.Epoch != runId)
            {
                return;
            }
            _project = null;
            _index = null;
            // Only IsStarted changes; the epoch and project root are kept in the stopped state.
            _state = new StateDto(_state.Epoch, false, _state.ProjectRoot);
            Broadcast(SseFrames.State(_state));
        }
    }

    /// <summary>轮次回调：对入口做快照差分并入队；队列满时标记溢出，由泵线程令所有 piper 重新同步。</summary>
    private void OnTurn(long epoch, string entryKey)
    {
        // With no pipers, Diff is not called at all.
        if (Volatile.Read(ref _pipersCount) == 0)
        {
            return;
        }
        var index = _index;
        // Drops callbacks from a run whose index has been replaced or cleared.
        if (index is null || index.Epoch != epoch)
        {
            return;
        }
        if (!index.ByKey.TryGetValue(entryKey, out var stream))
        {
            return;
        }
        var delta = stream.Collector.Diff();
        if (delta is null)
        {
            return;
        }

        var batch = new PendingBatch(epoch, entryKey, DateTime.UtcNow, delta);
        // When the channel is full the batch is dropped; the overflow flag makes the pump resync
        // every piper instead.
        if (!_pending.Writer.TryWrite(batch))
        {
            Interlocked.Exchange(ref _overflow, 1);
        }
    }

    /// <summary>逐批取出差分并发布；发生过溢出时先令所有 piper 重新同步。</summary>
    private async Task PumpAsync(CancellationToken ct)
    {
        try
        {
            while (true)
            {
                // Drains queued batches synchronously and waits only once the channel is empty.
                if (_pending.Reader.TryRead(out var batch))
                {
                    // An overflow raised while the queue was empty stays pending until the next
                    // batch is dequeued.
                    if (Interlocked.Exchange(ref _overflow, 0) == 1)
                    {
                        MarkAllResync();
                    }
                    try
                    {
                        // A publish failure is logged and the loop moves on to the next batch.
                        Publish(batch);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "发送观测帧失败（入口={Entry}）", batch.EntryKey);
                    }
                    continue;
                }
                // Returns false only if the channel is completed; cancellation throws and is
                // caught below.
                if (!await _pending.Reader.WaitToReadAsync(ct).ConfigureAwait(false))
                {
                    break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>按 ReconcileInterval 定时检查，到 HeartbeatInterval 时广播心跳帧。</summary>
    private async Task HeartbeatAsync(CancellationToken ct)
    {
        // Pings are checked only on reconcile ticks. With a 10 s reconcile and a 15 s heartbeat,
        // the first ping goes out at 20 s and the next due time is 35 s, so it is sent at 40 s.
        using var timer = new PeriodicTimer(_options.ReconcileInterval);
        var nextPing = DateTime.UtcNow + _options.HeartbeatInterval;
        try
        {
            while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
            {
                if (DateTime.UtcNow >= nextPing)
                {
                    nextPing = DateTime.UtcNow + _options.HeartbeatInterval;
                    Broadcast(SseFrames.Ping);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void Publish(in PendingBatch batch)
    {
        var index = _index;
        // The epoch is checked again because a new project may have attached while the batch was
        // queued.
        if (index is null || index.Epoch != batch.Epoch)
        {
            return;
        }
        if (!index.ByKey.TryGetValue(batch.EntryKey, out var stream))
        {
            return;
        }

        var values = batch.Delta.Values;
        // An empty flag list is collapsed to null, so no flags are sent.
        var containerFlags = batch.Delta.ContainerFlags.Count == 0 ? null : batch.Delta.ContainerFlags;

        if (values.Count == 0)
        {
            // 纯标志变化：发送空值帧，仅携带容器标志。
            PublishFrame(batch.Epoch, stream, batch.SampledAtUtc, false, Array.Empty<TagValueDto>(), containerFlags);
            return;
        }

        // A MaxValuesPerFrame of zero or less is treated as 1.
        var maxPerFrame = Math.Max(1, _options.MaxValuesPerFrame);
        if (values.Count <= maxPerFrame)
        {
            PublishFrame(batch.Epoch, stream, batch.SampledAtUtc, false, values, containerFlags);
            return;
        }

        var start = 0;
        while (start < values.Count)
        {
            // With 250 values and a maximum of 100, chunks of 100, 100 and 50 are sent.
            var chunkSize = Math.Min(maxPerFrame, values.Count - start);
            var chunk = values.GetRange(start, chunkSize);
            // 容器标志只随首帧发送。
            PublishFrame(batch.Epoch, stream, batch.SampledAtUtc, false, chunk, start == 0 ? containerFlags : null);
            start += maxPerFrame;
        }
    }

    private void PublishFrame(long epoch, EntryStream stream, DateTime sampledAtUtc, bool full, IReadOnlyList<TagValueDto> values, IReadOnlyList<ContainerFlagDto>? containerFlags)
    {
        lock (_gate)
        {
            // Re-checked under _gate because the index can be swapped between Publish's check and
            // this lock.
            if (_index?.Epoch != epoch)
            {
                return;
            }
            // The sequence number advances once per frame, even if no piper watches this entry.
            var frame = SseFrames.Values(new EntryValuesDto(epoch, stream.Key, stream.IncrementSeq(), sampledAtUtc, full, values, containerFlags));
            foreach (var piper in _pipers)
            {
                if (piper.ContainsEntry(stream.Key))
                {
                    piper.Enqueue(frame);
                }
            }
        }
    }

    /// <summary>
    /// Callers shown here hold _gate. The frame is marked full, carries every value sampled now and
    /// has no container flags, and it takes a sequence number from the same counter that deltas
    /// use.
    /// </summary>
    private ReadOnlyMemory<byte> BuildFullFrameLocked(ProjectIndex index, EntryStream stream)
    {
        var all = stream.Collector.GetAll();
        return SseFrames.Values(new EntryValuesDto(index.Epoch, stream.Key, stream.IncrementSeq(), DateTime.UtcNow, true, all, null));
    }

    private void Broadcast(ReadOnlyMemory<byte> frame)
    {
        // Monitor locks are reentrant, so AttachProject and OnDetached can call this while already
        // holding _gate.
        lock (_gate)
        {
            foreach (var piper in _pipers)
            {
                piper.Enqueue(frame);
            }
        }
    }

    /// <summary>令所有 piper 重新同步。</summary>
    private void MarkAllResync()
    {
        lock (_gate)
        {
            foreach (var piper in _pipers)
            {
                piper.MarkResync();
            }
        }
    }

    /// <summary>
    /// Returned to the controller as the attach handle; disposing it unsubscribes the turn
    /// callbacks and then notifies the hub through OnDetached.
    /// </summary>
    private sealed class ProjectAttachment : IDisposable
    {
        private readonly TagsStreamHub _hub;
        private readonly long _runId;
        private List<IDisposable>? _subscriptions;

        internal ProjectAttachment(TagsStreamHub hub, long runId, List<IDisposable> subscriptions)
        {
            _hub = hub;
            _runId = runId;
            _subscriptions = subscriptions;
        }

        public void Dispose()
        {
            // Exchange makes disposal run once, even under concurrent calls.
            var list = Interlocked.Exchange(ref _subscriptions, null);
            if (list is null)
            {
                return;
            }
            foreach (var subscription in list)
            {
                subscription.Dispose();
            }
            _hub.OnDetached(_runId);
        }
    }

    /// <summary>
    /// Carries the epoch and entry key so Publish can discard the batch if the project has changed
    /// since it was queued.
    /// </summary>
    private readonly record struct PendingBatch(long Epoch, string EntryKey, DateTime SampledAtUtc, EntryDelta Delta);
}
