/*
 * Builds one broadcast hub per configured observation stream and indexes the entries by key, where
 * a null key selects the unnamed stream. Each descriptor's controller is resolved from the service
 * provider, either unkeyed or keyed, and construction throws if a keyed one is missing. StartAll
 * and StopAll walk the entries in registration order. StopAll runs when the application is
 * stopping if a host lifetime is registered, and Dispose also runs it, at most once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace FenbeRen.Tags.WebUi;

/// <summary>
/// 一条静态观测流的注册描述：标签键（<c>null</c> 为不具名）与该流自己的配置。
/// </summary>
internal sealed class TagsStreamDescriptor
{
    public TagsStreamDescriptor(string? key, TagsStreamOptions options)
    {
        Key = key;
        Options = options;
    }

    /// <summary>观测流的标签键；<c>null</c> 表示不具名的那一条。</summary>
    public string? Key { get; }

    public TagsStreamOptions Options { get; }
}

/// <summary>
/// 单条静态观测流：选择键 + 该流自己的配置 + 解析好的 <see cref="ITagsProjectCtrl"/> + 它的共享广播枢纽。
/// </summary>
internal sealed class TagsStreamEntry
{
    public TagsStreamEntry(string? key, TagsStreamOptions options, ITagsProjectCtrl ctrl, TagsStreamHub hub)
    {
        Key = key;
        Options = options;
        Ctrl = ctrl;
        Hub = hub;
    }

    /// <summary>选择键；<c>null</c> 表示不具名的那一条。</summary>
    public string? Key { get; }

    public TagsStreamOptions Options { get; }

    public ITagsProjectCtrl Ctrl { get; }

    internal TagsStreamHub Hub { get; }
}

/// <summary>
/// 保存全部静态观测流的注册表，兼当它们的有序生命周期拥有者。
/// 构造时为每条流各建一个 <see cref="TagsStreamHub"/>。不具名的那一条供没带 key 的路由使用。
/// 宿主在场时，经 <see cref="IHostApplicationLifetime.ApplicationStopping"/> 在应用停止时有序停机。
/// 实现 <see cref="IDisposable"/> 以便测试或自建宿主确定地释放订阅。
/// </summary>
internal sealed class TagsStreamRegistry : IDisposable
{
    /// <summary>
    /// Keeps registration order, which StartAll and StopAll follow.
    /// </summary>
    private readonly List<TagsStreamEntry> _entries = new();
    /// <summary>
    /// Ordinal comparison makes keys case-sensitive, so "A" and "a" are distinct streams.
    /// </summary>
    private readonly Dictionary<string, TagsStreamEntry> _keyed = new(StringComparer.Ordinal);
    /// <summary>
    /// Stays default when no host lifetime is registered, and disposing a default registration does
    /// nothing.
    /// </summary>
    private readonly CancellationTokenRegistration _stoppingRegistration;

    /// <summary>不具名的那条；无不具名流时为 <c>null</c>。</summary>
    private TagsStreamEntry? _default;
    /// <summary>
    /// 0 until Dispose runs and then 1, set atomically so a repeated Dispose returns early.
    /// </summary>
    private int _disposed;

    public TagsStreamRegistry(IServiceProvider services, IEnumerable<TagsStreamDescriptor> descriptors)
    {
        foreach (var descriptor in descriptors)
        {
            var ctrl = ResolveCtrl(services, descriptor.Key);
            var hub = new TagsStreamHub(ctrl, descriptor.Options, services.GetService<ILogger<TagsStreamHub>>());
            var entry = new TagsStreamEntry(descriptor.Key, descriptor.Options, ctrl, hub);

            _entries.Add(entry);
            if (descriptor.Key is null)
            {
                // A later null-key descriptor replaces this default, but every entry stays in
                // _entries and is still started and stopped.
                _default = entry;
            }
            else
            {
                // Dictionary.Add throws on a duplicate key, so two descriptors with the same key
                // abort construction.
                _keyed.Add(descriptor.Key, entry);
            }
        }

        // 注服务但从不消费端点的应用既不应悄悄起队列、也不会错过停机；宿主在场时由它编排。
        var lifetime = services.GetService<IHostApplicationLifetime>();
        if (lifetime is not null)
        {
            // A static lambda with the registry passed as state avoids a closure. The registration
            // is kept so that Dispose can unregister it.
            _stoppingRegistration = lifetime.ApplicationStopping.Register(
                static state => ((TagsStreamRegistry)state!).StopAll(),
                this);
        }
    }

    /// <summary>
    /// Unknown keys return null rather than throwing, and GetRequired turns that null into an error
    /// that names the registration call to make.
    /// </summary>
    public TagsStreamEntry? Get(string? key) => key is null ? _default : _keyed.GetValueOrDefault(key);

    public TagsStreamEntry GetRequired(string? key) =>
        Get(key) ?? throw new InvalidOperationException(key is null
            ? "未注册不具名观测流：请调用 AddTagsStream()。"
            : $"未注册 key = \"{key}\" 的观测流：请调用 AddKeyedTagsStream(\"{key}\")。");

    /// <summary>全部流（含不具名的那一条）。</summary>
    public IReadOnlyList<TagsStreamEntry> All => _entries;

    public void StartAll()
    {
        foreach (var entry in _entries)
        {
            entry.Hub.Start();
        }
    }

    public void StopAll()
    {
        foreach (var entry in _entries)
        {
            entry.Hub.Stop();
        }
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        // Unregistering first stops a later application-stopping signal from calling StopAll on a
        // disposed registry.
        _stoppingRegistration.Dispose();
        StopAll();
    }

    private static ITagsProjectCtrl ResolveCtrl(IServiceProvider services, string? key)
    {
        if (key is null)
        {
            // GetRequiredService throws when no unkeyed controller is registered.
            return services.GetRequiredService<ITagsProjectCtrl>();
        }

        return services.GetKeyedService<ITagsProjectCtrl>(key)
            ?? throw new InvalidOperationException(
                $"未找到 key = \"{key}\" 的 {nameof(ITagsProjectCtrl)}：" +
                $"请先用 AddKeyedTagsProjectCtrl(\"{key}\") 注册它，" +
                "或用 AddTagsProjectServices 注册不具名的那一个（并给 AddTagsStream 传 null）。");
    }
}
