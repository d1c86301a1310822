/*
 * Maps a payment object read from JSON to a record whose members are all nullable, so fields
 * missing from a response simply stay null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// Id and both amounts stay JsonElement, keeping the raw token whether number or string. The caller
/// must parse them. StatusDetail defaults to null when absent.
/// </summary>
internal sealed record MercadoPagoPaymentWire(
    [property: JsonPropertyName("id")]
    JsonElement? Id,
    [property: JsonPropertyName("status")]
    string? Status,
    [property: JsonPropertyName("external_reference")]
    string? ExternalReference,
    [property: JsonPropertyName("currency_id")]
    string? CurrencyId,
    [property: JsonPropertyName("transaction_amount")]
    JsonElement? TransactionAmount,
    [property: JsonPropertyName("transaction_amount_refunded")]
    JsonElement? TransactionAmountRefunded,
    [property: JsonPropertyName("live_mode")]
    bool? LiveMode,
    [property: JsonPropertyName("status_detail")]
    string? StatusDetail = null);
