namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// How the plugin fills in Mercado Pago's preference: how long the payment link stays open, and which
/// payment methods it offers.
/// </summary>
/// <param name="Lifetime">How long from creation the preference stays open to be paid.</param>
/// <param name="ExpiryGrace">
/// How long past a payment's deadline a notification still counts: anything later is refused, so neither
/// a replayed notification nor one that crossed midnight can close a payment whose window has gone.
/// </param>
/// <param name="ExcludedPaymentTypes">
/// Payment types the link must not offer, as Mercado Pago names them (<c>ticket</c>, <c>debit_card</c>,
/// <c>prepaid_card</c>, <c>credit_card</c>, <c>atm</c>, <c>bank_transfer</c>, <c>digital_currency</c>).
/// Empty offers them all, which is the documented default.
/// </param>
/// <param name="ExcludedPaymentMethods">
/// Individual payment methods the link must not offer, by Mercado Pago's payment-method id
/// (<c>visa</c>, <c>oxxo</c>, <c>rapipago</c>, …). Empty offers them all.
/// </param>
/// <param name="MaxInstallments">
/// The most installments a buyer may split a payment into, or null for Mercado Pago's own limit.
/// </param>
/// <param name="DefaultInstallments">
/// Installments preselected, or null for the buyer's own choice. It must fit inside
/// <paramref name="MaxInstallments"/> when that is set.
/// </param>
/// <param name="StatementDescriptor">The text Mercado Pago charges the card under and the account shows; up to 16 characters, or null to charge under the merchant's name.</param>
/// <param name="BinaryMode">
/// Whether the card is approved or rejected on the spot, with no third answer (“pending” or
/// “in_process”): right for a digital good, where a held payment would hold a service open too.
/// </param>
/// <param name="ExpireAtDueDate">
/// Whether the payment is also refused once its invoice's own due date has passed, whichever of that and
/// <paramref name="Lifetime"/> comes first. “Pending” lasts as long as it takes the buyer to pay
/// offline, so on its own the link would outlive the invoice it pays.
/// </param>
internal sealed record MercadoPagoCheckoutSettings(
    TimeSpan Lifetime,
    TimeSpan ExpiryGrace,
    IReadOnlyList<string> ExcludedPaymentTypes,
    IReadOnlyList<string> ExcludedPaymentMethods,
    int? MaxInstallments,
    int? DefaultInstallments,
    string? StatementDescriptor,
    bool BinaryMode,
    bool ExpireAtDueDate)
{
    /// <summary>The lifetime, in hours, used until the admin chooses one: a week, which a client can act on.</summary>
    public const int DefaultLifetimeHours = 168;

    /// <summary>How short a lifetime may be: Mercado Pago's own floor, an hour.</summary>
    public const int MinLifetimeHours = 1;

    /// <summary>The longest a preference may stay open: Mercado Pago's own cap, thirty days.</summary>
    public const int MaxLifetimeHours = 30 * 24;

    /// <summary>How long, in minutes, past the deadline a notification is still honoured until the admin chooses otherwise.</summary>
    /// <remarks>
    /// An hour covers the ways a legitimate notification arrives late: a dropped or replayed delivery, a
    /// retry queued during an outage, or an operator re-driving one by hand.
    /// </remarks>
    public const int DefaultExpiryGraceMinutes = 60;

    /// <summary>How late a notification may arrive past the deadline, at the most.</summary>
    public const int MaxExpiryGraceMinutes = 24 * 60;

    /// <summary>Whole instalments only: Mercado Pago has no notion of half an installment.</summary>
    public const int MinInstallments = 1;

    /// <summary>How many instalments may be asked for at the most: a division the buyer can still recognise as theirs.</summary>
    public const int MaxInstallmentsLimit = 36;

    /// <summary>How long a Mercado Pago statement descriptor may be (Mercado Pago's own limit).</summary>
    public const int MaxStatementDescriptorLength = 16;

    /// <summary>
    /// The moment past which Mercado Pago must not charge this payment. The earlier of the payment's own
    /// due date (when the admin asked to honour it) and its lifetime: a link carries one expiry, so the
    /// checkout sets the tighter of the two. Read back by the sweep, which decides what has expired.
    /// </summary>
    public DateTimeOffset ExpiryOf(DateTimeOffset createdAt, DateTimeOffset? dueAt)
    {
        // The reader caps Lifetime at 720 hours, so this is never more than thirty days past
        // creation. With a 168-hour lifetime, a link created at 10:00 expires at 10:00 seven days
        // later.
        var byLifetime = createdAt + Lifetime;
        // The lifetime wins when the switch is off, there is no due date, or the due date is at or
        // before creation. Otherwise an already past due date would make a link that is expired
        // the moment it is made. With a 168-hour lifetime: due on day 3 gives day 3, due on day 10
        // gives day 7, and due before creation gives day 7. DateTimeOffset compares by instant,
        // and the winner keeps its own offset.
        if (!ExpireAtDueDate || dueAt is null || dueAt.Value <= createdAt)
            return byLifetime;

        // Whichever comes first, so a lifetime longer than the hosting contract never charges a card
        // days past it, and a due date years away never outlives the lifetime the admin chose.
        return dueAt.Value < byLifetime ? dueAt.Value : byLifetime;
    }
}
