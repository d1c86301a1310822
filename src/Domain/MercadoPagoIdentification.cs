/*
 * A payer's identity document, given as its type and number.
 */
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal sealed record MercadoPagoIdentification(MercadoPagoIdentificationType Type, string Number);
