namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal static class MercadoPagoHosts
{
    /// <summary>
    /// Mercado Pago's domains. The client's browser is sent to <c>init_point</c>, so it is accepted
    /// only over HTTPS, without user info, on one of these domains or a subdomain of one.
    /// </summary>
    private static readonly string[] Domains =
    [
        "mercadopago.com",
        "mercadopago.com.ar",
        "mercadopago.com.br",
        "mercadopago.cl",
        "mercadopago.com.co",
        "mercadopago.com.mx",
        "mercadopago.com.pe",
        "mercadopago.com.uy",
    ];

    /// <summary>
    /// The leading dot stops a host such as xmercadopago.com from passing as a subdomain. Null,
    /// relative or http URLs, and URLs with user info, return false.
    /// </summary>
    public static bool IsCheckoutUrl([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && uri.Scheme == Uri.UriSchemeHttps
        && string.IsNullOrEmpty(uri.UserInfo)
        && Domains.Any(domain =>
            uri.Host.Equals(domain, StringComparison.OrdinalIgnoreCase)
            || uri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));
}
