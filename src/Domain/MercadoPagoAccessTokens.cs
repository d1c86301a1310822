using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// The shape of a Mercado Pago access token, and which mode it belongs to.
/// </summary>
/// <remarks>
/// Mercado Pago puts the mode INSIDE the token instead of on the account:
/// <c>APP_USR-</c> is a production credential, <c>TEST-</c> a test one.
///
/// The catch, straight from Mercado Pago's Postman collection: <c>APP_USR-</c> is used BOTH to test and
/// in production. So "this plugin runs live" and "the token starts with APP_USR-" are not the same
/// statement, and this class keeps the two apart:
///
/// - <c>TEST-</c> only ever charges a test user, so the plugin may refuse it in live mode on sight;
/// - <c>APP_USR-</c> may charge a REAL card, so live mode has to ask the account
///   (<c>GET /users/me</c>) for its <c>is_test_user</c> before it will take the token.
/// </remarks>
internal static class MercadoPagoAccessTokens
{
    /// <summary>The prefix Mercado Pago puts on a production credential.</summary>
    public const string ProductionPrefix = "APP_USR-";

    /// <summary>The prefix Mercado Pago puts on a test credential.</summary>
    public const string TestPrefix = "TEST-";

    /// <summary>
    /// Besides ASCII letters and digits, only these seven characters pass. The hyphen and
    /// underscore are what let the TEST- and APP_USR- prefixes through. Whitespace, commas and
    /// non-ASCII letters fail, because char.IsAsciiLetterOrDigit refuses "ñ". So a token carrying a
    /// trailing newline is refused unless it is trimmed first, as the settings reader does.
    /// </summary>
    private const string AllowedPunctuation = "-._~+/=";

    /// <summary>
    /// Whether the value is the shape of one: letters, digits and the few characters Mercado Pago uses
    /// to join them.
    /// </summary>
    /// <remarks>
    /// This is a shape check, not a ping at the API: a well-shaped token can still have been revoked or
    /// typed for the wrong account, and only Mercado Pago can tell.
    /// </remarks>
    public static bool IsWellFormed(string token) =>
        token.Length > 0 &&
        token.All(c => char.IsAsciiLetterOrDigit(c) || AllowedPunctuation.Contains(c));

    /// <summary>
    /// Whether the prefix is one the token's own mode carries: <c>TEST-</c> for test mode (and
    /// <c>APP_USR-</c>, which that mode also accepts), <c>APP_USR-</c> alone for live mode.
    /// </summary>
    /// <remarks>
    /// The other half is the account behind it, and it never travels inside the token: an
    /// <c>APP_USR-</c> token may belong to a test user's account. So
    /// <see cref="MercadoPagoAccount.IsTestUser" />, which asks the account itself, has to settle it.
    /// </remarks>
    public static bool Suits(MercadoPagoMode mode, string token) =>
        IsWellFormed(token) &&
        mode switch
        {
            MercadoPagoMode.Test => token.StartsWith(TestPrefix, StringComparison.Ordinal) ||
                                    token.StartsWith(ProductionPrefix, StringComparison.Ordinal),
            MercadoPagoMode.Live => token.StartsWith(ProductionPrefix, StringComparison.Ordinal),
            _ => false
        };

    /// <summary>
    /// Whether the token's prefix could be speaking for a REAL account, so that Mercado Pago's own word
    /// on the account (<c>GET /users/me</c>'s <c>is_test_user</c>) is needed before the token is
    /// believed: <c>APP_USR-</c>, which Mercado Pago uses for test users and production alike.
    /// </summary>
    public static bool NeedsAccountProof(string token) =>
        token.StartsWith(ProductionPrefix, StringComparison.Ordinal);
}
