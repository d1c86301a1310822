// Stands in for Mercado Pago's API: answers, in process, the calls the plug-in's client sends to
// https://api.mercadopago.com, and plays the buyer's side of its checkout pages.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace MercadoPago.Sandbox;

/// <summary>A seller's account: its access token, whether it is a test user, and its application's webhook secret.</summary>
public sealed record MercadoPagoSandboxAccount(string AccessToken, bool IsTestUser, string? WebhookSecret);

/// <summary>A signed notification, as Mercado Pago would deliver it to a page's <c>notification_url</c>.</summary>
public sealed record MercadoPagoNotification(
    string Url,
    IReadOnlyDictionary<string, string> Query,
    IReadOnlyDictionary<string, string> Headers);

/// <summary>
/// Holds preferences, payments and refunds in memory, each account seeing only its own. No payment exists
/// until a buyer pays through <see cref="Checkout"/>.
/// </summary>
public sealed class MercadoPagoSandbox : HttpMessageHandler
{
    /// <summary>
    /// Only limit is read from a search's query: any offset, sort or criteria the client sends is
    /// ignored. The payments search therefore always answers with the first matches and offset 0,
    /// where Mercado Pago's API skips the first offset matches.
    /// </summary>
    private const string ApiHost = "api.mercadopago.com";
    private const string ProductionPrefix = "APP_USR-";

    private readonly Dictionary<string, MercadoPagoSandboxAccount> _accounts;
    private readonly TimeProvider _time;
    private readonly Action<MercadoPagoNotification> _notify;
    private readonly List<Page> _pages = [];
    private readonly List<Payment> _payments = [];
    private long _lastId = 1_000_000;

    public MercadoPagoSandbox(
        IEnumerable<MercadoPagoSandboxAccount> accounts, TimeProvider time, Action<MercadoPagoNotification>? notify = null)
    {
        _accounts = accounts.ToDictionary(account => account.AccessToken, StringComparer.Ordinal);
        _time = time;
        _notify = notify ?? (_ => { });
    }

    /// <summary>What was posted for the order's newest checkout page, with its id, or null when it has none.</summary>
    public JsonObject? NewestPreference(string externalReference) =>
        _pages.LastOrDefault(page => (string?)page.Body["external_reference"] == externalReference)?.Body.DeepClone().AsObject();

