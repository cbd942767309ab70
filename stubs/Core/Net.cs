// Stand-in for Garvora.Core.Net: results of signalled commands and the live feed's state.
namespace Garvora.Core.Net;

/// <summary>The outcome of a command sent through the signal journal.</summary>
/// <param name="Status">"applied", "queued", "offline_queued", "failed", ...</param>
/// <param name="CommandId">The journal's id for the command, when it has one.</param>
public sealed record SignalResult(bool Success, string Status, string? OperationId, string? Error, string? CommandId = null);

/// <summary>The state of a realtime connection. "Connected" is another name of <see cref="Up"/>.</summary>
public enum WsState { Down, Connecting, Up, Connected = Up, AuthFail }
