/*
 * Exercises each job once against the in-process sandbox: start a checkout, read status, cancel,
 * take a signed notification, refund, read a refund's state and report the currency. Payments come
 * from the panel's paid checkouts, and the tests read back from the sandbox what the gateway sent.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Exceptions;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Tests;

/// <summary>One short test for each job the gateway offers the panel.</summary>
public sealed class JobTests
{
    [Fact]
    public async Task Start_a_checkout_creates_a_preference_from_the_invoice()
    {
        var panel = new Panel();

        // The lines add up: 2 × 100000 + 50000 = 250000. Each line is therefore kept as its own
        // item, priced in major units at 1000.00 and 500.00.
        var session = await panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1", 250000,
            new PaymentInstructionLine("VPS plan", 2, 100000), new PaymentInstructionLine("Domain", 1, 50000)), default);

        var preference = panel.Sandbox.NewestPreference("INV-1")!;
        Assert.Equal(new PaymentSession("INV-1", (string)preference["init_point"]!), session);
        Assert.StartsWith("https://www.mercadopago.com/", session.CheckoutUrl);
        Assert.Equal(
            """[{"title":"VPS plan","quantity":2,"currency_id":"ARS","unit_price":1000.00},{"title":"Domain","quantity":1,"currency_id":"ARS","unit_price":500.00}]""",
            preference["items"]!.ToJsonString());
        Assert.Equal("https://panel.example/plugins/mercadopago/webhook", (string)preference["notification_url"]!);
    }

    [Fact]
    public async Task Read_an_orders_status_is_paid_after_an_approved_checkout()
    {
        var panel = new Panel();
        var paymentId = await panel.PaidAsync("INV-1");

        var status = await panel.Gateway.GetStatusAsync("INV-1", default);

        // The amount stays in minor units (250000), and the currency is reported as the ISO 4217
        // numeric code 032 for ARS.
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Paid, paymentId, "approved", 250000, "032", null), status);
    }

    [Fact]
    public async Task Cancel_an_order_ends_its_open_page_once()
    {
        var panel = new Panel();
        await panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1"), default);

        var first = await panel.Gateway.CancelPaymentAsync("INV-1", default);
        panel.Time.Advance(TimeSpan.FromSeconds(1));
        var second = await panel.Gateway.CancelPaymentAsync("INV-1", default);

        Assert.Equal(PaymentCancelOutcome.Cancelled, first.Outcome);
        Assert.Equal(PaymentCancelOutcome.AlreadyClosed, second.Outcome);
        // The sandbox refuses a checkout only when the page has expires set and an end at or
        // before now. This proves the first cancel really ended the page.
        Assert.Throws<InvalidOperationException>(() =>
            panel.Sandbox.Checkout((string)panel.Sandbox.NewestPreference("INV-1")!["id"]!, "approved"));
    }

    [Fact]
    public async Task Take_a_payment_notification_only_when_signed()
    {
        var panel = new Panel();
        await panel.PaidAsync("INV-1");
        var notification = Assert.Single(panel.Notifications);

        var forged = await panel.Gateway.HandleAsync(
            panel.CallOf(notification, v => v[..^1] + (v[^1] == '0' ? '1' : '0')), default);
        // Checked before the signed call, so it shows the forged notification alone queued
        // nothing.
        Assert.Empty(panel.OrdersToRead);
        var signed = await panel.Gateway.HandleAsync(panel.CallOf(notification), default);

        Assert.Equal(403, forged.Status);
        Assert.Equal(200, signed.Status);
        Assert.Equal(["INV-1"], panel.OrdersToRead);
    }

    [Fact]
    public async Task Refund_part_of_a_payment_once_under_its_reference()
    {
        var panel = new Panel();
        var paymentId = await panel.PaidAsync("INV-1");
        var instruction = new RefundInstruction("INV-1", "R-1", 50000, 0);

        var first = await panel.Gateway.RefundAsync(instruction, default);
        // Starting the same refund again under reference R-1 answers the first refund as completed
        // instead of making another.
        var again = await panel.Gateway.StartRefundAsync(instruction, default);

        Assert.Equal(PaymentRefundResult.Completed(first), again);
        // The sandbox shows a payment only to the account that owns its page, so this listing uses
        // Panel.TestToken, under which the checkout was paid.
        var refunds = await new HttpClient(panel.Sandbox).SendAsync(new HttpRequestMessage(
            HttpMethod.Get, $"https://api.mercadopago.com/v1/payments/{paymentId}/refunds")
        {
            Headers = { { "Authorization", "Bearer " + Panel.TestToken } },
        });
        // A single refund of 500.00 (50000 minor units) proves the second call created none.
        Assert.Equal($$"""[{"id":{{first}},"status":"approved","amount":500.00}]""", await refunds.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Refund_still_in_process_is_answered_pending_under_its_reference()
    {
        var inProcess = new RefundsInProcess();
        var panel = new Panel(inProcess);
        // The forwarding handler needs the sandbox, which exists only once the panel is built. It
        // is wired here, before PaidAsync sends the first request.
        inProcess.InnerHandler = panel.Sandbox;
        await panel.PaidAsync("INV-1");

        var started = await panel.Gateway.StartRefundAsync(new RefundInstruction("INV-1", "R-1", 50000, 0), default);

        Assert.Equal(PaymentRefundState.Pending, started.State);
        Assert.NotEmpty(started.GatewayReference);
    }

    [Fact]
    public async Task Read_a_refunds_state_by_its_reference()
    {
        var panel = new Panel();
        await panel.PaidAsync("INV-1");
        var instruction = new RefundInstruction("INV-1", "R-1", 50000, 0);
        var reference = await panel.Gateway.RefundAsync(instruction, default);

        var state = await panel.Gateway.GetRefundStateAsync(instruction, reference, default);

        Assert.Equal(PaymentRefundResult.Completed(reference), state);
        // Sandbox ids start above 1000000, so 999 names no refund and the read fails.
        await Assert.ThrowsAsync<MercadoPagoApiException>(() => panel.Gateway.GetRefundStateAsync(instruction, "999", default));
    }

    [Theory]
    [InlineData(null, "032")]
    [InlineData("brl", "986")]
    public void Report_the_currency_as_its_numeric_code(string? saved, string numeric)
    {
        // No saved currency falls back to ARS (032); a lowercase brl is accepted and reported as
        // 986.
        var panel = new Panel { ["currency"] = saved };

        Assert.Equal(numeric, panel.Gateway.CurrencyCode);
    }
}
