using System;

namespace FenbeRen.Tags.WebUi;

/// <summary>
/// Per-process parameters of the tags stream.
/// </summary>
public sealed class TagsStreamOptions
{
    /// <summary>Heartbeat interval for SSE connections.</summary>
    public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(15);
    /// <summary>Periodic snapshot interval.</summary>
    public TimeSpan ReconcileInterval { get; set; } = TimeSpan.FromSeconds(1);
    /// <summary>Capacity of each client's frame queue; a client that overflows it is resynced.</summary>
    public int PiperQueueCapacity { get; set; } = 64;
    /// <summary>Maximum number of tag values per data frame sent to web clients.</summary>
    public int MaxValuesPerFrame { get; set; } = 2000;
    /// <summary>Capacity of the bounded queue of turn deltas waiting to be
    /// published; when it overflows, every client is resynced.</summary>
    public int PendingQueueCapacity { get; set; } = 1024;
    /// <summary>Per-request timeout for command operations (write, rescan).</summary>
    public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromSeconds(5);
}
