/*
 * Registers the project controller as a singleton, either unkeyed or under a string key, both
 * built by one factory from all registered drivers and an optional logger.
 */
using FenbeRen.Tags.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace FenbeRen.Tags;

public static class TagsProjectServiceCollectionExtensions
{
    /// <summary>注册不具名的项目控制器；驱动取自注册的 <see cref="ITagDriver"/>。</summary>
    public static IServiceCollection AddTagsProjectServices(this IServiceCollection services)
    {
        // TryAdd keeps any existing unkeyed registration, so repeated calls add nothing.
        services.TryAddSingleton<ITagsProjectCtrl>(Create);
        return services;
    }

    /// <summary>注册标签键为 <paramref name="key"/> 的项目控制器。</summary>
    public static IServiceCollection AddKeyedTagsProjectCtrl(this IServiceCollection services, string key)
    {
        // Likewise per key: a repeated key is ignored, while distinct keys each get their own
        // instance.
        services.TryAddKeyedSingleton<ITagsProjectCtrl>(key, (provider, _) => Create(provider));
        return services;
    }

    /// <summary>
    /// GetService returns null for the logger if logging is not registered.
    /// </summary>
    private static TagsProjectCtrl Create(IServiceProvider provider) =>
        new(provider.GetServices<ITagDriver>(), provider.GetService<ILogger<TagsProjectCtrl>>());
}
