namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// What Mercado Pago confirms back when it accepts a preference.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="CheckoutUrl"/> is what the opened checkout window navigates to.
/// </para>
/// <para>
/// <see cref="Id"/> is what identifies the preference to Mercado Pago; it is
/// not what a payment is traced back to. A payment carries the intent instead,
/// in its <c>external_reference</c>.
/// </para>
/// <para>
/// <paramref name="Expires"/> and <paramref name="ExpiresAt"/> are nullable
/// because the vendor may declare neither. Only the pair together bounds a
/// preference.
/// </para>
/// </remarks>
internal sealed record MercadoPagoPreference(
    string Id,
    string CheckoutUrl,
    bool? Expires,
    DateTimeOffset? ExpiresAt)
{
    /// <summary>
    /// Whether the preference has reached its declared expiry, with a grace.
    /// </summary>
    /// <remarks>
    /// No declared expiry means the preference never expires, so this is false.
    /// </remarks>
    public bool HasExpired(DateTimeOffset now, TimeSpan grace)
        => Expires == true && ExpiresAt is { } expiresAt && now - grace >= expiresAt;
}
