/*
 * One checkout item: its title, whole quantity and unit amount.
 */
namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal sealed record MercadoPagoItem(string Title, int Quantity, long UnitAmountMinor);
