/*
 * Exposes the observation stream over HTTP. Each route is mapped twice, once plain and once with
 * the keyed segment, and every handler first resolves the stream entry from the registry by the
 * keyed route value. The tree and catalog routes answer JSON. The stream route keeps the response
 * open as Server-Sent Events fed by a per-client piper. The write and rescan routes parse a JSON
 * body and run the command with the entry's timeout, and two routes serve embedded HTML pages.
 */
using FenbeRen.Tags.WebUi.Internal;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace FenbeRen.Tags.WebUi;

public static class TagsStreamEndpoints
{
    /// <summary>
    /// 在 <paramref name="prefix"/> 下映射观测流的端点，不具名的一套和带 <c>{keyed}</c> 的一套，并启动各流的枢纽。
    /// 从不映射端点的应用不会起任何枢纽；宿主停止时它们随之停止。
    /// </summary>
    public static IEndpointRouteBuilder MapTagsStream(this IEndpointRouteBuilder endpoints,
        string prefix = EndpointConstants.DefaultPrefix)
    {
        var group = endpoints.MapGroup(prefix);
        // The empty path gives the unkeyed set of routes, and EndpointConstants.Keyed adds the
        // segment that carries the keyed route value.
        foreach (var path in new[] { "", EndpointConstants.Keyed("") })
        {
            group.MapGet(path + EndpointConstants.TreePath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, entry => Task.FromResult(
                    Results.Json(entry.Hub.GetTree(), TagsStreamJsonContext.Default.TreeDto))));
            group.MapGet(path + EndpointConstants.StreamPath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, async entry =>
                {
                    await StreamAsync(context, entry);
                    return Results.Empty;
                }));
            group.MapPost(path + EndpointConstants.WriteValuePath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, entry => CommandAsync(context, TagsStreamJsonContext.Default.WriteTagValueRequest,
                    request => TagsStreamCommands.WriteValueAsync(entry.Ctrl, request, entry.Options.CommandTimeout))));
            group.MapPost(path + EndpointConstants.RescanPath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, entry => CommandAsync(context, TagsStreamJsonContext.Default.RescanTagRequest,
                    request => TagsStreamCommands.RescanAsync(entry.Ctrl, request, entry.Options.CommandTimeout))));
            group.MapGet(path + EndpointConstants.CatalogPath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, _ => Task.FromResult(Results.Json(
                    context.RequestServices.GetRequiredService<DesignerCatalog>().Catalog,
                    TagsStreamJsonContext.Default.DesignerCatalogDto))));
            group.MapGet(path + EndpointConstants.UiPath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, _ => Page("ui.html")));
            group.MapGet(path + EndpointConstants.DesignerPath, (HttpContext context, TagsStreamRegistry registry) =>
                Handle(context, registry, _ => Page("designer.html")));
        }

        endpoints.ServiceProvider.GetRequiredService<TagsStreamRegistry>().StartAll();
        return endpoints;
    }

    /// <summary>按路由值 <c>keyed</c> 选出观测流；未注册的 key 答 404。</summary>
    private static Task<IResult> Handle(HttpContext context, TagsStreamRegistry registry,
        Func<TagsStreamEntry, Task<IResult>> handler)
    {
        // The unkeyed routes have no such route value, so key is null there. Any key for which the
        // registry returns no entry answers 404.
        var key = context.GetRouteValue(EndpointConstants.KeyedRouteValue) as string;
        return registry.Get(key) is { } entry ? handler(entry) : Task.FromResult(Results.NotFound());
    }

    private static async Task<IResult> CommandAsync<TRequest>(HttpContext context,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<TRequest> requestType,
        Func<TRequest, Task<CommandOutcome>> command)
    {
        CommandOutcome outcome;
        try
        {
            // A body that is the literal null deserializes to null and becomes a 400. A malformed
            // body throws JsonException and a non-JSON content type throws
            // InvalidOperationException, and both are turned into a 400 below.
            outcome = await context.Request.ReadFromJsonAsync(requestType, context.RequestAborted) is { } request
                ? await command(request)
                : CommandOutcome.BadRequest("请求体不能为空");
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or InvalidOperationException)
        {
            outcome = CommandOutcome.BadRequest("请求体不是有效的 JSON：" + ex.Message);
        }
        // Success is judged only by Error being null, and the outcome's status code is used
        // unchanged for the response.
        return Results.Json(new CommandResult(outcome.Error is null, outcome.Error),
            TagsStreamJsonContext.Default.CommandResult, statusCode: outcome.StatusCode);
    }

    /// <summary>Server-Sent Events：客户端点名的入口（<c>?entry=</c>，不点名即全部），直到客户端离开。</summary>
    private static async Task StreamAsync(HttpContext context, TagsStreamEntry entry)
    {
        var response = context.Response;
        response.ContentType = "text/event-stream";
        response.Headers.CacheControl = "no-cache";
        // With buffering disabled, each flush sends the frames to the client at once instead of
        // holding them in a server buffer.
        context.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();

        // Repeated ?entry= values form the filter, and an empty set makes the piper accept every
        // entry.
        var entries = new HashSet<string>(context.Request.Query["entry"].OfType<string>(), StringComparer.Ordinal);
        // Disposing at the end completes the piper and unsubscribes it from the hub, whether the
        // loop ends normally or by cancellation.
        using var piper = entry.Hub.Subscribe(entries);
        var aborted = context.RequestAborted;
        try
        {
            await response.StartAsync(aborted);
            // WaitAsync returns false once the piper is completed, which ends the response
            // normally. A client disconnect cancels aborted instead.
            while (await piper.WaitAsync(aborted))
            {
                // Taking the flag reopens the queue, and the sync frames then rebuild the client's
                // view in place of the backlog that was dropped.
                if (piper.TakeResync())
                {
                    foreach (var frame in entry.Hub.BuildSyncFrames(piper))
                        await response.Body.WriteAsync(frame, aborted);
                }
                while (piper.TryDequeue(out var frame))
                    await response.Body.WriteAsync(frame, aborted);
                // One flush per wake-up sends the sync frames and the queued frames together.
                await response.Body.FlushAsync(aborted);
            }
        }
        catch (OperationCanceledException) when (aborted.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// The resource name is a fixed prefix plus the file name, so ui.html is looked up as
    /// FenbeRen.Tags.WebUi.Pages.ui.html.
    /// </summary>
    private static Task<IResult> Page(string name) =>
        Task.FromResult(Results.Stream(typeof(TagsStreamEndpoints).Assembly.GetManifestResourceStream("FenbeRen.Tags.WebUi.Pages." + name)!,
            "text/html; charset=utf-8"));
}
