// Stands in for the hosting panel's SDK: its conversions between minor units and decimal text.
using System.Globalization;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>Converts the panel's whole minor units to decimal text and back, by each currency's decimals.</summary>
public static class PluginMoney
{
    /// <summary>Decimal places by ISO 4217 numeric code.</summary>
    private static readonly Dictionary<string, int> Decimals = new(StringComparer.Ordinal)
    {
        ["032"] = 2,
        ["986"] = 2,
        ["152"] = 0,
        ["170"] = 2,
        ["484"] = 2,
        ["604"] = 2,
        ["858"] = 2,
    };

    /// <summary>For example 20000 in "032" gives "200.00".</summary>
    public static string ToDecimalText(long amountMinor, string numericCurrency)
    {
        var places = DecimalsOf(numericCurrency);
        return (amountMinor / Scale(places)).ToString("F" + places, CultureInfo.InvariantCulture);
    }

    /// <summary>For example "200.5" in "032" gives 20050.</summary>
    /// <exception cref="FormatException">The text is not plain decimal text, or is finer than the currency's decimals.</exception>
    /// <exception cref="OverflowException">The amount does not fit a long.</exception>
    public static long ToMinorUnits(string decimalText, string numericCurrency)
    {
        var places = DecimalsOf(numericCurrency);
        if (!IsPlain(decimalText))
            throw new FormatException($"'{decimalText}' is not plain decimal text.");

        var minor = decimal.Parse(decimalText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture) * Scale(places);
        if (minor != decimal.Truncate(minor))
            throw new FormatException($"'{decimalText}' is finer than the currency's {places} decimals.");

        return decimal.ToInt64(minor);
    }

    private static int DecimalsOf(string numericCurrency) =>
        Decimals.TryGetValue(numericCurrency, out var places)
            ? places
            : throw new ArgumentException($"'{numericCurrency}' is not a known ISO 4217 numeric code.", nameof(numericCurrency));

    private static decimal Scale(int places) => places == 0 ? 1m : 10m * Scale(places - 1);

    /// <summary>An optional minus, digits, and optionally a point followed by digits.</summary>
    private static bool IsPlain(string? text)
    {
        var digits = text is ['-', ..] ? text[1..] : text;
        var point = digits?.IndexOf('.') ?? -1;
        var whole = point < 0 ? digits : digits![..point];
        var fraction = point < 0 ? "0" : digits![(point + 1)..];
        return whole is { Length: > 0 } && fraction.Length > 0
            && whole.All(char.IsAsciiDigit) && fraction.All(char.IsAsciiDigit);
    }
}
