using Renrelia.Hostpanel.Plugins.MercadoPago.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Exceptions;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Application;

/// <summary>
/// Lets a client pay a bill with Mercado Pago, the Latin American payment service, in its Checkout
/// Pro format: the client is sent to a checkout page on Mercado Pago, pays there, and is sent back.
/// </summary>
public sealed class MercadoPagoPaymentGateway :
    PaymentGatewayBase,
    IPaymentCancelPlugin,
    IPaymentPlugin,
    IPaymentRefundStatePlugin,
    IPluginEndpoints
{
    /// <summary>Identifier the gateway registry keys it by.</summary>
    public const string PluginId = "mercadopago";

    private readonly ILogger<MercadoPagoPaymentGateway> _logger;
    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    private readonly PluginHttp _pluginHttp;
    private readonly MercadoPagoSettingsReader _settings;

    /// <summary>Creates the gateway using the shared HTTP client.</summary>
    public MercadoPagoPaymentGateway(
        IConfiguration configuration,
        ILogger<MercadoPagoPaymentGateway> logger,
        IHttpClientFactory httpClientFactory)
        : this(configuration, logger, httpClientFactory.CreateClient(PluginId), TimeProvider.System)
    {
    }

    internal MercadoPagoPaymentGateway(
        IConfiguration configuration,
        ILogger<MercadoPagoPaymentGateway> logger,
        HttpClient httpClient,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        _logger = logger;
        _http = httpClient;
        _time = time;
        // Shares the gateway's TimeProvider, so time can be set from one place in tests.
        _pluginHttp = new PluginHttp(time);
        _settings = new MercadoPagoSettingsReader(GetConfig);
    }

    /// <inheritdoc />
    public string CurrencyCode => _settings.Currency().Numeric;

    /// <summary>Starts a checkout page at Mercado Pago for the given bill.</summary>
    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.OrderNumber);
        // Zero and negative amounts are refused.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);

        // Only an absolute https address passes. A relative address or an http one is refused
        // before any call to Mercado Pago.
        if (!Uri.TryCreate(instruction.ReturnUrl, UriKind.Absolute, out var ret)
            || ret.Scheme != Uri.UriSchemeHttps)
        {
            throw new ArgumentException("The return URL must be an absolute https address.", nameof(instruction));
        }

        var mode = _settings.Mode();
        var token = _settings.AccessToken(mode);
        var currency = _settings.Currency();
        var checkout = _settings.Checkout();

        var client = BuildClient(token);
        // The account is checked before a preference is made, so no checkout page is created with
        // a token that does not suit the mode. Only starting a payment checks this; status, cancel
        // and refund calls do not.
        await EnsureAccountSuitsModeAsync(client, mode, token, ct);

        var preference = await client.CreatePreferenceAsync(
            instruction, currency, _time.GetUtcNow(), checkout, NotificationUrlOf(instruction), ct);
        // A preference without an id, or whose checkout address IsCheckoutUrl rejects, is never
        // handed to the client.
        if (string.IsNullOrEmpty(preference.Id) || !MercadoPagoHosts.IsCheckoutUrl(preference.CheckoutUrl))
        {
            throw new MercadoPagoApiException(MercadoPagoOperations.CreatePreference, MercadoPagoFailureKind.UnexpectedAnswer);
        }

        return new PaymentSession(instruction.OrderNumber, preference.CheckoutUrl);
    }

    /// <summary>
    /// Reads where a bill stands at Mercado Pago from the payments made against it, as <see
    /// cref="MercadoPagoPaymentStatusMapper"/> maps them; the bill is reported declined only when no
    /// payment can still end in money and every one of its checkout pages has expired.
    /// </summary>
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        // Mode and token are read on every call, so a settings change applies to the next call.
        var mode = _settings.Mode();
        var client = CreateClient(mode);
        var reading = MercadoPagoPaymentStatusMapper.Map(await client.FindPaymentsAsync(gatewayOrderId, ct),
            gatewayOrderId, mode);

        if (reading.PaidAnswerUnusable)
        {
            _logger.LogWarning(
                "Mercado Pago reports a payment for order {OrderReference} as taken, but the answer does not "
                + "check out (its reference, mode, currency or amount, or the number of payments), so it is "
                + "kept pending",
                gatewayOrderId);
        }

        // Declined needs two things: every payment attempt closed and every page expired past the
        // configured grace. Either alone leaves the mapped status as it is.
        var declined = reading.AllAttemptsClosed;
        if (declined)
        {
            // No payment can still end in money, so the order is declined only once every checkout
            // page has expired.
            declined = await CheckoutPagesExpiredAsync(client, gatewayOrderId, _settings.ExpiryGrace(), ct);
        }

        if (declined)
        {
            _logger.LogInformation(
                "Mercado Pago order {OrderReference} is declined: every checkout page expired "
                + "and no payment is left that could still end in money",
                gatewayOrderId);
            // The mapped failure reason is carried over onto the declined status.
            return MercadoPagoPaymentStatusMapper.Declined(reading.Status.RawStatus)
                   with { FailureReason = reading.Status.FailureReason };
        }

        return reading.Status;
    }

    /// <inheritdoc />
    public async Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        var mode = _settings.Mode();
        var client = CreateClient(mode);

        // Checked before any page is ended, so nothing is ended while money can still arrive.
        var reading = MercadoPagoPaymentStatusMapper.Map(
            await client.FindPaymentsAsync(gatewayOrderId, ct), gatewayOrderId, mode);
        // Any payment that could still end in money makes the order not cancellable, even when
        // some pages are still open.
        if (!reading.AllAttemptsClosed)
        {
            return new PaymentCancelResult(PaymentCancelOutcome.NotCancellable);
        }

        var all = await client.FindPreferencesAsync(gatewayOrderId, ct);
        // An order without any checkout page is not cancellable, rather than counted as already
        // closed.
        if (all.Count == 0)
        {
            return new PaymentCancelResult(PaymentCancelOutcome.NotCancellable);
        }

        var now = _time.GetUtcNow();
        // No grace here, unlike the status check. Only pages still open at this moment are ended,
        // and a page within its grace period counts as open.
        var open = all.Where(preference => !preference.HasExpired(now, TimeSpan.Zero)).ToList();
        if (open.Count == 0)
        {
            return new PaymentCancelResult(PaymentCancelOutcome.AlreadyClosed);
        }

        foreach (var preference in open)
        {
            // Pages earlier in this loop have already been ended when this throws.
            if (string.IsNullOrEmpty(preference.Id))
            {
                throw new MercadoPagoApiException(MercadoPagoOperations.SearchPreferences, MercadoPagoFailureKind.UnexpectedAnswer);
            }

            await client.EndPreferenceAsync(preference.Id, now, ct);
        }

        _logger.LogInformation(
            "Mercado Pago order {OrderReference} is cancelled: {Count} open checkout pages were ended",
            gatewayOrderId, open.Count);
        return new PaymentCancelResult(PaymentCancelOutcome.Cancelled);
    }

    /// <summary>
    /// Handles a notification call from Mercado Pago through <see cref="MercadoPagoWebhookHandler"/>,
    /// which reads payments back under the account's current mode.
    /// </summary>
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);

        // The mode is read each time the handler asks for a client, not once when the handler is
        // built.
        var handler = new MercadoPagoWebhookHandler(
            _settings.WebhookSecret(), () => CreateClient(_settings.Mode()), _logger);
        return await handler.HandleAsync(call, ct);
    }

    /// <summary>
    /// The first half of a refund: finds the payment this order was settled by and asks Mercado Pago
    /// for the refund. When the payment's refunded total already covers what was refunded before plus
    /// this amount, the earlier refund is answered instead, so an already repaid sum is not repaid again.
    /// </summary>
    public async Task<PaymentRefundResult> StartRefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.GatewayOrderId);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);
        MercadoPagoRequestIds.EnsureRefundId(instruction.RefundId);
        // Zero is allowed here: no earlier refund.
        ArgumentOutOfRangeException.ThrowIfNegative(instruction.AlreadyRefundedMinor);

        var mode = _settings.Mode();
        var client = CreateClient(mode);
        var settlement = await ReadSettlementAsync(client, mode, instruction, ct);

        // An unreadable refunded total stops the call before any refund is requested, since the
        // covered-already check needs it.
        if (settlement.RefundedMinor is not { } refundedMinor)
        {
            throw new InvalidOperationException(
                "Mercado Pago: the refunded total of the payment cannot be read, so the refund is not sent.");
        }

        // Example: Mercado Pago shows 5000 refunded, the host counts 3000 refunded before, and
        // this refund is 2000. Then 5000 - 3000 = 2000 covers the 2000, so nothing is sent. With
        // 2500 asked, 2000 falls short and the full 2500 is sent, not only the missing 500.
        if (refundedMinor - instruction.AlreadyRefundedMinor >= instruction.AmountMinor)
        {
            // The refund has already been done, so the earlier one is answered and nothing is
            // refunded twice.
            _logger.LogInformation(
                "Mercado Pago refund {RefundId} of payment {PaymentId} skipped: "
                + "{RefundedMinor} refunded covers {AlreadyRefundedMinor} before plus {AmountMinor}",
                instruction.RefundId, settlement.PaymentId, refundedMinor,
                instruction.AlreadyRefundedMinor, instruction.AmountMinor);
            return ResultOf(await EarlierRefundAsync(
                client, settlement, instruction.RefundId, instruction.AmountMinor, ct));
        }

        var requestId = MercadoPagoRequestIds.ForRefund(
            settlement.PaymentId, instruction.RefundId, instruction.AmountMinor);

        var refund = await client.CreateRefundAsync(
            settlement.PaymentId, settlement.Currency, instruction.AmountMinor, requestId, ct);
        // A refund without an id, or one neither accepted nor in process, throws. ResultOf therefore
        // only ever sees accepted or in-process refunds with an id.
        if (string.IsNullOrEmpty(refund.Id)
            || !(refund.IsAccepted() || refund.State == MercadoPagoRefundStatus.InProcess))
        {
            _logger.LogWarning(
                "Mercado Pago refund of payment {PaymentId} ended with status {Status}",
                settlement.PaymentId, refund.State);
            throw new MercadoPagoApiException(MercadoPagoOperations.CreateRefund, MercadoPagoFailureKind.RefundNotDone);
        }

        return ResultOf(refund);
    }

    /// <summary>
    /// Starts a refund through <see cref="StartRefundAsync"/> and answers with the reference
    /// Mercado Pago names for it.
    /// </summary>
    public async Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        // The reference is answered whether the refund came back completed or pending.
        return (await StartRefundAsync(instruction, ct)).GatewayReference;
    }

    /// <summary>
    /// The second half of a refund: looks the given reference up among the refunds of the payment
    /// found for this order and maps its state. An approved refund is completed, one in process is
    /// pending, and a rejected or cancelled one has failed; a reference the payment's list does not
    /// carry, or an unknown state, stops the call.
    /// </summary>
    public async Task<PaymentRefundResult> GetRefundStateAsync(
        RefundInstruction instruction, string gatewayReference, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.GatewayOrderId);
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayReference);

        var mode = _settings.Mode();
        var client = CreateClient(mode);
        var settlement = await ReadSettlementAsync(client, mode, instruction, ct);
        var refunds = await client.FindRefundsAsync(settlement.PaymentId, ct);

        // Case-sensitive match on the reference. A reference missing from the payment's list is an
        // error, not a failure result.
        var refund = refunds.FirstOrDefault(r => string.Equals(r.Id, gatewayReference, StringComparison.Ordinal))
            ?? throw new MercadoPagoApiException(MercadoPagoOperations.ListRefunds, MercadoPagoFailureKind.RefundUnidentified);

        // Any state outside these four throws rather than being mapped to a guessed outcome.
        return refund.State switch
        {
            MercadoPagoRefundStatus.Approved => PaymentRefundResult.Completed(gatewayReference),
            MercadoPagoRefundStatus.InProcess => PaymentRefundResult.Pending(gatewayReference),
            MercadoPagoRefundStatus.Rejected or MercadoPagoRefundStatus.Cancelled =>
                PaymentRefundResult.Failed(gatewayReference),
            _ => throw new MercadoPagoApiException(MercadoPagoOperations.ListRefunds, MercadoPagoFailureKind.UnexpectedAnswer),
        };
    }

    /// <summary>
    /// Answers a refund by its own reference: completed when Mercado Pago approved it, pending otherwise.
    /// </summary>
    /// <param name="refund">The refund Mercado Pago created for this reference, or acknowledged as already done.</param>
    private static PaymentRefundResult ResultOf(MercadoPagoRefund refund)
    {
        var reference = refund.Id
            ?? throw new InvalidOperationException("An accepted refund always has an id.");

        // An accepted but not yet approved refund is answered as pending.
        if (refund.State != MercadoPagoRefundStatus.Approved)
        {
            return PaymentRefundResult.Pending(reference);
        }

        return PaymentRefundResult.Completed(reference);
    }

    /// <summary>
    /// The address Mercado Pago should report the bill to, built from the instruction's callback
    /// base address, or null when no webhook secret is configured.
    /// </summary>
    private string? NotificationUrlOf(PaymentInstruction instruction)
    {
        // Without a webhook secret the preference carries no notification address.
        return _settings.WebhookSecret() is null
            ? null
            : MercadoPagoWebhook.NotificationUrl(instruction.CallbackBaseUrl);
    }

    /// <summary>
    /// Reads the bill's settlement back from Mercado Pago: the payment named by the instruction's
    /// transaction id, or else the one found among the payments made against the order. An order
    /// not proven paid stops the refund.
    /// </summary>
    private async Task<MercadoPagoSettlement> ReadSettlementAsync(
        IMercadoPagoApi client,
        MercadoPagoMode mode,
        RefundInstruction instruction,
        CancellationToken ct)
    {
        // A blank or whitespace transaction id counts as absent, and the payment is then found by
        // searching the order.
        if (!string.IsNullOrWhiteSpace(instruction.TransactionId))
        {
            return MercadoPagoSettlement.TryCreate(
                       await client.GetPaymentAsync(instruction.TransactionId, ct),
                       instruction.GatewayOrderId,
                       mode)
                   ?? throw new InvalidOperationException(
                       "Mercado Pago: the order is not proven paid, so it cannot be refunded.");
        }

        var status = MercadoPagoPaymentStatusMapper.Map(
            await client.FindPaymentsAsync(instruction.GatewayOrderId, ct), instruction.GatewayOrderId, mode);
        return status.Settlement
               ?? throw new InvalidOperationException(
                   "Mercado Pago: the order is not proven paid, so it cannot be refunded.");
    }

    /// <summary>
    /// The accepted refund an earlier first half already made for this host refund, identified
    /// by its amount. Exactly one listed refund with an id for the amount is that one; otherwise
    /// no reference is named at all rather than a wrong one.
    /// </summary>
    private async Task<MercadoPagoRefund> EarlierRefundAsync(
        IMercadoPagoApi client,
        MercadoPagoSettlement settlement,
        string hostRefundId,
        long amountMinor,
        CancellationToken ct)
    {
        var refunds = await client.FindRefundsAsync(settlement.PaymentId, ct);

        var matching = refunds
            .Where(r => r.IsAcceptedOf(amountMinor, settlement.Currency))
            .ToList();

        // Matches only a list of exactly one refund whose id is non-empty. No match, two or more
        // matches of the same amount, or a single match without an id all stop the call.
        if (matching is not [{ Id.Length: > 0 }])
        {
            // Stopped rather than answered with nothing usable.
            _logger.LogWarning(
                "Mercado Pago refund {RefundId} of payment {PaymentId} happened earlier, but "
                + "{Matching} accepted refunds of {AmountMinor} are listed, so its id cannot "
                + "be answered",
                hostRefundId, settlement.PaymentId, matching.Count, amountMinor);
            throw new MercadoPagoApiException(MercadoPagoOperations.ListRefunds, MercadoPagoFailureKind.RefundUnidentified);
        }

        return matching[0];
    }

    /// <summary>
    /// Checks that an order has checkout pages and that every one of them has expired, allowing
    /// the given grace. An order with no page at all is not counted as expired.
    /// </summary>
    private async Task<bool> CheckoutPagesExpiredAsync(
        IMercadoPagoApi client,
        string orderReference,
        TimeSpan grace,
        CancellationToken ct)
    {
        var preferences = await client.FindPreferencesAsync(orderReference, ct);
        var now = _time.GetUtcNow();
        // The count check matters because All is true on an empty list. Without it, an order with
        // no pages would be declined.
        return preferences.Count > 0 && preferences.All(preference => preference.HasExpired(now, grace));
    }

    /// <summary>
    /// Stops the call when the token needs its account checked and the account behind it does not
    /// suit the configured mode.
    /// </summary>
    private static async Task EnsureAccountSuitsModeAsync(
        IMercadoPagoApi client, MercadoPagoMode mode, string token, CancellationToken ct)
    {
        if (!MercadoPagoAccessTokens.NeedsAccountProof(token))
        {
            return;
        }

        var account = await client.ReadAccountAsync(ct);
        if (!account.SuitsMode(mode))
        {
            // The message tells which way the mismatch went for the configured mode.
            var proof = mode == MercadoPagoMode.Test ? "looks like a production token and its account is not a test user" : "belongs to a test user";
            throw new InvalidOperationException(
                $"Mercado Pago: the '{MercadoPagoSettingsReader.AccessTokenKey(mode)}' setting {proof}, "
                + "so no payment is started with it.");
        }
    }

    private IMercadoPagoApi CreateClient(MercadoPagoMode mode)
    {
        return BuildClient(_settings.AccessToken(mode));
    }

    private MercadoPagoApiClient BuildClient(string token)
    {
        return new MercadoPagoApiClient(_http, token, _logger, _pluginHttp);
    }
}
