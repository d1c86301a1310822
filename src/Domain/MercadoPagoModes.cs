namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal static class MercadoPagoModes
{
    public const string TestName = "test";
    public const string LiveName = "live";

    /// <summary>
    /// An unset value is <see cref="Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Test"/>,
    /// so entering the access token alone brings up the SANDBOX rather than a charging live gateway.
    /// </summary>
    public static Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode? Parse(string? raw)
    {
        // Only null or empty defaults to Test. Whitespace-only text goes on to the switch and
        // yields null.
        if (string.IsNullOrEmpty(raw))
        {
            return Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Test;
        }

        // Case-insensitive, so "LIVE" parses as Live. Any other text gives null rather than a
        // default, so a mistyped mode is never taken as test or live.
        return raw.ToLowerInvariant() switch
        {
            TestName => Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Test,
            LiveName => Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Live,
            _ => null,
        };
    }

    /// <summary>
    /// Returns the lowercase names Parse accepts, so Parse(NameOf(m)) gives m back.
    /// </summary>
    public static string NameOf(Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode mode) => mode switch
    {
        Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Test => TestName,
        Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Live => LiveName,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a Mercado Pago mode."),
    };

    /// <summary>
    /// Swaps Test and Live. Throws for any other value, such as an integer cast to the enum.
    /// </summary>
    public static Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode Other(Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode mode) => mode switch
    {
        Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Test => Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Live,
        Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Live => Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums.MercadoPagoMode.Test,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a Mercado Pago mode."),
    };
}
