using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// The account as Mercado Pago reports it.
/// </summary>
internal sealed record MercadoPagoAccountWire(
    [property: JsonPropertyName("tags")] IReadOnlyList<string> Tags
);
