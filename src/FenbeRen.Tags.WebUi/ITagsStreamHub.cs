namespace FenbeRen.Tags.WebUi;

/// <summary>一条观测流的广播枢纽：把运行中项目的树和值变化推给订阅它的各个 piper。</summary>
internal interface ITagsStreamHub
{
    /// <summary>当前项目的运行号；还没有项目运行过时为 0。</summary>
    long Epoch { get; }

    /// <summary>挂到项目控制器上，开始投递。</summary>
    void Start();

    /// <summary>停止投递并结束全部 piper。</summary>
    void Stop();

    Task StopAsync(CancellationToken cancellationToken);

    /// <summary>当前项目的树；没有项目运行时为空树。</summary>
    TreeDto GetTree();

    /// <summary>客户端离开：不再向这个 piper 投递。</summary>
    void RemovePiper(SseFramesPiper piper);
}
