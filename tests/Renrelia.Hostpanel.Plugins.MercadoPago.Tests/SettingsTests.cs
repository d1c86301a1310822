/*
 * Each row saves one or more bad settings, expects the checkout to fail naming that setting, and
 * expects no preference to reach the sandbox.
 */
namespace Renrelia.Hostpanel.Plugins.MercadoPago.Tests;

/// <summary>A saved setting the gateway cannot act on stops the call, naming the setting.</summary>
public sealed class SettingsTests
{
    [Theory]
    [InlineData("mode=demo", "'mode'")]
    [InlineData("mode=live;live_access_token=TEST-4444", "'live_access_token'")]
    [InlineData("live_access_token=TEST-1111-seller", "'live_access_token'")]
    [InlineData("mode=live;live_access_token=APP_USR-3333-test-user", "'live_access_token'")]
    [InlineData("checkout_lifetime_hours=721", "'checkout_lifetime_hours'")]
    [InlineData("max_installments=6;default_installments=12", "'default_installments'")]
    [InlineData("excluded_payment_methods=visa,,master", "'excluded_payment_methods'")]
    [InlineData("statement_descriptor=HOSTING PANEL LTDA", "'statement_descriptor'")]
    [InlineData("binary_mode=yes", "'binary_mode'")]
    public async Task A_bad_setting_starts_no_checkout(string saved, string named)
    {
        var panel = new Panel();
        foreach (var setting in saved.Split(';'))
        {
            // Each entry splits at its first '=' into a name and a value, so a value may itself
            // contain '='.
            panel[setting.Split('=')[0]] = setting.Split('=', 2)[1];
        }

        var refused = await Assert.ThrowsAsync<InvalidOperationException>(
            () => panel.Gateway.CreatePaymentAsync(Panel.Order("INV-1"), default));

        Assert.Contains(named, refused.Message);
        // The refusal comes before any preference is posted.
        Assert.Null(panel.Sandbox.NewestPreference("INV-1"));
    }
}
