/*
 * Maps a preference's expiry settings to JSON. Neither field is nullable, so both are always
 * written, with the date as preformatted text.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

internal sealed record MercadoPagoPreferenceExpiryWire(
    [property: JsonPropertyName("expires")]
    bool Expires,
    [property: JsonPropertyName("expiration_date_to")]
    string ExpirationDateTo);
