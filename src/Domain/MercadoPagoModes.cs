/*
 * Parses the gateway mode setting case-insensitively, gives each mode's setting name, and swaps a
 * mode for its opposite.
 */
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal static class MercadoPagoModes
{
    public const string TestName = "test";
    public const string LiveName = "live";

    /// <summary>
    /// An unset value is <see cref="MercadoPagoMode.Test"/>,
    /// so entering the access token alone brings up the SANDBOX rather than a charging live gateway.
    /// </summary>
    public static MercadoPagoMode? Parse(string? raw)
    {
        // Only null or empty counts as unset; whitespace-only text falls through to the switch
        // below and yields null.
        if (string.IsNullOrEmpty(raw))
        {
            return MercadoPagoMode.Test;
        }

        // Lowercasing lets "LIVE" or "Test" parse, while an unrecognised value returns null,
        // unlike the unset case.
        return raw.ToLowerInvariant() switch
        {
            TestName => MercadoPagoMode.Test,
            LiveName => MercadoPagoMode.Live,
            _ => null,
        };
    }

    /// <summary>
    /// The inverse of Parse, so Parse(NameOf(m)) gives m back for both modes.
    /// </summary>
    public static string NameOf(MercadoPagoMode mode) => mode switch
    {
        MercadoPagoMode.Test => TestName,
        MercadoPagoMode.Live => LiveName,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a Mercado Pago mode."),
    };

    /// <summary>
    /// Any value outside the two defined modes throws rather than picking a default.
    /// </summary>
    public static MercadoPagoMode Other(MercadoPagoMode mode) => mode switch
    {
        MercadoPagoMode.Test => MercadoPagoMode.Live,
        MercadoPagoMode.Live => MercadoPagoMode.Test,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a Mercado Pago mode."),
    };
}