    /// <summary>A buyer pays on the page: answers the new payment's id.</summary>
    /// <exception cref="InvalidOperationException">The page is unknown or has expired.</exception>
    public string Checkout(string preferenceId, string status, string? statusDetail = null)
    {
        var page = _pages.FirstOrDefault(p => p.Id == preferenceId)
            ?? throw new InvalidOperationException($"No checkout page '{preferenceId}'.");
        if (page.Body["expires"]?.GetValue<bool>() == true
            && page.Body["expiration_date_to"] is { } to
            && DateTimeOffset.Parse(to.GetValue<string>(), CultureInfo.InvariantCulture) <= _time.GetUtcNow())
        {
            throw new InvalidOperationException($"The checkout page '{preferenceId}' has expired.");
        }

        var items = page.Body["items"]!.AsArray();
        var payment = new Payment(NextId(), page, (string)page.Body["external_reference"]!, (string)items[0]!["currency_id"]!,
            items.Sum(item => item!["quantity"]!.GetValue<decimal>() * item["unit_price"]!.GetValue<decimal>()),
            page.Owner.AccessToken.StartsWith(ProductionPrefix, StringComparison.Ordinal) && !page.Owner.IsTestUser)
        {
            Status = status,
            StatusDetail = statusDetail,
        };
        _payments.Add(payment);
        Notify(payment);
        return payment.Id.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The buyer's bank takes the payment back.</summary>
    public void Chargeback(string paymentId)
    {
        var payment = _payments.FirstOrDefault(p => p.Id.ToString(CultureInfo.InvariantCulture) == paymentId)
            ?? throw new InvalidOperationException($"No payment '{paymentId}'.");
        payment.Status = "charged_back";
        Notify(payment);
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var uri = request.RequestUri!;
        if (uri.Host != ApiHost)
            throw new HttpRequestException($"The host '{uri.Host}' cannot be reached.");

        var body = request.Content is null ? null : JsonNode.Parse(await request.Content.ReadAsStringAsync(ct))?.AsObject();
        var answer = request.Headers.Authorization is { Scheme: "Bearer", Parameter: { } token }
            && _accounts.TryGetValue(token, out var account)
            ? Answer(account, request, uri.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(), body)
            : Reply(HttpStatusCode.Unauthorized, Error("unauthorized", "invalid access token"));
        answer.RequestMessage = request;
        return answer;
    }

    private HttpResponseMessage Answer(MercadoPagoSandboxAccount account, HttpRequestMessage request, string[] path, JsonObject? body)
    {
        var query = HttpUtility.ParseQueryString(request.RequestUri!.Query);
        var limit = int.Parse(query["limit"] ?? "30", CultureInfo.InvariantCulture);
        var reference = query["external_reference"];
        var pages = _pages.Where(page => page.Owner == account).ToList();
        var payments = _payments.Where(payment => payment.Page.Owner == account).ToList();
        var pagesOf = pages.Where(page => (string?)page.Body["external_reference"] == reference).ToList();
        // Newest first, as the client asks with sort=date_created&criteria=desc.
        var paymentsOf = payments.Where(payment => payment.ExternalReference == reference).Reverse().ToList();
        return (request.Method.Method, path) switch
        {
            ("GET", ["users", "me"]) => Reply(HttpStatusCode.OK,
                new JsonObject { ["tags"] = account.IsTestUser ? new JsonArray("test_user") : new JsonArray() }),
            ("POST", ["checkout", "preferences"]) => CreatePreference(account, body!),
            ("GET", ["checkout", "preferences", "search"]) => Reply(HttpStatusCode.OK, new JsonObject
            {
                ["total"] = pagesOf.Count,
                ["elements"] = First(pagesOf.Select(page => page.Body), limit),
            }),
            ("PUT", ["checkout", "preferences", var id]) => pages.FirstOrDefault(p => p.Id == id) is { } page
                ? EndPreference(page, body!)
                : NotFound(),
            ("GET", ["v1", "payments", "search"]) => Reply(HttpStatusCode.OK, new JsonObject
            {
                ["paging"] = new JsonObject { ["total"] = paymentsOf.Count, ["limit"] = limit, ["offset"] = 0 },
                ["results"] = First(paymentsOf.Select(payment => payment.ToJson()), limit),
            }),
            ("GET", ["v1", "payments", var id]) => Find(payments, id) is { } payment
                ? Reply(HttpStatusCode.OK, payment.ToJson())
                : NotFound(),
            ("GET", ["v1", "payments", var id, "refunds"]) => Find(payments, id) is { } payment
                ? Reply(HttpStatusCode.OK, new JsonArray(payment.Refunds.Select(refund => (JsonNode)refund.ToJson()).ToArray()))
                : NotFound(),
            ("POST", ["v1", "payments", var id, "refunds"]) => Find(payments, id) is { } payment
                ? CreateRefund(payment, body, request.Headers.TryGetValues("X-Idempotency-Key", out var keys) ? keys.First() : null)
                : NotFound(),
            _ => NotFound(),
        };
    }

    private HttpResponseMessage CreatePreference(MercadoPagoSandboxAccount owner, JsonObject body)
    {
        var id = $"{NextId()}-{Guid.NewGuid()}";
        body["id"] = id;
        // Only init_point is set on a new preference in this stub; Mercado Pago's answer also
        // carries sandbox_init_point.
        body["init_point"] = "https://www.mercadopago.com/checkout/v1/redirect?pref_id=" + id;
        _pages.Add(new Page(id, owner, body));
        return Reply(HttpStatusCode.Created, body.DeepClone());
    }

    private static HttpResponseMessage EndPreference(Page page, JsonObject body)
    {
        // Only expires and expiration_date_to are taken from an update, and either one left out of
        // the body is set to null. Every other field sent is ignored, whereas Mercado Pago's
        // update applies the fields it is sent.
        page.Body["expires"] = body["expires"]?.DeepClone();
        page.Body["expiration_date_to"] = body["expiration_date_to"]?.DeepClone();
        return Reply(HttpStatusCode.OK, page.Body.DeepClone());
    }

    /// <summary>A search lists at most <paramref name="limit"/> of its matches; its total counts them all.</summary>
    private static JsonArray First(IEnumerable<JsonNode> matches, int limit) =>
        new(matches.Take(limit).Select(match => match.DeepClone()).ToArray());

    private HttpResponseMessage CreateRefund(Payment payment, JsonObject? body, string? key)
    {
        if (key is not null && payment.RefundsByKey.TryGetValue(key, out var earlier))
            return Reply(HttpStatusCode.Created, earlier.ToJson());

        var left = payment.Amount - payment.Refunded;
        var amount = body?["amount"]?.GetValue<decimal>() ?? left;
        if (payment.Status != "approved" || amount <= 0 || amount > left)
            return Reply(HttpStatusCode.BadRequest, Error("bad_request", "the payment cannot be refunded by that amount"));

        var refund = new Refund(NextId(), amount);
        payment.Refunds.Add(refund);
        if (key is not null)
            payment.RefundsByKey[key] = refund;
        payment.Refunded += amount;
        if (payment.Refunded == payment.Amount)
            payment.Status = "refunded";
        return Reply(HttpStatusCode.Created, refund.ToJson());
    }

    /// <summary>Signs the notification the way Mercado Pago does and hands it to the creator's callback.</summary>
    private void Notify(Payment payment)
    {
        if (payment.Page.Body["notification_url"] is not { } url || payment.Page.Owner.WebhookSecret is not { } secret)
            return;

        var id = payment.Id.ToString(CultureInfo.InvariantCulture);
        var requestId = Guid.NewGuid().ToString();
        var ts = _time.GetUtcNow().ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        var v1 = Convert.ToHexStringLower(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes($"id:{id};request-id:{requestId};ts:{ts};")));
        _notify(new MercadoPagoNotification(
            url.GetValue<string>(),
            new Dictionary<string, string> { ["type"] = "payment", ["data.id"] = id },
            new Dictionary<string, string> { ["x-request-id"] = requestId, ["x-signature"] = $"ts={ts},v1={v1}" }));
    }

