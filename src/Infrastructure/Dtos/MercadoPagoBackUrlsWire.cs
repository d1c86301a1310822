/*
 * Holds the success, pending and failure return addresses; CreatePreference fills all three with
 * the instruction's single ReturnUrl.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

internal sealed record MercadoPagoBackUrlsWire(
    [property: JsonPropertyName("success")] string Success,
    [property: JsonPropertyName("pending")] string Pending,
    [property: JsonPropertyName("failure")] string Failure
);
