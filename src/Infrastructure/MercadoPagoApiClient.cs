/*
 * Wraps the Mercado Pago REST API behind IMercadoPagoApi. Each public method builds a path with
 * MercadoPagoEndpoints and, when needed, a JSON body with MercadoPagoRequests. It passes both to
 * SendAsync with an operation name, which is reused in logs and exceptions. SendAsync sends
 * through PluginHttp with a 30-second timeout, checks that the answer came from the API origin,
 * and reads at most 4 MiB of text. Successful text is deserialized by Read and mapped to domain
 * objects by MercadoPagoMapper. Error statuses, known transport faults, oversized bodies and
 * unparsable JSON surface as MercadoPagoApiException with a failure kind.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.MercadoPago.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Exceptions;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure;

internal sealed class MercadoPagoApiClient : IMercadoPagoApi
{
    /// <summary>
    /// Upper bound for a response body: 4 × 1024 × 1024 = 4,194,304 bytes. A longer body is
    /// returned as null by ReadTextAsync and is never deserialized.
    /// </summary>
    public const int MaxResponseBytes = 4 * 1024 * 1024;
    private const string JsonMediaType = "application/json";
    private const string BearerScheme = "Bearer";
    private const string IdempotencyHeader = "X-Idempotency-Key";
    private const string RequestIdHeader = "X-Request-Id";
    private const int FirstServerErrorStatus = 500;
    /// <summary>
    /// Passed separately to the send and to the bounded body read.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Origin the response must come from, checked with PluginHttp.EnsureFinalHost right after the
    /// send.
    /// </summary>
    private static readonly Uri ApiOrigin = new(MercadoPagoEndpoints.BaseAddress);

    private readonly HttpClient _http;
    private readonly string _accessToken;
    private readonly ILogger _logger;
    private readonly PluginHttp _pluginHttp;

    public MercadoPagoApiClient(
        HttpClient http,
        string accessToken,
        ILogger logger,
        PluginHttp pluginHttp)
    {
        // A null, empty or whitespace token throws here; the other dependencies are stored as
        // given without checks.
        ArgumentException.ThrowIfNullOrWhiteSpace(accessToken);
        _http = http;
        _accessToken = accessToken;
        _logger = logger;
        _pluginHttp = pluginHttp;
    }

    public async Task<MercadoPagoAccount> ReadAccountAsync(CancellationToken ct)
    {
        var body = await SendAsync(HttpMethod.Get, MercadoPagoEndpoints.Account, MercadoPagoOperations.ReadAccount, null, null, ct);
        return MercadoPagoMapper.ToDomain(Read<MercadoPagoAccountWire>(body, MercadoPagoOperations.ReadAccount));
    }

    public async Task<MercadoPagoPreference> CreatePreferenceAsync(
        PaymentInstruction instruction,
        MercadoPagoCurrency currency,
        DateTimeOffset createdAt,
        MercadoPagoCheckoutSettings checkout,
        string notificationUrl,
        CancellationToken ct)
    {
        var payload = MercadoPagoRequests.CreatePreference(instruction, currency, createdAt, checkout, notificationUrl);
        var body = await SendAsync(HttpMethod.Post, MercadoPagoEndpoints.Preferences, MercadoPagoOperations.CreatePreference, payload, null, ct);
        return MercadoPagoMapper.ToDomain(Read<MercadoPagoPreferenceWire>(body, MercadoPagoOperations.CreatePreference));
    }

    public async Task EndPreferenceAsync(string preferenceId, DateTimeOffset endsAt, CancellationToken ct)
    {
        var payload = MercadoPagoRequests.EndPreference(endsAt);
        var body = await SendAsync(HttpMethod.Put, MercadoPagoEndpoints.PreferenceOf(preferenceId), MercadoPagoOperations.EndPreference, payload, null, ct);
        // The answer is parsed only to confirm it is a preference object and the result is
        // discarded, so a malformed body still fails the call with UnexpectedAnswer.
        Read<MercadoPagoPreferenceWire>(body, MercadoPagoOperations.EndPreference);
    }

    public async Task<IReadOnlyList<MercadoPagoPreference>> FindPreferencesAsync(string externalReference, CancellationToken ct)
    {
        var body = await SendAsync(HttpMethod.Get, MercadoPagoEndpoints.PreferencesOf(externalReference), MercadoPagoOperations.SearchPreferences, null, null, ct);
        var page = Read<MercadoPagoPreferenceSearchWire>(body, MercadoPagoOperations.SearchPreferences);
        // At most MaxResultsPerSearch (50) entries are requested, so a total above the returned
        // count means matches were cut off. EnsureComplete then fails the call rather than return
        // a partial list.
        var entries = RequireEntries(page.Elements, MercadoPagoOperations.SearchPreferences);
        EnsureComplete(page.Total, entries.Count, MercadoPagoOperations.SearchPreferences);
        return entries.Select(MercadoPagoMapper.ToDomain).ToList();
    }

    public async Task<IReadOnlyList<MercadoPagoPayment>> FindPaymentsAsync(string externalReference, CancellationToken ct)
    {
        var body = await SendAsync(HttpMethod.Get, MercadoPagoEndpoints.PaymentsOf(externalReference), MercadoPagoOperations.SearchPayments, null, null, ct);
        var page = Read<MercadoPagoSearchWire>(body, MercadoPagoOperations.SearchPayments);
        var entries = RequireEntries(page.Results, MercadoPagoOperations.SearchPayments);
        // Payment search nests its total under paging. A missing paging object gives a null total,
        // which EnsureComplete treats as incomplete.
        EnsureComplete(page.Paging?.Total, entries.Count, MercadoPagoOperations.SearchPayments);
        return entries.Select(MercadoPagoMapper.ToDomain).ToList();
    }

    public async Task<MercadoPagoPayment> GetPaymentAsync(string paymentId, CancellationToken ct)
    {
        var body = await SendAsync(HttpMethod.Get, MercadoPagoEndpoints.PaymentOf(paymentId), MercadoPagoOperations.GetPayment, null, null, ct);
        return MercadoPagoMapper.ToDomain(Read<MercadoPagoPaymentWire>(body, MercadoPagoOperations.GetPayment));
    }

    public async Task<IReadOnlyList<MercadoPagoRefund>> FindRefundsAsync(string paymentId, CancellationToken ct)
    {
        var body = await SendAsync(HttpMethod.Get, MercadoPagoEndpoints.RefundsOf(paymentId), MercadoPagoOperations.ListRefunds, null, null, ct);
        // Refunds come back as a bare JSON array with no total, so no completeness check is made.
        var entries = RequireEntries(Read<List<MercadoPagoRefundWire>>(body, MercadoPagoOperations.ListRefunds), MercadoPagoOperations.ListRefunds);
        return entries.Select(MercadoPagoMapper.ToDomain).ToList();
    }

    public async Task<MercadoPagoRefund> CreateRefundAsync(
        string paymentId, MercadoPagoCurrency currency, long amountMinor, string idempotencyKey, CancellationToken ct)
    {
        var payload = MercadoPagoRequests.Refund(currency, amountMinor);
        // Only refund creation passes an idempotency key, which SendAsync adds as the
        // X-Idempotency-Key header.
        var body = await SendAsync(HttpMethod.Post, MercadoPagoEndpoints.RefundsOf(paymentId), MercadoPagoOperations.CreateRefund, payload, idempotencyKey, ct);
        return MercadoPagoMapper.ToDomain(Read<MercadoPagoRefundWire>(body, MercadoPagoOperations.CreateRefund));
    }

    /// <summary>
    /// Fails with IncompleteList when the total is missing or exceeds the entries received. Total
    /// 60 with 50 entries throws, total 50 with 50 passes, and total 0 with no entries passes.
    /// </summary>
    private static void EnsureComplete(long? total, int count, string operation)
    {
        if (total is null || total.Value > count)
        {
            throw new MercadoPagoApiException(operation, MercadoPagoFailureKind.IncompleteList);
        }
    }

    /// <summary>
    /// A missing list becomes empty, but a list containing JSON null elements is rejected. For [a,
    /// null], OfType keeps 1 of 2 entries, the counts differ, and UnexpectedAnswer is thrown.
    /// </summary>
    private static IReadOnlyList<T> RequireEntries<T>(IReadOnlyList<T>? entries, string operation) where T : class
    {
        if (entries is null)
        {
            return [];
        }

        var parsed = entries.OfType<T>().ToList();
        return parsed.Count == entries.Count
            ? parsed
            : throw new MercadoPagoApiException(operation, MercadoPagoFailureKind.UnexpectedAnswer);
    }

    private async Task<string> SendAsync(
        HttpMethod method, string path, string operation, string? jsonBody, string? idempotencyKey, CancellationToken ct)
    {
        // The path is appended to the fixed base address, so every request targets the API host;
        // the paths from MercadoPagoEndpoints start with a slash.
        using var request = new HttpRequestMessage(method, MercadoPagoEndpoints.BaseAddress + path);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, _accessToken);
        if (idempotencyKey is not null)
        {
            // TryAddWithoutValidation adds the caller's key verbatim, with no header-format check.
            request.Headers.TryAddWithoutValidation(IdempotencyHeader, idempotencyKey);
        }

        if (jsonBody is not null)
        {
            request.Content = new StringContent(jsonBody, Encoding.UTF8, JsonMediaType);
        }

        try
        {
            using var response = await _pluginHttp.SendAsync(
                _http,
                request,
                RequestTimeout,
                ct);
            // A PluginHttpException raised by this host check is caught below like any send fault;
            // a ForeignHost fault is reported as UnexpectedAnswer.
            PluginHttp.EnsureFinalHost(response, ApiOrigin);
            var text = await ReadTextAsync(response, ct);
            // An oversized body gives null text. On success that becomes UnexpectedAnswer through
            // TooLong; on an error status the failure is still classified by its status, with an
            // empty body.
            return response.IsSuccessStatusCode
                ? (text ?? throw TooLong(operation))
                : throw Failure(operation, response.StatusCode, RequestIdOf(response), text ?? string.Empty);
        }
        catch (PluginHttpException fault)
        {
            // Faults from sending or reading are translated by Fault; a fault kind it does not
            // handle raises ArgumentOutOfRangeException instead.
            throw Fault(operation, fault.Fault);
        }
    }

    /// <summary>
    /// Transport and Timeout both become the Transport kind but log different messages, and
    /// ForeignHost becomes UnexpectedAnswer.
    /// </summary>
    private MercadoPagoApiException Fault(string operation, PluginHttpFault fault)
    {
        switch (fault)
        {
            case PluginHttpFault.ForeignHost:
                _logger.LogWarning("Mercado Pago {Operation} was answered from an address that is not the API host", operation);
                return new MercadoPagoApiException(operation, MercadoPagoFailureKind.UnexpectedAnswer);
            case PluginHttpFault.Transport:
                _logger.LogWarning("Mercado Pago {Operation} could not reach Mercado Pago", operation);
                return new MercadoPagoApiException(operation, MercadoPagoFailureKind.Transport);
            case PluginHttpFault.Timeout:
                _logger.LogWarning("Mercado Pago {Operation} timed out", operation);
                return new MercadoPagoApiException(operation, MercadoPagoFailureKind.Transport);
            default:
                throw new ArgumentOutOfRangeException(nameof(fault), fault, "Unexpected plugin HTTP fault.");
        }
    }

    private async Task<string?> ReadTextAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            // Exceeding MaxResponseBytes becomes a null return rather than an exception, so
            // SendAsync can decide from the status how to report it.
            var bytes = await _pluginHttp.ReadBoundedAsync(response, MaxResponseBytes, RequestTimeout, ct);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (PluginHttpException fault) when (fault.Fault == PluginHttpFault.ResponseTooLarge)
        {
            return null;
        }
    }

    private MercadoPagoApiException TooLong(string operation)
    {
        _logger.LogWarning("Mercado Pago {Operation} answered more than {Limit} bytes", operation, MaxResponseBytes);
        return new MercadoPagoApiException(operation, MercadoPagoFailureKind.UnexpectedAnswer);
    }

    /// <summary>
    /// Takes the first X-Request-Id value, or null when the header is absent.
    /// </summary>
    private static string? RequestIdOf(HttpResponseMessage response)
        => response.Headers.TryGetValues(RequestIdHeader, out var values) ? values.FirstOrDefault() : null;

    private MercadoPagoApiException Failure(string operation, HttpStatusCode status, string? requestId, string text)
    {
        // The error code is best effort. An empty or non-JSON body throws JsonException, which is
        // swallowed, so the status alone still classifies the failure.
        string? errorCode = null;
        try
        {
            errorCode = MercadoPagoText.AsIdentifier(JsonSerializer.Deserialize<MercadoPagoErrorWire>(text, MercadoPagoJson.Options)?.Error);
        }
        catch (JsonException)
        {
        }

        // The request id comes from a response header and goes through AsIdentifier before it
        // reaches the log or the exception, as the error code does.
        var safeRequestId = MercadoPagoText.AsIdentifier(requestId);
        _logger.LogWarning(
            "Mercado Pago {Operation} answered HTTP {Status} {ErrorCode} (request id {RequestId})",
            operation,
            (int)status,
            errorCode,
            safeRequestId);
        return new MercadoPagoApiException(operation, KindOf(status), status, errorCode, safeRequestId);
    }

    /// <summary>
    /// 401 and 403 become Unauthorized, 429 becomes RateLimited, any status of 500 or more becomes
    /// Unavailable, and everything else becomes Rejected. For example, 404 gives Rejected and 503
    /// gives Unavailable.
    /// </summary>
    private static MercadoPagoFailureKind KindOf(HttpStatusCode status) => status switch
    {
        HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => MercadoPagoFailureKind.Unauthorized,
        HttpStatusCode.TooManyRequests => MercadoPagoFailureKind.RateLimited,
        _ when (int)status >= FirstServerErrorStatus => MercadoPagoFailureKind.Unavailable,
        _ => MercadoPagoFailureKind.Rejected,
    };

    /// <summary>
    /// Malformed JSON and a literal null body both become UnexpectedAnswer, so callers get either a
    /// non-null T or a MercadoPagoApiException naming the operation.
    /// </summary>
    private static T Read<T>(string text, string operation) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(text, MercadoPagoJson.Options)
                ?? throw new MercadoPagoApiException(operation, MercadoPagoFailureKind.UnexpectedAnswer);
        }
        catch (JsonException)
        {
            throw new MercadoPagoApiException(operation, MercadoPagoFailureKind.UnexpectedAnswer);
        }
    }
}
