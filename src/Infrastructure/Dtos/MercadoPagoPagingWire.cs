using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// Pagination metadata envelope on the Mercado Pago search response (<c>paging</c>).
/// </summary>
internal sealed record MercadoPagoPagingWire(
    [property: JsonPropertyName("total")] long? Total);
