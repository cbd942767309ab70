// Stand-in for Garvora.Core.Config: the brand's endpoints and buckets, and the order feed's messages.
namespace Garvora.Core.Config;

/// <summary>
/// Where the brand's services live. The local point answers these addresses in-process, so no
/// request leaves the machine.
/// </summary>
public sealed record BrandInfo(string ApiBase, string AdminWebBase, string DataBucket, string OrdersBucket, string Domain);

/// <summary>A frame of the live feed: its type and data.</summary>
public sealed record WsMessage(string Type, System.Text.Json.Nodes.JsonNode? Data);

/// <summary>An accept that lost: the order was accepted by someone else first.</summary>
public sealed record AcceptConflict(string OrderId, Garvora.Orders.Logic.AcceptedBy? AcceptedBy);
