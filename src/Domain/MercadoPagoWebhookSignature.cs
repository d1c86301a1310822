using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// Checks an <c>x-signature</c> header against a notification Mercado Pago announced.
/// </summary>
internal static class MercadoPagoWebhookSignature
{
    private const string TimestampKey = "ts";
    private const string SignatureKey = "v1";
    private const char PartSeparator = ',';
    private const char KeyValueSeparator = '=';

    /// <summary>
    /// Whether <paramref name="signatureHeader" /> signs the manifest of a delivery built
    /// from <paramref name="dataId" /> and <paramref name="requestId" />, under
    /// <paramref name="secret" />. The comparison runs over the signature's decoded bytes, in
    /// constant time.
    /// </summary>
    public static bool IsValid(string secret, string signatureHeader, string requestId, string dataId)
    {
        // A blank secret is refused outright rather than used as a hash key.
        if (string.IsNullOrWhiteSpace(secret) || !TryRead(signatureHeader, out var timestamp, out var signatureHex))
            return false;

        byte[] claimed;
        try
        {
            // Accepts either hex case; an odd length or a non-hex character throws and is treated
            // as a bad signature.
            claimed = Convert.FromHexString(signatureHex);
        }
        catch (FormatException)
        {
            return false;
        }

        var hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret),
            Encoding.UTF8.GetBytes(Manifest(dataId, requestId, timestamp)));
        // FixedTimeEquals returns false when lengths differ, so a claim that is not 32 bytes fails
        // without a separate check.
        return CryptographicOperations.FixedTimeEquals(hash, claimed);
    }

    /// <summary>
    /// An absent id or request id drops its whole part; ts is always last. For example, "ABC123",
    /// "r1" and "100" give "id:abc123;request-id:r1;ts:100;".
    /// </summary>
    private static string Manifest(string dataId, string requestId, string timestamp)
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(dataId))
        {
            // Only a purely ASCII alphanumeric id is lower-cased; any other id is hashed exactly
            // as received.
            var id = dataId.All(char.IsAsciiLetterOrDigit) ? dataId.ToLowerInvariant() : dataId;
            sb.Append("id:").Append(id).Append(';');
        }

        if (!string.IsNullOrEmpty(requestId)) sb.Append("request-id:").Append(requestId).Append(';');

        return sb.Append("ts:").Append(timestamp).Append(';').ToString();
    }

    private static bool TryRead(string header, out string timestamp, out string signature)
    {
        // Outs are set to empty up front, so a failed read never hands back null.
        timestamp = string.Empty;
        signature = string.Empty;
        if (string.IsNullOrWhiteSpace(header)) return false;

        string ts = null, v1 = null;
        foreach (var part in header.Split(PartSeparator))
        {
            var separator = part.IndexOf(KeyValueSeparator);
            // Skips parts with no '=' and parts with an empty key.
            if (separator <= 0) continue;

            // Trimming lets spaces follow commas; keys still match case-sensitively, and unknown
            // keys are ignored.
            var key = part[..separator].Trim();
            var value = part[(separator + 1)..].Trim();
            if (key == TimestampKey)
            {
                // A repeated claim is ambiguous about which one is meant, so it proves nothing.
                if (ts is not null) return false;
                ts = value;
            }
            else if (key == SignatureKey)
            {
                if (v1 is not null) return false;
                v1 = value;
            }
        }

        // Both values must be present and non-empty; "ts=" alone does not count.
        if (string.IsNullOrEmpty(ts) || string.IsNullOrEmpty(v1)) return false;

        timestamp = ts;
        signature = v1;
        return true;
    }
}
