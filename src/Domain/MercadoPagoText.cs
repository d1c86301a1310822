namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// The small helpers shared by the charge flow and the refund flow: bounding a value someone
/// else wrote, and reading an identifier the URL was built with.
/// </summary>
internal static class MercadoPagoText
{
    /// <summary>
    /// The longest identifier accepted by <see cref="AsIdentifier(string)" />: 64 characters.
    /// </summary>
    public const int MaxIdentifierLength = 64;

    /// <summary>
    /// The punctuation allowed between the words of those identifiers. Kept apart
    /// from <see cref="char.IsAsciiLetterOrDigit(char)" /> so a non-ASCII letter is no more acceptable than a slash.
    /// </summary>
    private const string IdentifierPunctuation = "_-";

    /// <summary>
    /// Limits a free-text value to a service's character cap, never splitting a surrogate
    /// pair at the edge.
    /// </summary>
    public static string Limit(string text, int maxLength)
    {
        // A cap of zero or less throws before the text is read; the text itself must not be null.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxLength);

        if (text.Length <= maxLength) return text;

        // Cutting right after a high surrogate would leave half a pair, so the whole pair is
        // dropped: with a cap of 5 and a high surrogate at index 4, only 4 characters are kept.
        var end = char.IsHighSurrogate(text[maxLength - 1]) ? maxLength - 1 : maxLength;
        return text[..end];
    }

    /// <summary>Reads a path argument the reference scheme produced, or <c>null</c> for one it did not.</summary>
    public static string AsIdentifier(string text) => string.IsNullOrEmpty(text) ||
                                                       text.Length > MaxIdentifierLength ||
                                                       !text.All(c =>
                                                           char.IsAsciiLetterOrDigit(c) ||
                                                           IdentifierPunctuation.Contains(c))
        ? null
        : text;
}
