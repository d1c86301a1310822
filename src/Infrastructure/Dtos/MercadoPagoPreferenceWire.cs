/*
 * Maps a single preference to JSON with nullable fields. Unlike the expiry record's string, the
 * expiration date here is parsed into a DateTimeOffset.
 */
using System;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

internal sealed record MercadoPagoPreferenceWire(
    [property: JsonPropertyName("id")]
    string? Id,
    [property: JsonPropertyName("init_point")]
    string? InitPoint,
    [property: JsonPropertyName("expires")]
    bool? Expires,
    [property: JsonPropertyName("expiration_date_to")]
    DateTimeOffset? ExpirationDateTo);
