namespace FenbeRen.Tags;

/// <summary>入口组的一条写入意图：在该入口自己的轮次里执行。</summary>
public delegate ValueTask TagGrpWriteIntent(ITagGrp entry, CancellationToken cancellationToken);

/// <summary>入口组每一轮结束后的回调；<paramref name="turn"/> 为该入口的轮次号。</summary>
public delegate Task TagGrpTurnProcess(ITagGrp entry, long turn, CancellationToken cancellationToken);

/// <summary>一个运行中的项目。</summary>
public interface ITagsProject
{
    /// <summary>项目所在的文件夹。</summary>
    string ProjectRoot { get; }

    /// <summary>根组。</summary>
    ITagGrp Tags { get; }

    /// <summary>
    /// 把意图排进入口 <paramref name="entryName"/> 的有界意图队列；队列满时返回 <c>false</c>。
    /// <paramref name="done"/> 在意图执行、它写脏的测点写到设备之后完成（设备失败时为出错）。
    /// </summary>
    bool WriteIntent(string entryName, TagGrpWriteIntent intent, out Task done);

    /// <summary>订阅入口 <paramref name="entryName"/> 每一轮之后的回调；释放返回值即退订。</summary>
    IDisposable SubscribeTurnProcess(string entryName, TagGrpTurnProcess process);
}

/// <summary>项目控制器：启动、停止项目，并让观察者挂到每一次运行上。</summary>
public interface ITagsProjectCtrl
{
    /// <summary>运行中的项目；没有则为 <c>null</c>。</summary>
    ITagsProject? Project { get; }

    bool TryGetRunning([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ITagsProject? project, out long runId);

    /// <summary>
    /// 对运行中的项目立即调用 <paramref name="attach"/>，之后每次启动再调用一次；项目停止时释放它的返回值。
    /// 释放本方法的返回值即结束挂接。
    /// </summary>
    IDisposable AttachRunningProject(Func<ITagsProject, long, IDisposable> attach);

    /// <summary>从项目文件夹加载并启动项目（先停止正在运行的那一个）；每次启动一个新的运行号。</summary>
    ITagsProject Start(string projectRoot);

    void Stop();
}

/// <summary>驱动：运行时经它读写通道所连设备上的测点。按 <see cref="Name"/> 与通道的 driver 对上。</summary>
public interface ITagDriver
{
    string Name { get; }

    ValueTask<object?> ReadAsync(TagChannel channel, ITag tag, CancellationToken cancellationToken);

    ValueTask WriteAsync(TagChannel channel, ITag tag, object? value, CancellationToken cancellationToken);
}

/// <summary>实现层（驱动）提供的附加 schema：<c>(目标命名空间, XSD 文本)</c>。</summary>
public interface ITagsProjectSchemaProvider
{
    IEnumerable<(string Namespace, string Content)> GetSchemaContents();
}
