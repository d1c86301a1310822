// Stands in for the hosting panel's SDK: the payment plug-in contracts and the records they carry.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A gateway that starts payments, reads their status and refunds them.</summary>
public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 numeric code of the one currency the gateway charges in.</summary>
    string CurrencyCode { get; }

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    /// <summary>Refunds and answers the gateway's reference for the refund.</summary>
    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}

/// <summary>A gateway that can close an order's payment pages.</summary>
public interface IPaymentCancelPlugin
{
    Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct);
}

/// <summary>A gateway whose refunds take two steps: starting one, then reading its state.</summary>
public interface IPaymentRefundStatePlugin
{
    Task<PaymentRefundResult> StartRefundAsync(RefundInstruction instruction, CancellationToken ct);

    Task<PaymentRefundResult> GetRefundStateAsync(
        RefundInstruction instruction, string gatewayReference, CancellationToken ct);
}

/// <summary>What the panel asks a gateway to collect for one order.</summary>
public sealed record PaymentInstruction(
    string OrderNumber,
    long AmountMinor,
    string ReturnUrl,
    string CallbackBaseUrl,
    string? Description = null,
    IReadOnlyList<PaymentInstructionLine>? Lines = null,
    string? PayerEmail = null,
    string? PayerName = null,
    string? BillingCountry = null,
    string? ClientTaxId = null,
    DateTimeOffset? DueAt = null);

/// <summary>One invoice line, priced in the order's minor units.</summary>
public sealed record PaymentInstructionLine(string Description, decimal Quantity, long UnitAmountMinor);

/// <summary>Where the client is sent to pay the order.</summary>
public sealed record PaymentSession(string GatewayOrderId, string CheckoutUrl);

/// <summary>Where an order stands at the gateway.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? TransactionId,
    string? RawStatus,
    long? AmountMinor,
    string? CurrencyCode,
    PaymentFailureReason? FailureReason);

public sealed record PaymentCancelResult(PaymentCancelOutcome Outcome);

/// <summary>What the panel asks a gateway to give back.</summary>
public sealed record RefundInstruction(
    string GatewayOrderId,
    string RefundId,
    long AmountMinor,
    long AlreadyRefundedMinor,
    string? TransactionId = null);

public enum PaymentRefundState
{
    Completed,
    Pending,
    Failed,
}

/// <summary>A refund's state under the gateway's own reference.</summary>
public sealed record PaymentRefundResult(PaymentRefundState State, string GatewayReference)
{
    public static PaymentRefundResult Completed(string gatewayReference) => new(PaymentRefundState.Completed, gatewayReference);

    public static PaymentRefundResult Pending(string gatewayReference) => new(PaymentRefundState.Pending, gatewayReference);

    public static PaymentRefundResult Failed(string gatewayReference) => new(PaymentRefundState.Failed, gatewayReference);
}
