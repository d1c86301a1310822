namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// Lookups differ only in case handling: a setting of "brl" finds BRL, but a vendor currency_id of
/// "brl" finds nothing.
/// </summary>
internal static class MercadoPagoCurrencies
{
    /// <summary>
    /// Each entry carries both of its codes because the alpha form comes from the merchant's
    /// setting and from Mercado Pago's <c>currency_id</c>, while the numeric ISO-4217 code is
    /// what the ledger and <see cref="global::Hostpanel.Sdk.Plugins.Payment.PaymentInstruction"/>
    /// carry.
    /// </summary>
    private static readonly MercadoPagoCurrency[] Supported =
    [
        new("ARS", "032"),
        new("BRL", "986"),
        new("CLP", "152"),
        new("COP", "170"),
        new("MXN", "484"),
        new("PEN", "604"),
        new("UYU", "858"),
    ];

    /// <summary>The supported currency for a merchant's setting, else null.</summary>
    public static MercadoPagoCurrency? FromSetting(string alpha) => Supported
        .FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The supported currency for a vendor's <c>currency_id</c>, exact-cased — a vendor that
    /// sends a currency we do not accept is treated as unrecognised, not normalised.
    /// </summary>
    public static MercadoPagoCurrency? FromVendor(string alpha) =>
        Supported.FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.Ordinal));
}
