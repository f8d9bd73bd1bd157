/*
 * Payloads for writing or rescanning a tag, and a command's outcome.
 */
namespace FenbeRen.Tags.WebUi;

public sealed record WriteTagValueRequest(string Path, string Raw);

public sealed record RescanTagRequest(string Path);

public sealed record CommandResult(bool Ok, string? Error);
