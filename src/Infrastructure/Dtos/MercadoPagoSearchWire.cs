using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// The grouped payments Search returns for <c>GET /v1/payments/search</c>: the matching payments plus
/// the paging block that says how many there are in all.
/// </summary>
/// <param name="Paging">The page's total and where it started.</param>
/// <param name="Results">The payments on this page only.</param>
internal sealed record MercadoPagoSearchWire(
    [property: JsonPropertyName("paging")] MercadoPagoPagingWire? Paging,
    [property: JsonPropertyName("results")] IReadOnlyList<MercadoPagoPaymentWire>? Results);
