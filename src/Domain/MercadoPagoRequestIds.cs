namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Idempotency keys for the refund call
/// <c>POST /v1/payments/{id}/refunds</c>, sent as its
/// <c>X-Idempotency-Key</c>.
/// </summary>
internal static class MercadoPagoRequestIds
{
    /// <summary>
    /// The longest refund id this scheme accepts.
    /// </summary>
    public const int MaxRefundIdLength = 64;

    /// <summary>
    /// A character outside the visible ASCII range, so the three fields cannot
    /// run together whatever a refund id contains.
    /// </summary>
    private const char FieldSeparator = '\n';

    /// <summary>
    /// The first and last visible ASCII characters, which is why a separated
    /// refund id cannot reproduce a field separator.
    /// </summary>
    private const char FirstVisibleAscii = '!';

    private const char LastVisibleAscii = '~';

    /// <summary>
    /// The id for one refund of one payment, keyed on the payment, the refund
    /// id, and the amount.
    /// </summary>
    /// <remarks>
    /// The same payment, refund id and amount always give the same key, so a
    /// retried request is a replay; a different amount gives a different key.
    /// </remarks>
    /// <exception cref="ArgumentException">
    /// The refund id is outside this scheme's limits.
    /// </exception>
    public static string ForRefund(string paymentId, string refundId, long amountMinor)
    {
        // Checked before hashing, so an out-of-limit id throws instead of producing a key.
        EnsureRefundId(refundId);

        // Invariant culture keeps the key independent of the thread's culture, so 1500 always
        // renders as "1500".
        var amount = amountMinor.ToString(CultureInfo.InvariantCulture);

        // A refund id holds only '!' to '~', never the newline, so it cannot run into the amount
        // field. For example, "123", "r-1" and 1500 join as "123\nr-1\n1500".
        return Digest(string.Join(FieldSeparator, paymentId, refundId, amount));
    }

    /// <summary>
    /// Holds a refund id to the limits this scheme documents, so an
    /// administrator sees a clear reason for a refund rather than a vendor
    /// rejection.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// The id is empty, longer than <see cref="MaxRefundIdLength"/>, or contains
    /// anything outside the visible ASCII range.
    /// </exception>
    public static void EnsureRefundId(string refundId)
    {
        // The range '!' to '~' excludes the space and every control character, so a single space
        // in an id is enough to throw.
        if (string.IsNullOrEmpty(refundId)
            || refundId.Length > MaxRefundIdLength
            || !refundId.All(c => c is >= FirstVisibleAscii and <= LastVisibleAscii))
        {
            throw new ArgumentException(
                $"The refund id must be 1 to {MaxRefundIdLength} visible ASCII characters.",
                nameof(refundId));
        }
    }

    /// <summary>
    /// SHA-256 of the text, as 43 characters of unpadded base-64url.
    /// </summary>
    private static string Digest(string text) => Convert
        .ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)))
        .TrimEnd('=')
        .Replace('+', '-')
        .Replace('/', '_');
}
