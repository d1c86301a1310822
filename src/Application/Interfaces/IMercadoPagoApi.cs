using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Application.Interfaces;

/// <summary>
/// Everything the plugin asks of Mercado Pago, in terms the plugin uses.
/// </summary>
internal interface IMercadoPagoApi
{
    /// <summary>Reads the account the access token belongs to, for Test connection.</summary>
    Task<MercadoPagoAccount> ReadAccountAsync(CancellationToken ct);

    /// <summary>
    /// Creates a checkout preference from the host's payment instruction and returns it.
    /// </summary>
    Task<MercadoPagoPreference> CreatePreferenceAsync(
        PaymentInstruction instruction,
        MercadoPagoCurrency currency,
        DateTimeOffset createdAt,
        MercadoPagoCheckoutSettings checkout,
        string notificationUrl,
        CancellationToken ct);

    /// <summary>
    /// Closes a preference to payment from <paramref name="endsAt"/> on.
    /// </summary>
    Task EndPreferenceAsync(string preferenceId, DateTimeOffset endsAt, CancellationToken ct);

    /// <summary>
    /// Asks which preferences carry this value as their external reference.
    /// </summary>
    Task<IReadOnlyList<MercadoPagoPreference>> FindPreferencesAsync(string externalReference, CancellationToken ct);

    /// <summary>
    /// Asks which payments carry this value as their external reference.
    /// </summary>
    Task<IReadOnlyList<MercadoPagoPayment>> FindPaymentsAsync(string externalReference, CancellationToken ct);

    /// <summary>Reads a payment by its id, to find the session it belongs to when a notification names only it.</summary>
    Task<MercadoPagoPayment> GetPaymentAsync(string paymentId, CancellationToken ct);

    /// <summary>
    /// The refunds Mercado Pago has against a payment.
    /// </summary>
    Task<IReadOnlyList<MercadoPagoRefund>> FindRefundsAsync(string paymentId, CancellationToken ct);

    /// <summary>
    /// Asks Mercado Pago to refund <paramref name="paymentId"/> by the amount given, full or partial, under
    /// <paramref name="idempotencyKey"/>.
    /// </summary>
    Task<MercadoPagoRefund> CreateRefundAsync(
        string paymentId,
        MercadoPagoCurrency currency,
        long amountMinor,
        string idempotencyKey,
        CancellationToken ct);
}
