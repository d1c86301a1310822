/*
 * Pays, charges back, expires or leaves open checkouts in the sandbox, then checks the order
 * status, cancel outcome or refund refusal the gateway reports. This covers failure reasons,
 * approvals that cannot be tied to the order, the expiry grace, and payments belonging to another
 * order.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Tests;

/// <summary>How the payments made against an order, and its pages, map to the status the panel acts on.</summary>
public sealed class StatusTests
{
    /// <summary>
    /// A rejection for insufficient funds leaves the order pending so the buyer can try again. An
    /// approval later charged back reads as refunded.
    /// </summary>
    [Theory]
    [InlineData("rejected", "cc_rejected_insufficient_amount", false, GatewayPaymentState.Pending, PaymentFailureReason.InsufficientFunds)]
    [InlineData("approved", "accredited", true, GatewayPaymentState.Refunded, null)]
    public async Task The_buyers_outcome_reads_as_the_orders_status(
        string outcome, string detail, bool chargedBack, GatewayPaymentState state, PaymentFailureReason? reason)
    {
        var panel = new Panel();
        var paymentId = await panel.PaidAsync("INV-1", outcome, detail);
        if (chargedBack)
        {
            panel.Sandbox.Chargeback(paymentId);
        }

        var status = await panel.Gateway.GetStatusAsync("INV-1", default);

        Assert.Equal((state, reason), (status.State, status.FailureReason));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task An_approval_that_cannot_be_tied_to_the_order_stays_pending(bool otherMode)
    {
        // The sandbox marks a payment live only when its page owner's token starts with APP_USR-
        // and is not a test user.
        var panel = new Panel { ["mode"] = otherMode ? "live" : "test" };
        await panel.PaidAsync("INV-1");
        if (otherMode)
        {
            // The admin switched to test mode with the seller's live token: its live payment proves nothing.
            panel["mode"] = "test";
            panel["test_access_token"] = Panel.SellerToken;
            panel["live_access_token"] = Panel.TestToken;
        }
        else
        {
            // A second approved payment for the same order gives two approvals, neither of which
            // is taken as the one.
            await panel.PaidAsync("INV-1");
        }

        var status = await panel.Gateway.GetStatusAsync("INV-1", default);

        // The status text still reads approved, but no payment id, amount or currency is claimed.
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Pending, null, "approved", null, null, null), status);
    }

    [Fact]
    public async Task An_order_is_declined_only_once_every_page_expired_past_the_grace()
    {
        var panel = new Panel { ["checkout_lifetime_hours"] = "1", ["expiry_grace_minutes"] = "30" };
        await panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1"), default);

        // Lifetime 1 hour plus grace 30 minutes gives 90 minutes. At 89 minutes the order is still
        // pending, and at 90 it is declined.
        panel.Time.Advance(TimeSpan.FromMinutes(89));
        var withinGrace = await panel.Gateway.GetStatusAsync("INV-1", default);
        panel.Time.Advance(TimeSpan.FromMinutes(1));
        var pastGrace = await panel.Gateway.GetStatusAsync("INV-1", default);

        Assert.Equal(GatewayPaymentState.Pending, withinGrace.State);
        Assert.Equal(GatewayPaymentState.Declined, pastGrace.State);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Cancel_is_refused_while_a_payment_may_take_money_or_without_a_page(bool withPage)
    {
        var panel = new Panel();
        if (withPage)
        {
            // An in_process payment may still take money, so cancel is refused; with no page at
            // all it is refused too.
            await panel.PaidAsync("INV-1", "in_process");
        }

        var result = await panel.Gateway.CancelPaymentAsync("INV-1", default);

        Assert.Equal(PaymentCancelOutcome.NotCancellable, result.Outcome);
    }

    [Fact]
    public async Task A_refund_naming_another_orders_payment_is_refused()
    {
        var panel = new Panel();
        var otherPayment = await panel.PaidAsync("INV-2");
        await panel.PaidAsync("INV-1");

        // The payment id given belongs to INV-2, so a refund for INV-1 naming it must fail.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            panel.Gateway.RefundAsync(new RefundInstruction("INV-1", "R-1", 100, 0, otherPayment), default));
    }
}
