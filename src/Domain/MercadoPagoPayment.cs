namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

using Enums;

/// <summary>
/// The fields a payment carries when
/// <c>GET /v1/payments/{id}</c> is read back, holding the vendor's own spelling
/// of the state. Every field is read back from the vendor itself, never echoed
/// from the event that named the payment.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Amount"/>, <see cref="RefundedAmount"/> and
/// <see cref="CurrencyCode"/> are what make the settlement proof self-contained:
/// how much was collected, and in which currency, is answered by the payment
/// itself.
/// </para>
/// <para>
/// A missing amount makes the proof unprovable, and an unprovable payment
/// never settles an invoice.
/// </para>
/// </remarks>
internal sealed record MercadoPagoPayment(
    string Id,
    string Status,
    MercadoPagoPaymentStatus State,
    string ExternalReference,
    string CurrencyCode,
    decimal? Amount,
    decimal? RefundedAmount,
    bool? LiveMode,
    string? StatusDetail = null)
{
    /// <summary>
    /// Whether the payment is in a state no further event will change, so it
    /// need not be reread on every delivery.
    /// <c>ChargedBack</c> reverses an approval, so it closes a payment too.
    /// </summary>
    public bool IsClosed() => State is
        MercadoPagoPaymentStatus.Cancelled
        or MercadoPagoPaymentStatus.Refunded
        or MercadoPagoPaymentStatus.ChargedBack;
}
