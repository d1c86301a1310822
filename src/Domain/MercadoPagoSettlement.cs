namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

using Enums;

/// <summary>
/// The proof that a payment spent real money: the vendor's status, vouched
/// alongside the amount it collected and the currency it was in.
/// </summary>
/// <remarks>
/// Every field is gathered from one payment read back from the vendor, so
/// none of them can describe different moments.
/// </remarks>
internal sealed record MercadoPagoSettlement(
    string PaymentId,
    string RawStatus,
    MercadoPagoCurrency Currency,
    long AmountMinor,
    long? RefundedMinor)
{
    /// <summary>
    /// Whether the payment's state shows that money was taken: approved, or
    /// refunded after approval.
    /// </summary>
    public static bool TookMoney(MercadoPagoPayment payment) => payment.State is
        MercadoPagoPaymentStatus.Approved
        or MercadoPagoPaymentStatus.Refunded;

    /// <summary>
    /// Builds the settlement from a payment, proving it belongs to this intent
    /// in this mode and represents captured money, or null.
    /// </summary>
    /// <remarks>
    /// A sandbox payment for a live plugin is no proof of payment, and a
    /// payment that references a different intent is no proof of this one,
    /// because the reference is compared rather than trusted.
    /// </remarks>
    public static MercadoPagoSettlement? TryCreate(
        MercadoPagoPayment payment, string requestedId, MercadoPagoMode mode)
    {
        // Any state but approved or refunded gives null here, chargedback included, which only
        // TryCreateReversed accepts.
        return TookMoney(payment) ? Prove(payment, requestedId, mode) : null;
    }

    /// <summary>
    /// Builds a settlement from a payment known only through its chargeback.
    /// </summary>
    /// <remarks>
    /// It draws a narrower line than <see cref="TryCreate"/>: the payment's own
    /// state must be <c>chargedback</c>, which is reported only on a payment
    /// that was captured.
    /// </remarks>
    public static MercadoPagoSettlement? TryCreateReversed(
        MercadoPagoPayment payment, string requestedId, MercadoPagoMode mode)
    {
        // Any other state gives null, even an approved one, so this and TryCreate never accept the
        // same payment.
        return payment.State == MercadoPagoPaymentStatus.ChargedBack
            ? Prove(payment, requestedId, mode)
            : null;
    }

    /// <summary>
    /// Builds the settlement when the payment is this intent's, in this mode,
    /// with a known currency and a positive representable amount; otherwise null.
    /// </summary>
    private static MercadoPagoSettlement? Prove(
        MercadoPagoPayment payment, string requestedId, MercadoPagoMode mode)
    {
        // LiveMode is nullable. A payment that does not state its mode matches neither mode and is
        // rejected either way. The reference comparison is ordinal, so a difference in case means
        // no match.
        if (string.IsNullOrEmpty(payment.Id)
            || !string.Equals(payment.ExternalReference, requestedId, StringComparison.Ordinal)
            || payment.LiveMode != (mode == MercadoPagoMode.Live))
        {
            return null;
        }

        // An unmapped currency code gives no settlement, since the amount cannot be converted
        // without it.
        var currency = MercadoPagoCurrencies.FromVendor(payment.CurrencyCode);

        if (currency is null)
            return null;

        // An amount converting to null, zero or less gives null. The refunded amount is carried as
        // converted, null included, and never blocks the proof.
        return MercadoPagoAmounts.ToMinor(payment.Amount, currency) is long amountMinor and > 0
            ? new MercadoPagoSettlement(
                payment.Id,
                payment.Status,
                currency,
                amountMinor,
                MercadoPagoAmounts.ToMinor(payment.RefundedAmount, currency))
            : null;
    }
}
