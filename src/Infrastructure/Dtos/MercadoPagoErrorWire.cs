using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// The body Mercado Pago sends alongside a rejected call.
/// </summary>
/// <remarks>
/// Only the <c>error</c> field is captured.
/// </remarks>
internal sealed record MercadoPagoErrorWire(
    [property: JsonPropertyName("error")] string? Error
);
