namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// The names a failure is reported under when it reaches an order's audit trail or one of the plugin's own
/// logs, in place of a hand-written literal that would drift from the others the day one of them was renamed.
/// </summary>
internal static class MercadoPagoOperations
{
    /// <summary>
    /// These texts appear in audit trails and logs. Changing one splits entries about the same call
    /// across two names.
    /// </summary>
    public const string CreatePreference = "create preference";
    public const string EndPreference = "end preference";
    public const string SearchPreferences = "search preferences";
    public const string SearchPayments = "search payments";
    public const string GetPayment = "get payment";
    public const string ReadAccount = "read account";
    public const string CreateRefund = "create refund";
    public const string ListRefunds = "list refunds";
}
