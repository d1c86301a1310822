// Stands in for the hosting panel's SDK: the HTTP helper plug-ins make their outgoing calls through.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Sends a plug-in's requests with a timeout measured by the given clock, and reads answers within bounds.</summary>
public sealed class PluginHttp
{
    private readonly TimeProvider _time;

    public PluginHttp(TimeProvider time) => _time = time;

    /// <summary>Sends the request and reads the answer's headers only.</summary>
    /// <exception cref="PluginHttpException">Transport on a failed send, Timeout past <paramref name="timeout"/>.</exception>
    public async Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct)
    {
        using var deadline = new CancellationTokenSource(timeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);
        try
        {
            return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout);
        }
        catch (HttpRequestException)
        {
            throw new PluginHttpException(PluginHttpFault.Transport);
        }
    }

    /// <summary>Refuses an answer whose request ended anywhere but the origin's scheme, host and port.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri origin)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is null
            || !string.Equals(final.Scheme, origin.Scheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(final.Host, origin.Host, StringComparison.OrdinalIgnoreCase)
            || final.Port != origin.Port)
        {
            throw new PluginHttpException(PluginHttpFault.ForeignHost);
        }
    }

    /// <summary>Reads the whole body, refusing one past <paramref name="maxBytes"/>.</summary>
    public async Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct)
    {
        using var deadline = new CancellationTokenSource(timeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);
        try
        {
            await using var body = await response.Content.ReadAsStreamAsync(linked.Token);
            using var read = new MemoryStream();
            var buffer = new byte[81920];
            int count;
            while ((count = await body.ReadAsync(buffer, linked.Token)) > 0)
            {
                if (read.Length + count > maxBytes)
                    throw new PluginHttpException(PluginHttpFault.ResponseTooLarge);
                read.Write(buffer, 0, count);
            }

            return read.ToArray();
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout);
        }
        catch (Exception fault) when (fault is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Transport);
        }
    }
}

/// <summary>A plug-in's HTTP call that failed, and how.</summary>
public sealed class PluginHttpException(PluginHttpFault fault)
    : Exception($"The plug-in's HTTP call failed: {fault}.")
{
    public PluginHttpFault Fault { get; } = fault;
}
