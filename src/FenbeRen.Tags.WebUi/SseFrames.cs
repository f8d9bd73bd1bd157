/*
 * Encodes Server-Sent Events frames as UTF-8 bytes. A frame is either a ping comment or a named
 * state or values event whose data line holds the source-generated JSON of a DTO, and every frame
 * ends with the blank line that closes an SSE event.
 */
using System.Text;
using System.Text.Json;

namespace FenbeRen.Tags.WebUi;

/// <summary>编码好的 Server-Sent Events 帧：<c>state</c>、<c>values</c> 和心跳注释。</summary>
internal static class SseFrames
{
    public static ReadOnlyMemory<byte> Ping { get; } = Encoding.UTF8.GetBytes(": ping\n\n");

    public static ReadOnlyMemory<byte> State(StateDto state) =>
        Frame("state", JsonSerializer.SerializeToUtf8Bytes(state, TagsStreamJsonContext.Default.StateDto));

    public static ReadOnlyMemory<byte> Values(EntryValuesDto values) =>
        Frame("values", JsonSerializer.SerializeToUtf8Bytes(values, TagsStreamJsonContext.Default.EntryValuesDto));

    /// <summary>
    /// Copies the event header, the JSON bytes and two newlines into one new array, so each frame
    /// is a single buffer that is written in one call.
    /// </summary>
    private static ReadOnlyMemory<byte> Frame(string eventName, byte[] json) =>
        (byte[])[.. Encoding.UTF8.GetBytes($"event: {eventName}\ndata: "), .. json, (byte)'\n', (byte)'\n'];
}
