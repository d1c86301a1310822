using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// What Mercado Pago says about the account behind an access token, as far as telling tests from real
/// money is concerned.
/// </summary>
/// <remarks>
/// The mode is carried by the account rather than by the token: a test user's APP_USR- token must never
/// be taken for real money. So when a live token has to be trusted with a real charge, this, fetched from
/// the account's own profile, is what says so. Never carries the token, and tells nothing else about the
/// account.
/// </remarks>
internal sealed record MercadoPagoAccount(bool IsTestUser)
{
    /// <summary>Whether the account suits the mode: a test user for test mode, a real one for live.</summary>
    public bool SuitsMode(MercadoPagoMode mode) => mode switch
    {
        MercadoPagoMode.Test => IsTestUser,
        MercadoPagoMode.Live => !IsTestUser,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a Mercado Pago mode.")
    };
}
