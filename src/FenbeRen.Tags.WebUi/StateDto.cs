namespace FenbeRen.Tags.WebUi;

/// <summary>Small UI status.</summary>
public sealed record StateDto(long Epoch, bool IsStarted, string? ProjectRoot);
