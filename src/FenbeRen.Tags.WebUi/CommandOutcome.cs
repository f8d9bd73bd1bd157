/*
 * Pairs an HTTP status code with an optional client-facing error for write and rescan commands. Ok
 * carries a null error, which the endpoint layer reads as success, while the other factories pair
 * a 4xx or 5xx code with a message.
 */
using Microsoft.AspNetCore.Http;

namespace FenbeRen.Tags.WebUi;

/// <summary>写入或重扫命令的结果：HTTP 状态码与给客户端的错误。</summary>
internal readonly record struct CommandOutcome(int StatusCode, string? Error)
{
    public static CommandOutcome Ok => new(StatusCodes.Status200OK, null);

    public static CommandOutcome BadRequest(string message) => new(StatusCodes.Status400BadRequest, message);

    public static CommandOutcome Conflict(string message) => new(StatusCodes.Status409Conflict, message);

    public static CommandOutcome Timeout(string message) => new(StatusCodes.Status504GatewayTimeout, message);

    public static CommandOutcome Failure(string message) => new(StatusCodes.Status500InternalServerError, message);
}
