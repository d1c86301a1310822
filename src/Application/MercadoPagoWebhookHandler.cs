using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.MercadoPago.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Application;

/// <summary>
/// Takes what Mercado Pago posts when a payment changes: checks the notification's signature, learns which
/// session the payment belongs to, and asks the host to re-read that session.
///
/// <para>A notification whose signature does not check out is refused. Every other notification is answered
/// as delivered, even when nothing could be done with it.</para>
/// </summary>
internal sealed class MercadoPagoWebhookHandler
{
    private const string TextContentType = "text/plain; charset=utf-8";
    private const int OkStatus = 200;
    private const int ForbiddenStatus = 403;

    private readonly string _secret;
    private readonly Func<IMercadoPagoApi> _clientFactory;
    private readonly ILogger _logger;

    public MercadoPagoWebhookHandler(string secret, Func<IMercadoPagoApi> clientFactory, ILogger logger)
    {
        _secret = secret;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // data.id is read before the signature check because IsValid verifies it as part of the
        // signature.
        var dataId = FirstOf(call.Query, MercadoPagoWebhook.DataIdQuery);

        var signature = FirstOf(call.Headers, MercadoPagoWebhook.SignatureHeader);
        // The signature is checked first, so a notification that would be ignored below is still
        // refused with 403 when it fails.
        if (!MercadoPagoWebhookSignature.IsValid(_secret, signature, FirstOf(call.Headers, MercadoPagoWebhook.RequestIdHeader), dataId))
        {
            _logger.LogWarning("A Mercado Pago notification was refused: its signature does not check out");
            return Reply(ForbiddenStatus);
        }

        // Missing ids and types other than payment still get 200, so the sender treats them as
        // delivered.
        if (string.IsNullOrWhiteSpace(dataId) || FirstOf(call.Query, MercadoPagoWebhook.TypeQuery) != MercadoPagoWebhook.PaymentType)
        {
            return Reply(OkStatus);
        }

        // The session is learnt from the payment as read back from Mercado Pago, not from anything
        // in the notification body.
        var payment = await _clientFactory().GetPaymentAsync(dataId, ct);

        // `external_reference` is the session id.
        if (!string.IsNullOrWhiteSpace(payment.ExternalReference) &&
            call.Host is IPluginHostPaymentApi paymentApi)
        {
            // When the host does not offer IPluginHostPaymentApi, no re-read is requested, yet the
            // reply is still 200.
            await paymentApi.RequestOrderReadAsync(payment.ExternalReference, ct);
            _logger.LogInformation(
                "Mercado Pago notified a payment of order {OrderReference}; the host was asked to read it",
                payment.ExternalReference);
        }

        return Reply(OkStatus);
    }

    /// <summary>
    /// Reads the first value of <paramref name="name"/> off the headers or the query, which are dictionaries of
    /// lists of values.
    /// </summary>
    private static string? FirstOf(IReadOnlyDictionary<string, IReadOnlyList<string>> values, string name) =>
        values.TryGetValue(name, out var found) ? found.FirstOrDefault() : null;

    private static PluginReply Reply(int status) =>
        PluginReply.Raw(status, ReadOnlyMemory<byte>.Empty, TextContentType);
}
