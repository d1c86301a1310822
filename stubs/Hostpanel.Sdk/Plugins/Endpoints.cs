// Stands in for the hosting panel's SDK: the calls the panel routes to a plug-in's own endpoints.
namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plug-in that answers calls made to its endpoints.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>One call to a plug-in endpoint; <paramref name="Host"/> is the panel's services.</summary>
public sealed record PluginCall(
    IReadOnlyDictionary<string, IReadOnlyList<string>> Query,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Headers,
    object? Host);

/// <summary>What the plug-in answers a call with.</summary>
public sealed record PluginReply(int Status, ReadOnlyMemory<byte> Body, string ContentType)
{
    public static PluginReply Raw(int status, ReadOnlyMemory<byte> body, string contentType) => new(status, body, contentType);
}
