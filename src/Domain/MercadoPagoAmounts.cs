using System.Globalization;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// Turns the host's minor-unit amounts into the decimal text Mercado Pago charges in, and the decimal
/// Mercado Pago reports back into minor units.
/// </summary>
/// <remarks>
/// Mercado Pago amounts are decimals («200.00», «0.01»). The host holds money as whole minor units
/// (centavos, øre, …): the UNIT varies per currency, so an amount must never be compared across
/// currencies as if it did not.
///
/// All of it delegates to «PluginMoney» for the text conversions. This class narrows that to the moves
/// the plugin needs: the charge amount, and PARSING a refund's decimal amount back into minor units.
/// </remarks>
internal static class MercadoPagoAmounts
{
    /// <summary>Renders the host's single-currency minor amount as the decimal text Mercado Pago expects.</summary>
    /// <param name="amountMinor">The balance due, in minor units. Already in the currency's decimals.</param>
    /// <param name="currency">The one currency the plugin runs in, so the right decimal places are used.</param>
    /// <returns>the decimal, e.g. «20000» minor «ARS» → «200.00».</returns>
    /// <remarks>
    /// Never asks the host to convert: these minor amounts are single currency by contract of this plugin,
    /// so «currency» here is the merchant's one currency, not a per-payment choice.
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown when <paramref name="amountMinor"/> is not positive — a charge is never zero.
    /// </exception>
    public static decimal ToDecimal(long amountMinor, MercadoPagoCurrency currency)
    {
        // Zero and negatives throw before PluginMoney is reached. The refund path, ToMinor,
        // instead returns null for a negative and accepts zero.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(amountMinor);
        // The text is read back with only AllowDecimalPoint under the invariant culture. A sign,
        // exponent or group separator would throw FormatException rather than be read under the
        // server's locale.
        return decimal.Parse(
            PluginMoney.ToDecimalText(amountMinor, currency.Numeric),
            NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Turns Mercado Pago's decimal back into the host's minor units, for posting a refund to the ledger.
    /// </summary>
    /// <param name="amount">The decimal Mercado Pago reports on a refund, or null.</param>
    /// <param name="currency">The currency it is reported in.</param>
    /// <returns>the minor-unit amount, or null when there is no amount, it is negative, or it cannot be converted.</returns>
    public static long? ToMinor(decimal? amount, MercadoPagoCurrency currency)
    {
        // Zero passes and becomes 0 minor units. Only a missing or negative amount is refused
        // here.
        if (amount is null || amount < 0)
            return null;

        // PluginMoney.ToMinorUnits requires exact decimal text (no exponent, no locale separators), so
        // render the CLR decimal InvariantCulture first.
        try
        {
            return PluginMoney.ToMinorUnits(
                amount.Value.ToString(CultureInfo.InvariantCulture),
                currency.Numeric);
        }

        // A value that is not a number, or finer than the currency's own decimals: refuse to guess rather
        // than post a wrong refund delta.
        catch (FormatException)
        {
            return null;
        }
        catch (OverflowException)
        {
            // An amount too large for long minor units also gives null. The caller cannot tell
            // this apart from unparseable text, and either way no refund delta is posted.
            return null;
        }
    }
}
