using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// The refund object of <c>POST /v1/payments/{id}/refunds</c>.
/// </summary>
/// <param name="Id">The refund's numeric id.</param>
/// <param name="Status">Its lifecycle state: <c>approved</c>, <c>in_process</c>, <c>recovered</c> or <c>rejected</c>.</param>
/// <param name="Amount">The amount charged BACK to the customer.</param>
internal sealed record MercadoPagoRefundWire(
    [property: JsonPropertyName("id")] JsonElement? Id,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("amount")] JsonElement? Amount);
