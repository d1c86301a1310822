/*
 * Runs the gateway against canned answers and checks which failure kind it reports. It also feeds
 * the webhook notifications whose signature or saved secret no longer match, expecting 403 with no
 * order queued to read. Finally it checks that the plugin.json shipped beside the tests lists
 * exactly the config keys the code reads.
 */
using System.Net;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.MercadoPago.Application;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Exceptions;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Tests;

/// <summary>Answers the client cannot use, the signatures the webhook refuses, and the manifest's settings.</summary>
public sealed class BoundaryTests
{
    /// <summary>
    /// Both 200 rows carry well-formed bodies that are still refused: a paging total of 2 with no
    /// results, and an empty list answered from a host that only begins with api.mercadopago.com.
    /// </summary>
    [Theory]
    [InlineData(401, """{"error":"unauthorized"}""", null, "Unauthorized")]
    [InlineData(429, "", null, "RateLimited")]
    [InlineData(503, "", null, "Unavailable")]
    [InlineData(400, """{"error":"bad_request"}""", null, "Rejected")]
    [InlineData(200, """{"paging":{"total":2},"results":[]}""", null, "IncompleteList")]
    [InlineData(200, """{"paging":{"total":0},"results":[]}""", "https://api.mercadopago.com.example/v1/payments/search", "UnexpectedAnswer")]
    public async Task An_answer_the_client_cannot_use_names_its_kind(int status, string body, string? answeredFrom, string kind)
    {
        var panel = new Panel(new Answering((HttpStatusCode)status, body, answeredFrom));

        var failed = await Assert.ThrowsAsync<MercadoPagoApiException>(() => panel.Gateway.GetStatusAsync("INV-1", default));

        Assert.Equal(kind, failed.Kind.ToString());
    }

    /// <summary>
    /// The notification is signed with Panel.Secret before the setting changes. The last row keeps
    /// the signature and only saves a single space as the secret; the others put an extra ts or v1
    /// entry in front of it or append zz.
    /// </summary>
    [Theory]
    [InlineData("ts=1,{0}", Panel.Secret)]
    [InlineData("v1=00,{0}", Panel.Secret)]
    [InlineData("{0}zz", Panel.Secret)]
    [InlineData("{0}", " ")]
    public async Task A_notification_whose_signature_does_not_check_out_is_refused(string signature, string secret)
    {
        var panel = new Panel();
        await panel.PaidAsync("INV-1");
        panel["webhook_secret"] = secret;

        var reply = await panel.Gateway.HandleAsync(
            panel.CallOf(Assert.Single(panel.Notifications), v => string.Format(signature, v)), default);

        Assert.Equal(403, reply.Status);
        Assert.Empty(panel.OrdersToRead);
    }

    [Fact]
    public void The_manifest_names_the_settings_the_reader_reads()
    {
        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plugin.json")));

        Assert.Equal(MercadoPagoPaymentGateway.PluginId, manifest.RootElement.GetProperty("id").GetString());
        // Both lists are sorted before comparing, so manifest order does not matter, but a
        // missing, extra or repeated name fails.
        Assert.Equal(
            typeof(MercadoPagoConfigKeys).GetFields().Select(key => (string?)key.GetValue(null)).Order(),
            manifest.RootElement.GetProperty("settings").EnumerateArray().Select(s => s.GetProperty("name").GetString()).Order());
    }
}
