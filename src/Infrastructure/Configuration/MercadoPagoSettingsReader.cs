/*
 * Reads the admin's saved settings through a key-to-text lookup given at construction, trims them,
 * and turns them into the typed values the plugin acts on. Any value that is present but unusable
 * throws InvalidOperationException naming its key, while a blank value either falls back to a
 * default or becomes null, depending on the setting. Checkout gathers several private readers into
 * one MercadoPagoCheckoutSettings. The calls keep no cache and need no order, because each public
 * method reads through the lookup afresh.
 */
using System.Globalization;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Configuration;

/// <summary>
/// Turns the raw text the admin saved into the typed settings the plugin acts on, and refuses, loudly,
/// anything it cannot act on.
/// </summary>
/// <remarks>
/// A value that does not parse throws <see cref="InvalidOperationException" /> with a message that names
/// the setting.
/// </remarks>
internal sealed class MercadoPagoSettingsReader
{
    /// <summary>
    /// Returns the saved text for a key, or null when nothing was saved; this lookup is the only
    /// state the reader holds.
    /// </summary>
    private readonly Func<string, string?> _read;

    public MercadoPagoSettingsReader(Func<string, string?> read) => _read = read;

    private const string DefaultCurrency = "ARS";

    /// <summary>
    /// Compared against lowercased text, so "True" and "FALSE" are accepted too.
    /// </summary>
    private const string TrueText = "true";

    private const string FalseText = "false";

    /// <summary>The setting that holds the access token for the given mode.</summary>
    public static string AccessTokenKey(MercadoPagoMode mode) => mode switch
    {
        MercadoPagoMode.Test => MercadoPagoConfigKeys.TestAccessToken,
        MercadoPagoMode.Live => MercadoPagoConfigKeys.LiveAccessToken,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a Mercado Pago mode.")
    };

    /// <summary>The mode the plugin runs in; required.</summary>
    public MercadoPagoMode Mode() =>
        MercadoPagoModes.Parse(_read(MercadoPagoConfigKeys.Mode)?.Trim())
        ?? throw new InvalidOperationException("Mercado Pago: the 'mode' setting must be 'test' or 'live'.");

    /// <summary>The one currency the plugin charges in, <c>ARS</c> when none was saved.</summary>
    public MercadoPagoCurrency Currency()
    {
        var saved = _read(MercadoPagoConfigKeys.Currency);
        // A whitespace-only value counts as unsaved and falls back to ARS; any other value is
        // trimmed before the lookup.
        var code = string.IsNullOrWhiteSpace(saved) ? DefaultCurrency : saved.Trim();
        return MercadoPagoCurrencies.FromSetting(code)
            ?? throw new InvalidOperationException($"Mercado Pago: '{code}' is not a currency this plugin charges in.");
    }

    /// <summary>
    /// The access token for the given mode: required, shaped for that mode, and not the same token the
    /// other mode holds.
    /// </summary>
    public string AccessToken(MercadoPagoMode mode)
    {
        var key = AccessTokenKey(mode);
        // SavedAccessToken turns a blank or whitespace-only token into null, so that case is
        // reported as missing too.
        var token = SavedAccessToken(mode)
            ?? throw new InvalidOperationException($"Mercado Pago: '{key}' setting is required.");

        // Only the prefix and shape are checked here: live takes APP_USR- alone, test takes TEST-
        // or APP_USR-. Whether an APP_USR- account is real is a separate question that
        // MercadoPagoAccount answers.
        if (!MercadoPagoAccessTokens.Suits(mode, token))
            throw new InvalidOperationException(
                $"Mercado Pago: the '{key}' setting does not suit the 'mode' setting " +
                $"({MercadoPagoModes.NameOf(mode)}): an access token starts with {MercadoPagoAccessTokens.ProductionPrefix} " +
                $"(production, or a test seller account in test mode) or {MercadoPagoAccessTokens.TestPrefix} " +
                "(test credentials, test mode only).");

        // When the other mode has no token saved, other is null and the comparison is false, so
        // only a real duplicate throws. Both tokens are trimmed first, so the same token with
        // different padding still counts as a duplicate.
        var other = SavedAccessToken(MercadoPagoModes.Other(mode));
        if (string.Equals(token, other, StringComparison.Ordinal))
            throw new InvalidOperationException(
                "Mercado Pago: the 'test_access_token' and 'live_access_token' settings hold the same token, so test and live cannot be told apart.");

        return token;
    }

    /// <summary>How long past a payment's deadline a notification still counts.</summary>
    public TimeSpan ExpiryGrace() =>
        TimeSpan.FromMinutes(
            WholeNumber(MercadoPagoConfigKeys.ExpiryGraceMinutes, 0, MercadoPagoCheckoutSettings.MaxExpiryGraceMinutes)
            ?? MercadoPagoCheckoutSettings.DefaultExpiryGraceMinutes);

