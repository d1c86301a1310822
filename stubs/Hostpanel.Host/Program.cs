// Stands in for the hosting panel: loads the plug-in, reads one command a line from standard input,
// calls the gateway as the panel would, and delivers the Mercado Pago stand-in's notifications to it.
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using MercadoPago.Sandbox;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.MercadoPago.Application;

var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddCommandLine(args)
    .Build();
using var logging = LoggerFactory.Create(builder => builder
    .AddSimpleConsole(options => options.SingleLine = true)
    .AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));

MercadoPagoPaymentGateway gateway = null!;
var host = new ExampleHost(() => gateway);
var sandbox = new MercadoPagoSandbox(
    configuration.GetSection("Sandbox:Accounts").GetChildren().Select(account => new MercadoPagoSandboxAccount(
        account["AccessToken"]!, string.Equals(account["IsTestUser"], "true", StringComparison.OrdinalIgnoreCase), account["WebhookSecret"])),
    TimeProvider.System,
    host.Deliver);
gateway = new MercadoPagoPaymentGateway(
    configuration, logging.CreateLogger<MercadoPagoPaymentGateway>(), new SandboxClients(sandbox));

while (Console.ReadLine() is { } line)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;

    var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
    var parts = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        Console.WriteLine(words[0] switch
        {
            "pay" => await gateway.CreatePaymentAsync(Json<PaymentInstruction>(rest), default),
            "status" => await gateway.GetStatusAsync(rest, default),
            "cancel" => await gateway.CancelPaymentAsync(rest, default),
            "currency" => gateway.CurrencyCode,
            "refund" => "refund " + await gateway.RefundAsync(Json<RefundInstruction>(rest), default),
            "refund-state" => await gateway.GetRefundStateAsync(
                Json<RefundInstruction>(rest.Split(' ', 2)[^1]), parts[0], default),
            "buyer-pays" => "payment " + sandbox.Checkout(
                (string)(sandbox.NewestPreference(parts[0])
                    ?? throw new InvalidOperationException($"The order '{parts[0]}' has no checkout page."))["id"]!,
                parts[1], parts.ElementAtOrDefault(2)),
            "chargeback" => Chargeback(rest),
            _ => $"unknown command '{words[0]}'; see the README for the list",
        });
    }
    catch (Exception failure)
    {
        // A panel logs a failed call and goes on.
        Console.WriteLine($"{failure.GetType().Name}: {failure.Message}");
    }
}

string Chargeback(string paymentId)
{
    sandbox.Chargeback(paymentId);
    return "charged back " + paymentId;
}

static T Json<T>(string text) =>
    JsonSerializer.Deserialize<T>(text, JsonSerializerOptions.Web) ?? throw new JsonException("No JSON object given.");

/// <summary>The panel's services as the plug-in sees them: it may ask for an order to be read again.</summary>
internal sealed class ExampleHost(Func<MercadoPagoPaymentGateway> gateway) : IPluginHostPaymentApi
{
    public async Task RequestOrderReadAsync(string orderReference, CancellationToken ct) =>
        Console.WriteLine($"re-read {orderReference}: {await gateway().GetStatusAsync(orderReference, ct)}");

    /// <summary>Routes a notification to the plug-in's webhook endpoint, as the panel's web server would.</summary>
    public void Deliver(MercadoPagoNotification notification)
    {
        var call = new PluginCall(
            notification.Query.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<string>)[pair.Value]),
            notification.Headers.ToDictionary(
                pair => pair.Key, pair => (IReadOnlyList<string>)[pair.Value], StringComparer.OrdinalIgnoreCase),
            this);
        var reply = gateway().HandleAsync(call, default).GetAwaiter().GetResult();
        Console.WriteLine($"notification to {notification.Url}: {reply.Status}");
    }
}

/// <summary>Hands the plug-in clients whose calls go to the Mercado Pago stand-in.</summary>
internal sealed class SandboxClients(HttpMessageHandler handler) : IHttpClientFactory
{
    public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
}