    private static Payment? Find(IEnumerable<Payment> payments, string id) =>
        payments.FirstOrDefault(payment => payment.Id.ToString(CultureInfo.InvariantCulture) == id);

    private long NextId() => ++_lastId;

    private static HttpResponseMessage NotFound() => Reply(HttpStatusCode.NotFound, Error("not_found", "resource not found"));

    private static JsonObject Error(string error, string message) => new() { ["error"] = error, ["message"] = message };

    private static HttpResponseMessage Reply(HttpStatusCode status, JsonNode body) =>
        new(status) { Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json") };

    private sealed record Page(string Id, MercadoPagoSandboxAccount Owner, JsonObject Body);

    private sealed record Refund(long Id, decimal Amount)
    {
        /// <summary>
        /// Every refund reads as approved at once in this stub; Mercado Pago can also answer a
        /// refund as in_process or rejected.
        /// </summary>
        public JsonObject ToJson() => new() { ["id"] = Id, ["status"] = "approved", ["amount"] = Amount };
    }

    private sealed record Payment(long Id, Page Page, string ExternalReference, string Currency, decimal Amount, bool LiveMode)
    {
        public required string Status { get; set; }

        public string? StatusDetail { get; init; }

        public decimal Refunded { get; set; }

        public List<Refund> Refunds { get; } = [];

        public Dictionary<string, Refund> RefundsByKey { get; } = new(StringComparer.Ordinal);

        public JsonObject ToJson() => new()
        {
            ["id"] = Id,
            ["status"] = Status,
            ["status_detail"] = StatusDetail,
            ["external_reference"] = ExternalReference,
            ["currency_id"] = Currency,
            ["transaction_amount"] = Amount,
            ["transaction_amount_refunded"] = Refunded,
            ["live_mode"] = LiveMode,
        };
    }
}
