// Part of the local point (see AuthServices): the seed of one small point and its staff list.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Signal;
using Garvora.Orders.Data;

namespace Garvora.Auth;

/// <summary>A person of the point's staff (<c>users/{owner}/staff/staff.json</c>).</summary>
public sealed record PointPerson(string Sub, string Name, string Email, string Role, IReadOnlyList<string> Locations)
{
    public string? RoleId { get; init; }
}

/// <summary>The one point this machine serves: its owner, its seed documents and staff.</summary>
public static class LocalPoint
{
    /// <summary>The owner of the seeded point.</summary>
    public const string Owner = "owner-demo";

    /// <summary>
    /// Copies the seed documents into an empty store. The seed maps each key of the data bucket to
    /// its document; "{owner}" in a key stands for <see cref="Owner"/>. Then the seed's open orders
    /// (LocalPoint/orders.json) are created as a create command creates them, "{now}" in them
    /// standing for this first start.
    /// </summary>
    public static void EnsureSeeded(FolderStorage store, string bucket)
    {
        if (store.List(bucket, "").Count > 0) return;
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Garvora.LocalPoint.seed.json")
            ?? throw new InvalidOperationException("the local point's seed is missing");
        var seed = JsonNode.Parse(stream)!.AsObject();
        foreach (var (key, doc) in seed)
            store.UploadTextAsync(bucket, key.Replace("{owner}", Owner), doc!.ToJsonString()).GetAwaiter().GetResult();
        using var orders = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Garvora.LocalPoint.orders.json")!);
        foreach (var order in JsonNode.Parse(orders.ReadToEnd().Replace("{now}", DateTimeOffset.UtcNow.ToString("O")))!.AsArray())
            OrderStore.ApplyAsync(store, AuthServices.LocalBrand.OrdersBucket, OrderStore.Folder(Owner, (string)order!["locationId"]!),
                Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"), "create", new JsonObject { ["order"] = order.DeepClone() })
                .GetAwaiter().GetResult();
    }

    public static string StaffKey(string owner) => $"users/{owner}/staff/staff.json";

    public static IReadOnlyList<PointPerson> Staff(FolderStorage store, string bucket, string owner)
    {
        try
        {
            return GarvoraJson.Deserialize<List<PointPerson>>(store.DownloadTextAsync(bucket, StaffKey(owner)).GetAwaiter().GetResult());
        }
        catch (Exception e) when (e is FileNotFoundException or JsonException)
        {
            return [];
        }
    }

    /// <summary>Reads a JSON document of the data bucket; null when there is none.</summary>
    public static async Task<JsonNode?> ReadAsync(IS3Storing store, string bucket, string key, CancellationToken ct = default)
    {
        try
        {
            return JsonNode.Parse(await store.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false));
        }
        catch (Exception e) when (e is FileNotFoundException or JsonException)
        {
            return null;
        }
    }
}
