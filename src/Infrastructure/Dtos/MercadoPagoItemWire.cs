/*
 * One preference line item under Mercado Pago's field names; CreatePreference fills UnitPrice with
 * a decimal converted from the item's minor-unit amount.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

internal sealed record MercadoPagoItemWire(
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("quantity")] int Quantity,
    [property: JsonPropertyName("currency_id")] string CurrencyId,
    [property: JsonPropertyName("unit_price")] decimal UnitPrice
);
