using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// Wire body for Mercado Pago's <c>POST /v1/payments/{id}/refunds</c>, carrying the amount
/// to refund.
/// </summary>
internal sealed record MercadoPagoNewRefundWire(
    [property: JsonPropertyName("amount")] decimal Amount);
