/*
 * Pairs a currency's alpha code with its numeric ISO-4217 code.
 */
namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal sealed record MercadoPagoCurrency(string Alpha, string Numeric);
