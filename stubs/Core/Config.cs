// Stand-in for Garvora.Core.Config: the brand's endpoints and buckets.
namespace Garvora.Core.Config;

/// <summary>
/// Where the brand's services live. The local point answers these addresses in-process, so no
/// request leaves the machine.
/// </summary>
public sealed record BrandInfo(string ApiBase, string AdminWebBase, string DataBucket, string OrdersBucket, string Domain);
