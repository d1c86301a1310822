using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;

/// <summary>
/// A payer's document, as Mercado Pago names it.
/// </summary>
/// <remarks>
/// <c>type</c> is the document's name, such as <c>"CPF"</c>; <c>number</c> is the payer's
/// document number.
/// </remarks>
internal sealed record MercadoPagoIdentificationWire(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("number")] string Number
);
