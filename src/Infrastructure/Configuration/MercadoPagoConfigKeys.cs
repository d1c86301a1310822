namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Configuration;

/// <summary>
/// The names <c>plugin.json</c> gives to this profile's settings, shared by the reader and Test connection so
/// that neither can drift from the manifest on its own.
/// </summary>
internal static class MercadoPagoConfigKeys
{
    /// <summary>
    /// Each value must equal its setting's name in plugin.json character for character. A name
    /// changed here but not in the manifest leaves that setting unread by both the reader and Test
    /// connection.
    /// </summary>
    public const string Mode = "mode";
    public const string TestAccessToken = "test_access_token";
    public const string LiveAccessToken = "live_access_token";
    public const string Currency = "currency";
    public const string CheckoutLifetimeHours = "checkout_lifetime_hours";
    public const string ExpiryGraceMinutes = "expiry_grace_minutes";
    public const string ExcludedPaymentTypes = "excluded_payment_types";
    public const string ExcludedPaymentMethods = "excluded_payment_methods";
    public const string MaxInstallments = "max_installments";
    public const string DefaultInstallments = "default_installments";
    public const string StatementDescriptor = "statement_descriptor";
    public const string BinaryMode = "binary_mode";
    public const string ExpireAtDueDate = "expire_at_due_date";
    public const string WebhookSecret = "webhook_secret";
}
