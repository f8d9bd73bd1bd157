// 替身：这个驱动代替真实设备。它是一台按地址存值的内存设备（每个通道一台），
// 读出的是最后写到该地址的值，没写过时是该类型的零值。不连接任何硬件。
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;

namespace FenbeRen.Tags.MemoryDevice;

public sealed class MemoryDeviceDriver : ITagDriver, ITagsProjectSchemaProvider
{
    public const string DriverName = "memory";

    public const string Namespace = "urn:fenberen:tags:memory";

    private const string Schema = """
        <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema" targetNamespace="urn:fenberen:tags:memory"
                   elementFormDefault="qualified">
          <xs:annotation><xs:appinfo><driver name="memory" displayName="内存设备（替身）" prefix="mem" /></xs:appinfo></xs:annotation>
        </xs:schema>
        """;

    private readonly ConcurrentDictionary<(string Channel, string Address), object?> _cells = new();

    public string Name => DriverName;

    public ValueTask<object?> ReadAsync(TagChannel channel, ITag tag, CancellationToken cancellationToken) =>
        ValueTask.FromResult(_cells.TryGetValue((channel.Name, tag.NormalizedAddress()), out var value) ? value : ZeroOf(tag.TagKind()));

    public ValueTask WriteAsync(TagChannel channel, ITag tag, object? value, CancellationToken cancellationToken)
    {
        _cells[(channel.Name, tag.NormalizedAddress())] = value;
        return ValueTask.CompletedTask;
    }

    public IEnumerable<(string Namespace, string Content)> GetSchemaContents() => [(Namespace, Schema)];

    private static object? ZeroOf(string kind) => kind switch
    {
        "BIT" or "DI" or "DO" => false,
        "BYTE" => (byte)0,
        "INT16" => (short)0,
        "UINT16" => (ushort)0,
        "INT32" => 0,
        "UINT32" => 0u,
        "INT64" => 0L,
        "UINT64" => 0UL,
        "FLOAT" => 0f,
        "DOUBLE" => 0d,
        "STR" => string.Empty,
        _ => null,
    };
}

public static class MemoryDeviceServiceCollectionExtensions
{
    /// <summary>注册内存设备驱动（替身）及其 schema。</summary>
    public static IServiceCollection AddMemoryDevice(this IServiceCollection services)
    {
        services.AddSingleton<MemoryDeviceDriver>();
        services.AddSingleton<ITagDriver>(provider => provider.GetRequiredService<MemoryDeviceDriver>());
        services.AddSingleton<ITagsProjectSchemaProvider>(provider => provider.GetRequiredService<MemoryDeviceDriver>());
        return services;
    }
}
