using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// Wire DTO for Mercado Pago's <c>POST /checkout/preferences</c> request body.
/// Field names use the API's snake-case JSON conventions via
/// <see cref="JsonPropertyNameAttribute"/>.
///
/// <para><see cref="ExpirationDateFrom"/> and <see cref="ExpirationDateTo"/> are ISO-8601
/// strings rather than <see cref="System.DateTimeOffset"/> values so the wire body
/// stays byte-stable across serializer versions.</para>
/// </summary>
internal sealed record MercadoPagoNewPreferenceWire(
    [property: JsonPropertyName("items")] IReadOnlyList<MercadoPagoItemWire> Items,
    [property: JsonPropertyName("external_reference")] string ExternalReference,
    [property: JsonPropertyName("back_urls")] MercadoPagoBackUrlsWire BackUrls,
    [property: JsonPropertyName("auto_return")] string AutoReturn,
    [property: JsonPropertyName("expires")] bool Expires,
    [property: JsonPropertyName("expiration_date_from")] string ExpirationDateFrom,
    [property: JsonPropertyName("expiration_date_to")] string ExpirationDateTo,
    [property: JsonPropertyName("payment_methods"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] MercadoPagoPaymentMethodsWire? PaymentMethods,
    [property: JsonPropertyName("statement_descriptor"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? StatementDescriptor,
    [property: JsonPropertyName("binary_mode"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? BinaryMode,
    [property: JsonPropertyName("payer"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] MercadoPagoPayerWire? Payer,
    [property: JsonPropertyName("notification_url"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? NotificationUrl);

/// <summary><c>{ "id": "..." }</c> envelope used by several Mercado Pago wire collections.</summary>
internal sealed record MercadoPagoPaymentMethodIdWire(
    [property: JsonPropertyName("id")] string Id);

/// <summary>Optional <c>payer</c> object — used to seed name, email and identification on the hosted form.</summary>
internal sealed record MercadoPagoPayerWire(
    [property: JsonPropertyName("email"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Email,
    [property: JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Name,
    [property: JsonPropertyName("identification"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] MercadoPagoIdentificationWire? Identification);
