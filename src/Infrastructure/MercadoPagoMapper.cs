/*
 * Converts deserialized wire DTOs into domain records. Ids and amounts go through MercadoPagoJson,
 * and status text goes through MercadoPagoText and MercadoPagoStatusWords.
 */
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure;

internal static class MercadoPagoMapper
{
    private const string TestUserTag = "test_user";

    /// <summary>
    /// Status is kept twice: as identifier text from AsIdentifier and as the value parsed by
    /// ReadPayment.
    /// </summary>
    public static MercadoPagoPayment ToDomain(MercadoPagoPaymentWire wire) => new(
        MercadoPagoJson.ReadId(wire.Id),
        MercadoPagoText.AsIdentifier(wire.Status),
        MercadoPagoStatusWords.ReadPayment(wire.Status),
        wire.ExternalReference,
        wire.CurrencyId,
        MercadoPagoJson.ReadDecimal(wire.TransactionAmount),
        MercadoPagoJson.ReadDecimal(wire.TransactionAmountRefunded),
        wire.LiveMode,
        MercadoPagoText.AsIdentifier(wire.StatusDetail));

    public static MercadoPagoPreference ToDomain(MercadoPagoPreferenceWire wire) => new(
        wire.Id,
        wire.InitPoint,
        wire.Expires,
        wire.ExpirationDateTo);

    public static MercadoPagoRefund ToDomain(MercadoPagoRefundWire wire) => new(
        MercadoPagoJson.ReadId(wire.Id),
        MercadoPagoStatusWords.ReadRefund(wire.Status),
        MercadoPagoJson.ReadDecimal(wire.Amount));

    /// <summary>
    /// The account is flagged as a test user only when its tags include test_user; missing tags
    /// give false.
    /// </summary>
    public static MercadoPagoAccount ToDomain(MercadoPagoAccountWire wire) => new(
        wire.Tags?.Contains(TestUserTag) ?? false);
}
