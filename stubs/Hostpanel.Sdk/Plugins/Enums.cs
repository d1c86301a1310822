// Stands in for the hosting panel's SDK: the enumerations plug-ins answer the panel in.
namespace Hostpanel.Sdk.Plugins.Enums;

public enum GatewayPaymentState
{
    Pending,
    Paid,
    Declined,
    Refunded,
}

public enum PaymentCancelOutcome
{
    Cancelled,
    AlreadyClosed,
    NotCancellable,
}

/// <summary>Why a payment service refused a payment, as the panel tells its client.</summary>
public enum PaymentFailureReason
{
    Declined,
    InsufficientFunds,
    InvalidCardDetails,
    AuthenticationRequired,
    CardUnusable,
    InvalidInstallments,
    RejectedAsSuspicious,
    TooManyAttempts,
    CardNetworkError,
}

/// <summary>What went wrong on a plug-in's HTTP call.</summary>
public enum PluginHttpFault
{
    Transport,
    Timeout,
    ForeignHost,
    ResponseTooLarge,
}