    /// <summary>How the plugin fills in the checkout preference.</summary>
    public MercadoPagoCheckoutSettings Checkout()
    {
        // A blank value gives the 168-hour default; 0 or 721 throws rather than being clamped.
        var lifetimeHours = WholeNumber(
                MercadoPagoConfigKeys.CheckoutLifetimeHours,
                MercadoPagoCheckoutSettings.MinLifetimeHours,
                MercadoPagoCheckoutSettings.MaxLifetimeHours)
            ?? MercadoPagoCheckoutSettings.DefaultLifetimeHours;
        // This setting and default_installments have no fallback: a blank value stays null and
        // leaves the choice to Mercado Pago or the buyer.
        var maxInstallments = WholeNumber(
            MercadoPagoConfigKeys.MaxInstallments,
            MercadoPagoCheckoutSettings.MinInstallments,
            MercadoPagoCheckoutSettings.MaxInstallmentsLimit);
        var defaultInstallments = WholeNumber(
            MercadoPagoConfigKeys.DefaultInstallments,
            MercadoPagoCheckoutSettings.MinInstallments,
            MercadoPagoCheckoutSettings.MaxInstallmentsLimit);

        // The check only applies when both are set: max 6 with a preset of 12 throws, while a
        // preset of 12 with no max passes.
        if (maxInstallments is { } max && defaultInstallments is { } preset && preset > max)
            throw new InvalidOperationException(
                "Mercado Pago: the 'default_installments' setting must not be more than the 'max_installments' setting.");

        // ExpiryGrace() reads its own key here, bounded 0 to 1440 minutes with a default of 60.
        return new MercadoPagoCheckoutSettings(
            TimeSpan.FromHours(lifetimeHours),
            ExpiryGrace(),
            IdList(MercadoPagoConfigKeys.ExcludedPaymentTypes),
            IdList(MercadoPagoConfigKeys.ExcludedPaymentMethods),
            maxInstallments,
            defaultInstallments,
            StatementDescriptor(),
            Switch(MercadoPagoConfigKeys.BinaryMode),
            Switch(MercadoPagoConfigKeys.ExpireAtDueDate));
    }

    /// <summary>The secret notifications are signed with, or null when none was saved.</summary>
    public string? WebhookSecret()
    {
        var secret = _read(MercadoPagoConfigKeys.WebhookSecret)?.Trim();
        // A whitespace-only secret is treated as no secret.
        return string.IsNullOrEmpty(secret) ? null : secret;
    }

    private string? SavedAccessToken(MercadoPagoMode mode)
    {
        var token = _read(AccessTokenKey(mode))?.Trim();
        return string.IsNullOrEmpty(token) ? null : token;
    }

    private int? WholeNumber(string key, int minimum, int maximum)
    {
        var text = _read(key)?.Trim();
        if (string.IsNullOrEmpty(text))
            return null;

        // NumberStyles.None rejects signs, separators and decimals, so "+5", "-1", "1,000" and
        // "2.0" all throw. So does a value too large for int, such as "99999999999", because
        // TryParse fails on it.
        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value) ||
            value < minimum || value > maximum)
            throw new InvalidOperationException(
                $"Mercado Pago: the '{key}' setting must be a whole number from {minimum} to {maximum}.");

        return value;
    }

    private IReadOnlyList<string> IdList(string key)
    {
        // The raw text, null included, goes untrimmed to the parser, which decides what counts as
        // valid.
        if (!MercadoPagoPaymentMethodIds.TryParse(_read(key), out var ids))
            throw new InvalidOperationException(
                $"Mercado Pago: the '{key}' setting must be a comma separated list of lower case ids, at most {MercadoPagoPaymentMethodIds.MaxIds}, each without repeats.");

        return ids;
    }

    private string? StatementDescriptor()
    {
        var text = _read(MercadoPagoConfigKeys.StatementDescriptor)?.Trim();
        if (string.IsNullOrEmpty(text))
            return null;

        // The length is counted in UTF-16 characters after trimming, so a 17-character value
        // throws.
        if (text.Length > MercadoPagoCheckoutSettings.MaxStatementDescriptorLength)
            throw new InvalidOperationException(
                $"Mercado Pago: the 'statement_descriptor' setting must be at most {MercadoPagoCheckoutSettings.MaxStatementDescriptorLength} characters.");

        return text;
    }

    private bool Switch(string key)
    {
        var text = _read(key)?.Trim();
        // An unsaved switch is off.
        if (string.IsNullOrEmpty(text))
            return false;

        // Any other word, such as "yes" or "1", throws instead of being read as off.
        return text.ToLowerInvariant() switch
        {
            TrueText => true,
            FalseText => false,
            _ => throw new InvalidOperationException(
                $"Mercado Pago: the '{key}' setting must be '{TrueText}' or '{FalseText}'.")
        };
    }
}
