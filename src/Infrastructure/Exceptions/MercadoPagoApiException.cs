/*
 * Wraps a failed Mercado Pago call in an exception whose message is built once, in the base
 * constructor call, from the operation, the failure kind and an optional HTTP status, error code
 * and request id. The same values stay available as properties, so callers can branch on Kind or
 * log RequestId without parsing the message.
 */
using System;
using System.Net;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Infrastructure.Exceptions;

/// <summary>
/// A call to Mercado Pago that failed, with a message saying plainly what happened.
/// </summary>
internal sealed class MercadoPagoApiException : Exception
{
    public MercadoPagoApiException(
        string operation,
        MercadoPagoFailureKind kind,
        HttpStatusCode? httpStatus = null,
        string? errorCode = null,
        string? requestId = null)
        : base(BuildMessage(operation, kind, httpStatus, errorCode, requestId))
    {
        Kind = kind;
        HttpStatus = httpStatus;
        ErrorCode = errorCode;
        RequestId = requestId;
    }

    public MercadoPagoFailureKind Kind { get; }

    public HttpStatusCode? HttpStatus { get; }

    public string? ErrorCode { get; }

    public string? RequestId { get; }

    private static string BuildMessage(
        string operation,
        MercadoPagoFailureKind kind,
        HttpStatusCode? httpStatus,
        string? errorCode,
        string? requestId)
    {
        // Only the four HTTP-backed kinds show a status, and a null status leaves nothing after
        // "HTTP". A kind with no case here throws ArgumentOutOfRangeException, so a new enum
        // member needs its own case.
        var what = kind switch
        {
            MercadoPagoFailureKind.Transport => "no usable response",
            MercadoPagoFailureKind.Unauthorized
                or MercadoPagoFailureKind.RateLimited
                or MercadoPagoFailureKind.Unavailable
                or MercadoPagoFailureKind.Rejected => $"HTTP {(int?)httpStatus}",
            MercadoPagoFailureKind.UnexpectedAnswer => "unexpected answer",
            MercadoPagoFailureKind.IncompleteList => "the result list is incomplete",
            MercadoPagoFailureKind.RefundNotDone => "the refund was not made",
            MercadoPagoFailureKind.RefundUnidentified => "the earlier refund cannot be identified",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Not a Mercado Pago failure kind.")
        };
        // Example: operation "refund", Rejected, status 400, code "bad_request" and id "abc" give
        // "Mercado Pago refund failed: HTTP 400 bad_request (request id abc)."
        var code = string.IsNullOrEmpty(errorCode) ? string.Empty : " " + errorCode;
        var id = string.IsNullOrEmpty(requestId) ? string.Empty : " (request id " + requestId + ")";

        return $"Mercado Pago {operation} failed: {what}{code}{id}.";
    }
}
