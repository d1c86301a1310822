namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

/// <summary>
/// Whether the plugin is working with test credentials or taking real money.
/// </summary>
internal enum MercadoPagoMode
{
    /// <summary>
    /// Starting at 1 keeps a default value from reading as Test.
    /// </summary>
    Test = 1,
    Live,
}
