using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Application;

/// <summary>
/// Turns what Mercado Pago says about a session's attempts into a status the host can act on, going by the
/// settlements that can be tied to the requested session rather than by the raw status text alone.
///
/// <para>An approval that cannot be tied to this session, or several approvals at once, leave the session pending
/// and are flagged as unusable rather than closing it.</para>
///
/// <para>When nothing collected money, a reversed settlement for the session is reported as refunded; otherwise the
/// session stays pending, carrying the latest attempt's rejection reason when there is one.</para>
/// </summary>
internal static class MercadoPagoPaymentStatusMapper
{
    /// <summary>
    /// Answers from the <paramref name="payments"/> found under the session's identifier.
    ///
    /// <list type="number">
    ///   <item>If approvals are reported, exactly one approval that can be tied to this session turns it paid.
    ///         Any other set of approvals leaves the session pending and marks the answer as unusable.</item>
    ///   <item>Attempts that took money without an approval must all be tied to this session; a single one
    ///         declines the session, several leave it pending.</item>
    ///   <item>A session with nothing collected is refunded when a reversal is found, else left pending.</item>
    /// </list>
    /// </summary>
    public static MercadoPagoStatusReading Map(
        IReadOnlyList<MercadoPagoPayment> payments,
        string requestedId,
        MercadoPagoMode mode)
    {
        // Which attempts count as having taken money is decided by
        // MercadoPagoSettlement.TookMoney, and every later branch works only from this list.
        var took = payments.Where(MercadoPagoSettlement.TookMoney).ToList();

        // An empty list also lands here. Then latest is null, the status is pending with no raw
        // status, and AllAttemptsClosed is true because All holds on an empty list.
        if (took.Count == 0)
        {
            // TryCreateReversed yields null for a payment it cannot tie to requestedId under this
            // mode. OfType drops those, so only a tied reversal makes the session refunded.
            var reversed = payments
                .Select(p => MercadoPagoSettlement.TryCreateReversed(p, requestedId, mode))
                .OfType<MercadoPagoSettlement>()
                .FirstOrDefault();
            // The first payment is taken as the latest, so the order of the list decides whose
            // rejection reason is reported.
            var latest = payments.FirstOrDefault();

            return reversed is not null
                ? new MercadoPagoStatusReading(
                    new GatewayPaymentStatus(GatewayPaymentState.Refunded, null, reversed.RawStatus, null, null, null),
                    Settlement: null)
                : new MercadoPagoStatusReading(
                    WithReason(Pending(latest?.Status), latest),
                    Settlement: null,
                    AllAttemptsClosed: payments.All(p => p.IsClosed()));
        }

        var approved = took.Where(p => p.State == MercadoPagoPaymentStatus.Approved).ToList();
        if (approved.Count > 0)
        {
            // Two or more approvals are never tried against the session; they go straight to
            // Distrusted.
            var proof = approved.Count == 1
                ? MercadoPagoSettlement.TryCreate(approved[0], requestedId, mode)
                : null;

            // The settlement is attached only when the approval is the sole attempt that took
            // money. With other attempts alongside, the session is paid but carries no settlement.
            return proof is null
                ? Distrusted(approved[0].Status)
                : new MercadoPagoStatusReading(Paid(proof), Settlement: took.Count == 1 ? proof : null);
        }

        var proofs = took
            .Select(p => MercadoPagoSettlement.TryCreate(p, requestedId, mode))
            .OfType<MercadoPagoSettlement>()
            .ToList();

        // A single attempt that cannot be tied to the session makes the whole answer unusable,
        // even when the others can be tied.
        if (proofs.Count != took.Count)
        {
            return Distrusted(took[0].Status);
        }

        if (proofs is [var only])
        {
            return new MercadoPagoStatusReading(Declined(only.RawStatus), only);
        }

        // Several tied attempts leave the session pending. Here a refunded attempt counts as
        // closed, which the no-money branch above does not allow.
        return new MercadoPagoStatusReading(
            Pending(proofs[0].RawStatus),
            Settlement: null,
            AllAttemptsClosed: payments.All(p => p.IsClosed() || p.State == MercadoPagoPaymentStatus.Refunded));
    }

    public static GatewayPaymentStatus Declined(string rawStatus) =>
        new(GatewayPaymentState.Declined, null, rawStatus, null, null, null);

    /// <summary>
    /// Adds the reason Mercado Pago gave for a rejection when <paramref name="latest"/> is a rejected attempt;
    /// otherwise returns <paramref name="status"/> unchanged.
    /// </summary>
    public static GatewayPaymentStatus WithReason(GatewayPaymentStatus status, MercadoPagoPayment? latest) =>
        latest is not null && latest.State == MercadoPagoPaymentStatus.Rejected
            ? status with { FailureReason = MercadoPagoFailureReasons.Of(latest.StatusDetail) }
            : status;

    /// <summary>
    /// An approval is reported, but it could not be tied to this session: it did not identify the session, or
    /// there were several. The session is left pending and the answer is marked as unusable.
    /// </summary>
    private static MercadoPagoStatusReading Distrusted(string rawStatus) =>
        new(Pending(rawStatus), Settlement: null, PaidAnswerUnusable: true);

    private static GatewayPaymentStatus Paid(MercadoPagoSettlement proof) =>
        new(GatewayPaymentState.Paid, proof.PaymentId, proof.RawStatus, proof.AmountMinor, proof.Currency.Numeric, null);

    private static GatewayPaymentStatus Pending(string? rawStatus) =>
        new(GatewayPaymentState.Pending, null, rawStatus, null, null, null);
}

/// <summary>What <see cref="MercadoPagoPaymentStatusMapper.Map"/> finds in a session's attempts.</summary>
/// <param name="Status">Where the session stands.</param>
/// <param name="Settlement">
/// The single identified settlement the session was found to have, when there is one. Left empty whenever there
/// is more than one, or none at all.
/// </param>
/// <param name="PaidAnswerUnusable">
/// True when an approval was reported but could not be tied to this session, so the session is left pending.
/// </param>
/// <param name="AllAttemptsClosed">
/// True when none of the session's attempts may still move.
/// </param>
internal sealed record MercadoPagoStatusReading(
    GatewayPaymentStatus Status,
    MercadoPagoSettlement? Settlement,
    bool PaidAnswerUnusable = false,
    bool AllAttemptsClosed = false);
