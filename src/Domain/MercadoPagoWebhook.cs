namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>The path Mercado Pago announces its notifications to.</summary>
internal static class MercadoPagoWebhook
{
    /// <summary>
    /// Appended straight after the trimmed root, so it must keep its leading slash; changing it
    /// changes the address on new preferences.
    /// </summary>
    public const string Route = "/webhook";

    /// <summary>The notification topic for a payment.</summary>
    public const string PaymentType = "payment";

    /// <summary>The query parameter Mercado Pago names the notification topic with.</summary>
    public const string TypeQuery = "type";

    /// <summary>The query parameter Mercado Pago names an event's object with.</summary>
    public const string DataIdQuery = "data.id";

    /// <summary>The request header Mercado Pago signs a notification with.</summary>
    public const string SignatureHeader = "x-signature";

    /// <summary>The request header Mercado Pago names a delivery with.</summary>
    public const string RequestIdHeader = "x-request-id";

    /// <summary>
    /// Joins a panel's web root and the path above into the <c>notification_url</c> of a
    /// preference, or <c>null</c> when that root is not an absolute <c>https</c> address.
    /// </summary>
    public static string NotificationUrl(string callbackBaseUrl)
    {
        // A null or blank root fails TryCreate, and a plain http root is refused, giving null
        // either way.
        if (!Uri.TryCreate(callbackBaseUrl?.Trim(), UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps) return null;

        // AbsoluteUri gives a bare host a trailing slash, so trimming it keeps a root with or
        // without one from producing "//webhook".
        return uri.AbsoluteUri.TrimEnd('/') + Route;
    }
}
