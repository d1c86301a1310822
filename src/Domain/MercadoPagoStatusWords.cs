using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// Reads the status words Mercado Pago answers in. Anything it does not know is
/// <see cref="MercadoPagoPaymentStatus.Unknown" />, so we never act on free text it
/// did not produce.
/// </summary>
internal static class MercadoPagoStatusWords
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Approved" or " approved" reads as Unknown.
    /// </summary>
    private const string Pending = "pending";
    private const string Approved = "approved";
    private const string Authorized = "authorized";
    private const string InProcess = "in_process";
    private const string InMediation = "in_mediation";
    private const string Rejected = "rejected";
    private const string Cancelled = "cancelled";
    private const string Refunded = "refunded";
    private const string ChargedBack = "charged_back";

    /// <summary>Reads a payment's status word.</summary>
    public static MercadoPagoPaymentStatus ReadPayment(string word)
    {
        // A null word matches no constant and falls through to Unknown rather than throwing.
        return word switch
        {
            Pending => MercadoPagoPaymentStatus.Pending,
            Approved => MercadoPagoPaymentStatus.Approved,
            Authorized => MercadoPagoPaymentStatus.Authorized,
            InProcess => MercadoPagoPaymentStatus.InProcess,
            InMediation => MercadoPagoPaymentStatus.InMediation,
            Rejected => MercadoPagoPaymentStatus.Rejected,
            Cancelled => MercadoPagoPaymentStatus.Cancelled,
            Refunded => MercadoPagoPaymentStatus.Refunded,
            ChargedBack => MercadoPagoPaymentStatus.ChargedBack,
            _ => MercadoPagoPaymentStatus.Unknown
        };
    }

    /// <summary>Reads a refund's status word.</summary>
    public static MercadoPagoRefundStatus ReadRefund(string word)
    {
        // Refunds know only these four words; "pending", "refunded" or any payment-only word reads
        // as Unknown here.
        return word switch
        {
            Approved => MercadoPagoRefundStatus.Approved,
            InProcess => MercadoPagoRefundStatus.InProcess,
            Rejected => MercadoPagoRefundStatus.Rejected,
            Cancelled => MercadoPagoRefundStatus.Cancelled,
            _ => MercadoPagoRefundStatus.Unknown
        };
    }
}
