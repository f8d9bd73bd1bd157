/*
 * Registers observation streams. Every call adds its own descriptor carrying the key and the
 * configured options. The registry and the designer catalog are added only on the first call,
 * however many streams are registered.
 */
using FenbeRen.Tags.WebUi.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FenbeRen.Tags.WebUi;

public static class TagsStreamServiceCollectionExtensions
{
    /// <summary>
    /// 注册一条观测流：<paramref name="key"/> 为 <c>null</c> 时是不具名的那一条（用不具名的
    /// <see cref="ITagsProjectCtrl"/>），否则用同一 key 的具名控制器。
    /// </summary>
    public static IServiceCollection AddTagsStream(this IServiceCollection services, string? key = null,
        Action<TagsStreamOptions>? configure = null)
    {
        var options = new TagsStreamOptions();
        configure?.Invoke(options);
        // AddSingleton rather than TryAdd, so each further call adds another descriptor instead of
        // being ignored.
        services.AddSingleton(new TagsStreamDescriptor(key, options));
        services.TryAddSingleton<TagsStreamRegistry>();
        // The catalog is built once from all registered schema providers.
        services.TryAddSingleton(provider => new DesignerCatalog(provider.GetServices<ITagsProjectSchemaProvider>()));
        return services;
    }

    /// <summary>注册标签键为 <paramref name="key"/> 的观测流（配 <c>AddKeyedTagsProjectCtrl(key)</c>）。</summary>
    public static IServiceCollection AddKeyedTagsStream(this IServiceCollection services, string key,
        Action<TagsStreamOptions>? configure = null) =>
        services.AddTagsStream(key, configure);
}
