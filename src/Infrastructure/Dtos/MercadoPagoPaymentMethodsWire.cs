/*
 * Maps the payment-method restrictions block to JSON with snake_case names. Every member is
 * nullable and left out of the output when null, so only the restrictions that are set get
 * serialized.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// Both exclusion lists use the same element record. An empty list is still written as an empty
/// array, while a null list is dropped from the JSON.
/// </summary>
internal sealed record MercadoPagoPaymentMethodsWire(
    [property: JsonPropertyName("excluded_payment_methods")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    IReadOnlyList<MercadoPagoPaymentMethodIdWire>? ExcludedPaymentMethods,
    [property: JsonPropertyName("excluded_payment_types")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    IReadOnlyList<MercadoPagoPaymentMethodIdWire>? ExcludedPaymentTypes,
    [property: JsonPropertyName("installments")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    int? Installments,
    [property: JsonPropertyName("default_installments")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    int? DefaultInstallments);
