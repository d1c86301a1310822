namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

using System.Linq;

/// <summary>
/// The list of payment-method ids an intent admits, validated where it is read
/// rather than where it is stored.
/// </summary>
/// <remarks>
/// <para>
/// The ids are configuration, not code. They are checked here, where they
/// become data sent to Mercado Pago, so a malformed list fails on the first
/// payment attempt rather than arriving as a rejection from the vendor.
/// </para>
/// <para>
/// A vendor id is a short lower-snake identifier. Holding to the shape does not
/// make an id valid for any particular country, but it keeps a mistyped field
/// out of an otherwise valid preference.
/// </para>
/// </remarks>
internal static class MercadoPagoPaymentMethodIds
{
    /// <summary>
    /// How many ids an intent may carry.
    /// </summary>
    public const int MaxIds = 30;

    /// <summary>The longest id accepted.</summary>
    public const int MaxIdLength = 40;

    /// <summary>The separator between the ids, which arrive as one string.</summary>
    public const char Separator = ',';

    /// <remarks>
    /// Vendor ids are lower snake with no other punctuation.
    /// </remarks>
    private const char IdPunctuation = '_';

    /// <summary>
    /// Reads the raw list into its ids.
    /// </summary>
    /// <param name="raw">The configured list, possibly empty or whitespace.</param>
    /// <param name="ids">The valid ids, in the order given; empty on failure.</param>
    /// <returns>False when the list is malformed or over its limits.</returns>
    /// <remarks>
    /// Duplicates are rejected rather than collapsed, so the fault is not
    /// hidden from the administrator.
    /// </remarks>
    public static bool TryParse(string? raw, out IReadOnlyList<string> ids)
    {
        // Set before any return, so the caller gets an empty list both on failure and for a blank
        // list, never a partial one.
        ids = Array.Empty<string>();

        // An unset or blank list is not malformed. It succeeds with no ids.
        if (string.IsNullOrWhiteSpace(raw))
            return true;

        // Entries are trimmed but empty ones are kept. So " a_b , c1 " gives two ids, while
        // "a_b,,c1" or a trailing comma leaves an empty entry that IsId rejects.
        string[] parsed = raw.Split(Separator, StringSplitOptions.TrimEntries);

        // Thirty-one ids fail on count alone, and "ab,ab" fails on the ordinal duplicate check.
        if (parsed.Length > MaxIds
            || !parsed.All(IsId)
            || parsed.Distinct(StringComparer.Ordinal).Count() != parsed.Length)
        {
            return false;
        }

        ids = parsed;
        return true;
    }

    /// <summary>
    /// Whether one id has the shape a vendor id has.
    /// </summary>
    private static bool IsId(string id) => id.Length is > 0 and <= MaxIdLength
        && id.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == IdPunctuation);
}
