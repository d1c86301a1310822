/*
 * Starts checkouts through the gateway and reads back, from the sandbox, the preference that was
 * posted. This checks how lines, payer, saved settings and the due date shape it, and that a
 * checkout address off Mercado Pago's domains is refused.
 */
using System.Net;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Exceptions;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Tests;

/// <summary>What a checkout's preference carries, and which answers a checkout refuses.</summary>
public sealed class CheckoutTests
{
    [Fact]
    public async Task Lines_that_do_not_add_up_become_one_item_for_the_whole_amount()
    {
        var panel = new Panel();

        // Amounts are in minor units. The line sums to 90000 against an order of 100000, so the
        // preference carries one item: Hosting, quantity 1, unit_price 1000.00.
        await panel.Gateway.CreatePaymentAsync(
            Panel.Order("INV-1", 100000, new PaymentInstructionLine("VPS plan", 1, 90000)), default);

        Assert.Equal("""[{"title":"Hosting","quantity":1,"currency_id":"ARS","unit_price":1000.00}]""",
            panel.Sandbox.NewestPreference("INV-1")!["items"]!.ToJsonString());
    }

    [Theory]
    [InlineData(" br ", "11122233344")]
    [InlineData("AR", null)]
    public async Task The_payer_carries_a_CPF_only_for_a_Brazilian_billing_address(string country, string? cpf)
    {
        var panel = new Panel();

        // " br " still counts as Brazil, so the country is trimmed and matched ignoring case. The
        // CPF is sent as digits only; an AR address sends no identification.
        await panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1") with
        {
            PayerEmail = "buyer@example.com", BillingCountry = country, ClientTaxId = "111.222.333-44",
        }, default);

        var payer = panel.Sandbox.NewestPreference("INV-1")!["payer"]!;
        Assert.Equal("buyer@example.com", (string?)payer["email"]);
        Assert.Equal(cpf, (string?)payer["identification"]?["number"]);
    }

    [Fact]
    public async Task The_saved_checkout_settings_shape_the_preference()
    {
        var panel = new Panel
        {
            ["excluded_payment_types"] = "ticket,atm",
            ["max_installments"] = "6",
            ["default_installments"] = "3",
            ["statement_descriptor"] = "HOSTING",
            ["binary_mode"] = "TRUE",
            ["expire_at_due_date"] = "true",
        };
        var due = panel.Time.GetUtcNow().AddDays(3);

        await panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1") with { DueAt = due }, default);

        var preference = panel.Sandbox.NewestPreference("INV-1")!;
        // The comma list becomes id objects, max_installments is sent as installments, and
        // binary_mode accepts TRUE in capitals.
        Assert.Equal("""{"excluded_payment_types":[{"id":"ticket"},{"id":"atm"}],"installments":6,"default_installments":3}""",
            preference["payment_methods"]!.ToJsonString());
        Assert.Equal("HOSTING", (string?)preference["statement_descriptor"]);
        Assert.True((bool?)preference["binary_mode"]);
        // With expire_at_due_date on, the page's end is the order's due time, three days ahead
        // here.
        Assert.Equal(due, DateTimeOffset.Parse((string)preference["expiration_date_to"]!));
    }

    [Fact]
    public async Task A_checkout_address_off_Mercado_Pagos_domains_is_refused()
    {
        // The canned init_point lies on mercadopago.com.example, which only begins like Mercado
        // Pago's domain.
        var panel = new Panel(new Answering(HttpStatusCode.Created,
            """{"id":"p-1","init_point":"https://mercadopago.com.example/checkout?pref_id=p-1"}"""));

        var refused = await Assert.ThrowsAsync<MercadoPagoApiException>(
            () => panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1"), default));

        Assert.Equal(MercadoPagoFailureKind.UnexpectedAnswer, refused.Kind);
    }
}
