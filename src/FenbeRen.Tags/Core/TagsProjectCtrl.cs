/*
 * Runs at most one project at a time and keeps a list of attachments that follow every run.
 * Drivers are indexed by name, and a later driver with the same name replaces an earlier one.
 * Start, Stop, attach and detach all take one lock, so an attachment cannot interleave with a
 * start or stop. Each start increments the run id given to attachments and to TryGetRunning.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace FenbeRen.Tags.Core;

/// <summary>项目控制器：一次只运行一个项目，驱动按名字取自注册的 <see cref="ITagDriver"/>。</summary>
public sealed class TagsProjectCtrl : ITagsProjectCtrl, IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, ITagDriver> _drivers = new(StringComparer.Ordinal);
    private readonly List<Attachment> _attachments = [];
    private readonly ILogger _logger;
    /// <summary>
    /// Volatile so that Project can be read without the lock. TryGetRunning takes the lock so that
    /// the project and the run id are read as a matching pair.
    /// </summary>
    private volatile TagsProject? _project;
    private long _runId;

    public TagsProjectCtrl(IEnumerable<ITagDriver> drivers, ILogger<TagsProjectCtrl>? logger = null)
    {
        foreach (var driver in drivers)
            _drivers[driver.Name] = driver;
        _logger = logger ?? (ILogger)NullLogger.Instance;
    }

    public ITagsProject? Project => _project;

    public bool TryGetRunning([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ITagsProject? project, out long runId)
    {
        lock (_gate)
        {
            project = _project;
            runId = _runId;
            return project is not null;
        }
    }

    public IDisposable AttachRunningProject(Func<ITagsProject, long, IDisposable> attach)
    {
        var attachment = new Attachment(attach);
        lock (_gate)
        {
            _attachments.Add(attachment);
            if (_project is { } project)
                attachment.Attach(project, _runId);
        }
        return new ActionDisposable(() =>
        {
            lock (_gate)
            {
                if (_attachments.Remove(attachment))
                    attachment.Detach();
            }
        });
    }

    public ITagsProject Start(string projectRoot)
    {
        lock (_gate)
        {
            // Stop re-enters the same lock, which Monitor allows, and detaches the previous run
            // before the new one loads. If loading then throws, the old project is already stopped
            // and none is running.
            Stop();
            var project = new TagsProject(Path.GetFullPath(projectRoot), _drivers, _logger);
            _project = project;
            var runId = ++_runId;
            foreach (var attachment in _attachments)
                attachment.Attach(project, runId);
            // Attachments are attached before the loops start, so they can subscribe before the
            // first turn.
            project.Start();
            _logger.LogInformation("项目已启动：{ProjectRoot}（运行号 {RunId}）", project.ProjectRoot, runId);
            return project;
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (_project is not { } project)
                return;
            _project = null;
            foreach (var attachment in _attachments)
                attachment.Detach();
            project.Stop();
            _logger.LogInformation("项目已停止：{ProjectRoot}", project.ProjectRoot);
        }
    }

    public void Dispose() => Stop();

    private sealed class Attachment(Func<ITagsProject, long, IDisposable> attach)
    {
        private IDisposable? _current;

        public void Attach(ITagsProject project, long runId) => _current = attach(project, runId);

        /// <summary>
        /// Exchange ensures the current run's disposable is disposed at most once, even if Detach
        /// is called again.
        /// </summary>
        public void Detach() => Interlocked.Exchange(ref _current, null)?.Dispose();
    }
}
