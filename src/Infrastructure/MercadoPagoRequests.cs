/*
 * Builds the JSON bodies that create a checkout preference, end one and request a refund, all
 * serialized with the shared MercadoPagoJson.Options. CreatePreference turns a PaymentInstruction
 * into priced items, return addresses, a creation time and expiry, optional payment-method limits
 * and an optional payer. Private helpers map each part to its wire record and return null for
 * parts that have nothing to send. Every timestamp goes through Format, so all of them share one
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure;

/// <summary>
/// Serializes what Mercado Pago expects to receive.
/// </summary>
internal static class MercadoPagoRequests
{
    /// <summary>
    /// Only an approved payment sends the customer back on its own.
    /// </summary>
    private const string AutoReturnApproved = "approved";

    /// <summary>
    /// Three fractional digits and an offset.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";

    public static string CreatePreference(
        PaymentInstruction instruction,
        MercadoPagoCurrency currency,
        DateTimeOffset createdAt,
        MercadoPagoCheckoutSettings checkout,
        string? notificationUrl = null)
    {
        // Each unit amount is converted from minor units for the given currency, and every item
        // carries the same currency code.
        var items = MercadoPagoItems
            .From(instruction)
            .Select(item => new MercadoPagoItemWire(
                item.Title,
                item.Quantity,
                currency.Alpha,
                MercadoPagoAmounts.ToDecimal(item.UnitAmountMinor, currency)))
            .ToList();

        // The success, pending and failure addresses are all the same ReturnUrl. The expiry comes
        // from checkout.ExpiryOf with the creation time and the due date. Binary mode is sent as
        // true or null, never false.
        return JsonSerializer.Serialize(
            new MercadoPagoNewPreferenceWire(
                items,
                instruction.OrderNumber,
                new MercadoPagoBackUrlsWire(
                    instruction.ReturnUrl,
                    instruction.ReturnUrl,
                    instruction.ReturnUrl),
                AutoReturnApproved,
                true,
                Format(createdAt),
                Format(checkout.ExpiryOf(createdAt, instruction.DueAt)),
                PaymentMethodsOf(checkout),
                checkout.StatementDescriptor,
                checkout.BinaryMode ? true : null,
                PayerOf(MercadoPagoPayer.From(instruction)),
                notificationUrl),
            MercadoPagoJson.Options);
    }

    /// <summary>
    /// Serializes a true flag together with endsAt in the shared timestamp pattern.
    /// </summary>
    public static string EndPreference(DateTimeOffset endsAt) =>
        JsonSerializer.Serialize(
            new MercadoPagoPreferenceExpiryWire(true, Format(endsAt)),
            MercadoPagoJson.Options);

    /// <summary>
    /// amountMinor is converted by MercadoPagoAmounts.ToDecimal, the same way item prices are.
    /// </summary>
    public static string Refund(MercadoPagoCurrency currency, long amountMinor) =>
        JsonSerializer.Serialize(
            new MercadoPagoNewRefundWire(MercadoPagoAmounts.ToDecimal(amountMinor, currency)),
            MercadoPagoJson.Options);

    private static MercadoPagoPayerWire? PayerOf(MercadoPagoPayer? payer)
    {
        // With no payer there is no payer object, and a payer without identification still carries
        // email and name.
        if (payer is null)
        {
            return null;
        }

        // The type goes through IdentificationTypeName, which throws for anything but Cpf.
        var identification = payer.Identification is { } held
            ? new MercadoPagoIdentificationWire(IdentificationTypeName(held.Type), held.Number)
            : null;

        return new MercadoPagoPayerWire(payer.Email, payer.Name, identification);
    }

    /// <summary>
    /// What Mercado Pago names a payer's document.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="type"/> is not a <c>CPF</c>.
    /// </exception>
    private static string IdentificationTypeName(
        MercadoPagoIdentificationType type) => type switch
        {
            MercadoPagoIdentificationType.Cpf => "CPF",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Not a payer identification type.")
        };

    private static MercadoPagoPaymentMethodsWire? PaymentMethodsOf(MercadoPagoCheckoutSettings checkout)
    {
        // The whole payment-methods block is dropped when no exclusion and no installment limit is
        // set. Otherwise, IdsOf turns any empty list inside it into null.
        var hasNothingToSay = checkout.ExcludedPaymentTypes.Count == 0
            && checkout.ExcludedPaymentMethods.Count == 0
            && checkout.MaxInstallments is null
            && checkout.DefaultInstallments is null;

        return hasNothingToSay
            ? null
            : new MercadoPagoPaymentMethodsWire(
                IdsOf(checkout.ExcludedPaymentMethods),
                IdsOf(checkout.ExcludedPaymentTypes),
                checkout.MaxInstallments,
                checkout.DefaultInstallments);
    }

    /// <summary>
    /// Returns null instead of an empty list, so an empty exclusion list is treated like an absent
    /// one.
    /// </summary>
    private static List<MercadoPagoPaymentMethodIdWire>? IdsOf(IReadOnlyList<string> ids) =>
        ids.Count == 0
            ? null
            : ids.Select(id => new MercadoPagoPaymentMethodIdWire(id)).ToList();

    /// <summary>
    /// Invariant culture keeps digits and separators fixed whatever the server culture is. zzz
    /// writes the value's own offset, such as -03:00, without converting to UTC.
    /// </summary>
    private static string Format(DateTimeOffset moment) =>
        moment.ToString(DateFormat, CultureInfo.InvariantCulture);
}
