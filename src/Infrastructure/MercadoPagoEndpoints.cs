/*
 * Builds the relative API paths, with query strings, that the client appends to BaseAddress. Each
 * caller-supplied reference or id is escaped with Uri.EscapeDataString, so it stays a single path
 * segment or query value.
 */
namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure;

internal static class MercadoPagoEndpoints
{
    public const string Host = "api.mercadopago.com";
    public const string BaseAddress = "https://api.mercadopago.com";

    public const string Preferences = "/checkout/preferences";
    public const int MaxResultsPerSearch = 50;

    public const string Account = "/users/me";
    private const string PaymentSearch = "/v1/payments/search";
    private const string PreferenceSearch = "/checkout/preferences/search";
    private const string Payments = "/v1/payments";
    private const string RefundsSegment = "refunds";
    private const string ExternalReferenceKey = "external_reference";
    private const string SortKey = "sort";
    private const string DateCreated = "date_created";
    private const string CriteriaKey = "criteria";
    private const string Descending = "desc";
    private const string LimitKey = "limit";

    /// <summary>
    /// Payment search returns the newest matches first, at most 50. For the reference "inv 7" the
    /// query holds external_reference=inv%207.
    /// </summary>
    public static string PaymentsOf(string externalReference)
        => $"{PaymentSearch}?{ExternalReferenceKey}={Uri.EscapeDataString(externalReference)}&{SortKey}={DateCreated}&{CriteriaKey}={Descending}&{LimitKey}={MaxResultsPerSearch}";

    public static string PreferencesOf(string externalReference)
        => $"{PreferenceSearch}?{ExternalReferenceKey}={Uri.EscapeDataString(externalReference)}&{LimitKey}={MaxResultsPerSearch}";

    /// <summary>
    /// Escaping keeps an id like "a/b" as the single segment "a%2Fb", so it cannot reach a
    /// different endpoint.
    /// </summary>
    public static string PreferenceOf(string preferenceId)
        => Preferences + "/" + Uri.EscapeDataString(preferenceId);

    public static string PaymentOf(string paymentId) => Payments + "/" + Uri.EscapeDataString(paymentId);

    public static string RefundsOf(string paymentId)
        => $"{Payments}/{Uri.EscapeDataString(paymentId)}/{RefundsSegment}";
}
