namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

using Enums;

/// <summary>
/// A refund as Mercado Pago reports it back, with the vendor's own spelling of
/// its state.
/// </summary>
/// <remarks>
/// <paramref name="Amount"/> is held in major units as the vendor reports it.
/// It is converted against the intent's currency.
/// </remarks>
internal sealed record MercadoPagoRefund(
    string Id,
    MercadoPagoRefundStatus State,
    decimal? Amount)
{
    /// <summary>
    /// Whether Mercado Pago confirms the refund as a positive repayment. An
    /// <c>in_process</c> or <c>rejected</c> refund has not moved the money, so
    /// the invoice is left alone.
    /// </summary>
    public bool IsAccepted() => State is
        MercadoPagoRefundStatus.Approved
        or MercadoPagoRefundStatus.Refunded;

    /// <summary>
    /// Whether the refund is a positive repayment of the intent's whole
    /// amount. A partial refund is left alone.
    /// </summary>
    public bool IsAcceptedOf(long amountMinor, MercadoPagoCurrency currency)
        => IsAccepted() && MercadoPagoAmounts.ToMinor(Amount, currency) == amountMinor;
}
