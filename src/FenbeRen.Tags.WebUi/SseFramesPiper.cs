/*
 * Buffers the encoded frames for one streaming client behind a lock on the queue, with a semaphore
 * used only as a wake-up signal. Producers call Enqueue, MarkResync or Complete. The reader loops
 * on WaitAsync, then calls TakeResync and drains with TryDequeue. An overflow or a MarkResync
 * drops the backlog and refuses new frames until the reader takes the resync flag and sends sync
 * frames instead. Dispose completes the piper and removes it from the hub.
 */
namespace FenbeRen.Tags.WebUi;

/// <summary>
/// 一个客户端的有界帧队列。队列溢出时标记为需重新同步：积压的帧丢弃，客户端下一次取到的是
/// 枢纽的同步帧（<see cref="TagsStreamHub.BuildSyncFrames"/>）。释放时从枢纽退订。
/// </summary>
internal sealed class SseFramesPiper : IDisposable
{
    private readonly ITagsStreamHub _hub;
    private readonly IReadOnlySet<string> _entries;
    private readonly int _capacity;
    private readonly Queue<ReadOnlyMemory<byte>> _queue = new();
    private readonly SemaphoreSlim _signal = new(0);
    private bool _resync;
    private bool _completed;

    public SseFramesPiper(ITagsStreamHub hub, IReadOnlySet<string> entries, int capacity)
    {
        _hub = hub;
        _entries = entries;
        _capacity = capacity;
    }

    /// <summary>客户端是否要这个入口的帧；没点名任何入口即全部都要。</summary>
    public bool ContainsEntry(string key) => _entries.Count == 0 || _entries.Contains(key);

    public void Enqueue(ReadOnlyMemory<byte> frame)
    {
        lock (_queue)
        {
            if (_completed || _resync)
                return;
            // An overflow discards the whole backlog rather than a single frame. For example, with
            // capacity 3 a fourth frame clears the three queued frames and sets resync.
            if (_queue.Count >= _capacity)
            {
                MarkResync();
                return;
            }
            _queue.Enqueue(frame);
        }
        Signal();
    }

    public void MarkResync()
    {
        lock (_queue)
        {
            _queue.Clear();
            _resync = true;
        }
        Signal();
    }

    public void Complete()
    {
        lock (_queue)
            _completed = true;
        Signal();
    }

    /// <summary>等到有帧或需重新同步；piper 已结束时返回 <c>false</c>。</summary>
    public async Task<bool> WaitAsync(CancellationToken cancellationToken)
    {
        while (true)
        {
            lock (_queue)
            {
                if (_completed)
                    return false;
                if (_resync || _queue.Count > 0)
                    return true;
            }
            await _signal.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>取走重新同步标记。</summary>
    public bool TakeResync()
    {
        lock (_queue)
        {
            var resync = _resync;
            _resync = false;
            return resync;
        }
    }

    public bool TryDequeue(out ReadOnlyMemory<byte> frame)
    {
        lock (_queue)
            return _queue.TryDequeue(out frame);
    }

    public void Dispose()
    {
        Complete();
        _hub.RemovePiper(this);
    }

    private void Signal()
    {
        // Releases only when the count is zero, so bursts of signals collapse into roughly one
        // wake-up. WaitAsync rechecks the state under the lock after every wake, so a spare
        // release only costs one extra loop.
        if (_signal.CurrentCount == 0)
            _signal.Release();
    }
}
