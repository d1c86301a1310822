using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// Classifies a rejection by Mercado Pago's <c>status_detail</c>.
/// </summary>
internal static class MercadoPagoFailureReasons
{
    /// <summary>
    /// Compared ordinally, so "CC_REJECTED_..." is not treated as a card refusal.
    /// </summary>
    private const string CardRefusalPrefix = "cc_rejected_";

    /// <summary>
    /// The reason for a card refusal, or null for a payment that is not a card refusal.
    /// <c>cc_rejected_high_risk</c> and <c>cc_rejected_blacklist</c> both count as rejected as suspicious.
    /// </summary>
    public static PaymentFailureReason? Of(string? statusDetail)
    {
        // A null detail, or any detail outside the cc_rejected_ family, gets null rather than
        // Declined.
        if (statusDetail is null || !statusDetail.StartsWith(CardRefusalPrefix, StringComparison.Ordinal))
        {
            return null;
        }

        // Exact, case-sensitive matches; any cc_rejected_ detail not listed here falls to
        // Declined, never to null.
        return statusDetail switch
        {
            "cc_rejected_insufficient_amount" => PaymentFailureReason.InsufficientFunds,
            "cc_rejected_bad_filled_card_number" or "cc_rejected_bad_filled_date"
                or "cc_rejected_bad_filled_security_code"
                or "cc_rejected_bad_filled_other" => PaymentFailureReason.InvalidCardDetails,
            "cc_rejected_3ds_mandatory" => PaymentFailureReason.AuthenticationRequired,
            "cc_rejected_card_disabled" => PaymentFailureReason.CardUnusable,
            "cc_rejected_invalid_installments" => PaymentFailureReason.InvalidInstallments,
            "cc_rejected_high_risk" or "cc_rejected_blacklist" => PaymentFailureReason.RejectedAsSuspicious,
            "cc_rejected_max_attempts" => PaymentFailureReason.TooManyAttempts,
            "cc_rejected_card_error" => PaymentFailureReason.CardNetworkError,
            _ => PaymentFailureReason.Declined,
        };
    }
}
