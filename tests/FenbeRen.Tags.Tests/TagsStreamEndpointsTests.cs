/*
 * Calls the web endpoints under the default prefix through WebApplicationFactory, using the sample
 * program's own registrations. The tests cover the tree, the server-sent event stream, value
 * writes and their errors, rescan, the catalog, the embedded pages and keyed registrations. The
 * class fixture shares one host and its running project across these tests. The stop and start
 * test builds its own factory, so stopping its project leaves the shared one running.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using FenbeRen.Tags.WebUi;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenbeRen.Tags.Tests;

/// <summary>示例程序自己的注册（内存设备替身上的 sample 项目），经 TestServer 访问端点。</summary>
public class TagsStreamEndpointsTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private const string Prefix = EndpointConstants.DefaultPrefix;

    [Fact]
    public async Task Tree_lists_the_sample_nodes_with_their_kinds()
    {
        using var tree = JsonDocument.Parse(await factory.CreateClient().GetStringAsync(Prefix + "/tree"));

        // Maps each node path to its kind: grp for groups, cbnt for blocks and tag for points.
        var nodes = tree.RootElement.GetProperty("nodes").EnumerateArray()
            .ToDictionary(n => n.GetProperty("path").GetString()!, n => n.GetProperty("kind").GetString());
        Assert.Equal("sample", tree.RootElement.GetProperty("rootName").GetString());
        Assert.Equal(("grp", "grp", "cbnt", "tag", "tag"),
            (nodes["line1"], nodes["line1/motor"], nodes["line1/block"], nodes["line1/block/a"], nodes["line2/counter"]));
    }

    [Fact]
    public async Task Stream_sends_state_and_full_frames_then_the_delta_after_a_write()
    {
        var client = factory.CreateClient();
        // ResponseHeadersRead makes GetAsync return once the headers arrive instead of buffering a
        // stream that does not end.
        using var response = await client.GetAsync(Prefix + "/stream?entry=line2", HttpCompletionOption.ResponseHeadersRead);
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync());

        // Reads until the first full frame. The entry=line2 filter must keep every line1 path out
        // of it.
        var hello = await ReadUntil(reader, text => text.Contains("\"full\":true"));
        Assert.StartsWith("event: state", hello);
        Assert.Contains("\"entry\":\"line2\"", hello);
        Assert.DoesNotContain("line1", hello);

        // The write to line2/code must reach the open stream as a non-full frame that carries the
        // raw value 7.
        var written = await client.PostAsJsonAsync(Prefix + "/value", new { path = "line2/code", raw = "7" });
        Assert.Equal(HttpStatusCode.OK, written.StatusCode);
        var delta = await ReadUntil(reader, text => text.Contains("\"raw\":\"7\""));
        Assert.Contains("\"full\":false", delta);
    }

    [Fact]
    public async Task Value_writes_and_a_read_only_point_is_a_conflict()
    {
        var client = factory.CreateClient();

        var ok = await client.PostAsJsonAsync(Prefix + "/value", new { path = "line1/speed", raw = "12" });
        // line1/serial is read-only, so it must give 409 with a read-only message, while the
        // writable line1/speed gives 200.
        var conflict = await client.PostAsJsonAsync(Prefix + "/value", new { path = "line1/serial", raw = "1" });

        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        Assert.True((await ok.Content.ReadFromJsonAsync<CommandResult>())!.Ok);
        Assert.Equal(HttpStatusCode.Conflict, conflict.StatusCode);
        Assert.Contains("只读", (await conflict.Content.ReadFromJsonAsync<CommandResult>())!.Error);
    }

    /// <summary>
    /// Each body fails a different check: a raw value that does not parse, an empty path, an
    /// unknown path, a group path, and a body that is not JSON. Each must give 400 with an error
    /// naming the cause.
    /// </summary>
    [Theory]
    [InlineData("{\"path\":\"line1/speed\",\"raw\":\"fast\"}", "无法解析")]
    [InlineData("{\"path\":\"\",\"raw\":\"1\"}", "不能为空")]
    [InlineData("{\"path\":\"line1/missing\",\"raw\":\"1\"}", "不存在")]
    [InlineData("{\"path\":\"line1/motor\",\"raw\":\"1\"}", "不是叶测点")]
    [InlineData("not json", "JSON")]
    public async Task Bad_value_requests_are_bad_requests(string body, string error)
    {
        var response = await factory.CreateClient().PostAsync(Prefix + "/value",
            new StringContent(body, Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(error, (await response.Content.ReadFromJsonAsync<CommandResult>())!.Error);
    }

    [Fact]
    public async Task Rescan_answers_ok_on_a_point()
    {
        var response = await factory.CreateClient().PostAsJsonAsync(Prefix + "/rescan", new { path = "line1/block/b" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task Catalog_answers_the_root_project_and_the_stub_driver()
    {
        using var catalog = JsonDocument.Parse(await factory.CreateClient().GetStringAsync(Prefix + "/catalog"));

        Assert.Equal("Project", catalog.RootElement.GetProperty("root").GetProperty("name").GetString());
        Assert.Equal("memory", catalog.RootElement.GetProperty("drivers")[0].GetProperty("name").GetString());
    }

    [Theory]
    [InlineData("/ui", "EventSource")]
    [InlineData("/designer", "catalog")]
    public async Task Pages_are_served_from_the_assembly(string path, string script)
    {
        var response = await factory.CreateClient().GetAsync(Prefix + path);

        Assert.Equal("text/html", response.Content.Headers.ContentType!.MediaType);
        Assert.Contains(script, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Keyed_stream_answers_under_its_key_and_an_unknown_key_is_404()
    {
        // Adds a controller and stream registered under key k2, whose routes sit under the prefix
        // plus the key. No project has started on that controller, so isStarted is false, and the
        // unregistered key k3 gets 404.
        using var keyed = factory.WithWebHostBuilder(builder => builder.ConfigureServices(services =>
            services.AddKeyedTagsProjectCtrl("k2").AddKeyedTagsStream("k2")));
        var client = keyed.CreateClient();

        using var tree = JsonDocument.Parse(await client.GetStringAsync(Prefix + "/k2/tree"));
        var unknown = await client.GetAsync(Prefix + "/k3/tree");

        Assert.False(tree.RootElement.GetProperty("isStarted").GetBoolean());
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Project_stop_and_start_reach_the_stream_as_state_frames()
    {
        // Uses its own factory because stopping and restarting the project here would disturb the
        // shared fixture.
        using var own = new WebApplicationFactory<Program>();
        var client = own.CreateClient();
        var ctrl = own.Services.GetRequiredService<ITagsProjectCtrl>();
        using var response = await client.GetAsync(Prefix + "/stream", HttpCompletionOption.ResponseHeadersRead);
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync());
        // Epoch 1 is the host's first run. After Stop the epoch stays 1 with isStarted false, and
        // the restart moves it to 2, which /tree then reports as well.
        await ReadUntil(reader, text => text.Contains("\"epoch\":1,\"isStarted\":true"));

        var root = ctrl.Project!.ProjectRoot;
        ctrl.Stop();
        await ReadUntil(reader, text => text.Contains("\"epoch\":1,\"isStarted\":false"));
        ctrl.Start(root);
        await ReadUntil(reader, text => text.Contains("\"epoch\":2,\"isStarted\":true"));
        Assert.Equal(2, JsonDocument.Parse(await client.GetStringAsync(Prefix + "/tree")).RootElement.GetProperty("epoch").GetInt64());
    }

    /// <summary>
    /// Appends lines until the predicate matches all the text so far. It fails after 10 seconds
    /// through the token, or with EndOfStreamException if the stream closes.
    /// </summary>
    private static async Task<string> ReadUntil(StreamReader reader, Func<string, bool> done)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var text = new StringBuilder();
        while (!done(text.ToString()))
            text.AppendLine(await reader.ReadLineAsync(timeout.Token) ?? throw new EndOfStreamException());
        return text.ToString();
    }
}
