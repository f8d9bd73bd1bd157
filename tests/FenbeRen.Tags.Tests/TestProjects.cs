/*
 * Test helper that writes the given XML to project.xml in a new temp folder and builds a provider
 * with the project services and the memory device. It exposes the controller and the device
 * instance for tests to use. Tests start the project with Start or StartGatheredAsync, and Dispose
 * releases the provider and deletes the folder.
 */
using FenbeRen.Tags.MemoryDevice;
using Microsoft.Extensions.DependencyInjection;

namespace FenbeRen.Tags.Tests;

/// <summary>在临时文件夹里写一个项目文件，用真实的控制器和内存设备替身启动它。</summary>
internal sealed class TestProjects : IDisposable
{
    /// <summary>
    /// e1 scans every 20 ms to keep waits short, off is disabled so its intents never run, and blk
    /// holds the two block points.
    /// </summary>
    public const string Xml = """
        <Project name="t">
          <Channel name="c1" driver="memory" />
          <Group name="e1" entry="true" scanInterval="20" channel="c1">
            <Tag name="i32" type="INT32" address="A1" />
            <Tag name="u8" type="BYTE" address="A2" />
            <Tag name="f" type="FLOAT" address="A3" />
            <Tag name="bit" type="BIT" address="A4" />
            <Tag name="s" type="STR" address="A5" />
            <Tag name="ro" type="INT16" address="A6" access="RO" />
            <Cbnt name="blk" startAddress="B0">
              <Tag name="b0" type="UINT16" address="B0" />
              <Tag name="b1" type="UINT16" address="B1" />
            </Cbnt>
          </Group>
          <Group name="off" entry="true" enabled="false" channel="c1">
            <Tag name="x" type="INT16" address="C1" />
          </Group>
        </Project>
        """;

    private readonly ServiceProvider _services;

    public TestProjects(string xml = Xml, Action<IServiceCollection>? configure = null)
    {
        Root = Directory.CreateTempSubdirectory("tags-test-").FullName;
        File.WriteAllText(Path.Combine(Root, "project.xml"), xml);
        var services = new ServiceCollection().AddTagsProjectServices().AddMemoryDevice();
        configure?.Invoke(services);
        _services = services.BuildServiceProvider();
        Ctrl = _services.GetRequiredService<ITagsProjectCtrl>();
        // In the memory device's registration, ITagDriver resolves to this same instance, so tests
        // read and write the device the runner uses unless configure adds another driver.
        Device = _services.GetRequiredService<MemoryDeviceDriver>();
    }

    public string Root { get; }

    public ITagsProjectCtrl Ctrl { get; }

    public MemoryDeviceDriver Device { get; }

    public ITagsProject Start() => Ctrl.Start(Root);

    /// <summary>
    /// Throws on a path that is not a leaf point, because the cast expects a unit.
    /// </summary>
    public ITag Tag(string path) => ((TagUnion.TagUnit)Ctrl.Project!.Tags.Descendant(path)).Value;

    /// <summary>等到入口 e1 的测点都采集过。</summary>
    public async Task<ITagsProject> StartGatheredAsync()
    {
        var project = Start();
        // Waits for both a plain point and a block point, since a block is gathered separately
        // from plain points.
        await WaitUntil(() => Tag("e1/i32").IsScanned && Tag("e1/blk/b1").IsScanned);
        return project;
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        // Polls every 10 ms and throws TimeoutException after 10 seconds.
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("条件未在时限内满足");
            await Task.Delay(10);
        }
    }

    public void Dispose()
    {
        _services.Dispose();
        Directory.Delete(Root, true);
    }
}
