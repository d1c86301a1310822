/*
 * Holds a preference search response: a total count plus a list of preference records, either of
 * which may be null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

internal sealed record MercadoPagoPreferenceSearchWire(
    [property: JsonPropertyName("total")]
    long? Total,
    [property: JsonPropertyName("elements")]
    IReadOnlyList<MercadoPagoPreferenceWire>? Elements);
