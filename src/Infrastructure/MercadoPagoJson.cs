/*
 * Holds the shared serializer options and helpers that read loosely typed JSON ids and amounts,
 * returning null instead of throwing.
 */
using System.Globalization;
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure;

internal static class MercadoPagoJson
{
    public static readonly JsonSerializerOptions Options = new();

    /// <summary>
    /// An id may arrive as a string or a whole number. 12345 becomes "12345", while 1.5, null or an
    /// object yields null.
    /// </summary>
    public static string? ReadId(JsonElement? element) => element is { } value
        ? value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => WholeNumber(value),
            _ => null,
        }
        : null;

    /// <summary>
    /// Only JSON numbers are read; a quoted "10.50" yields null.
    /// </summary>
    public static decimal? ReadDecimal(JsonElement? element)
        => element is { ValueKind: JsonValueKind.Number } value && value.TryGetDecimal(out var amount)
            ? amount
            : null;

    private static string? WholeNumber(JsonElement number)
        => number.TryGetInt64(out var whole) ? whole.ToString(CultureInfo.InvariantCulture) : null;
}
