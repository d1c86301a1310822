namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

/// <summary>
/// What an answer that could not be used says about what to do next.
/// </summary>
internal enum MercadoPagoFailureKind
{
    /// <summary>
    /// Numbering starts at 1, so a default zero value is none of these kinds and cannot pass for
    /// Transport.
    /// </summary>
    Transport = 1,
    Unauthorized,
    RateLimited,
    Unavailable,
    Rejected,
    UnexpectedAnswer,

    /// <summary>
    /// A list came back without saying how far it reached, so it cannot be taken as complete.
    /// </summary>
    IncompleteList,

    /// <summary>
    /// The refund was not done.
    /// </summary>
    RefundNotDone,

    /// <summary>
    /// An answer to a refund could not be identified as the refund that was asked for.
    /// </summary>
    RefundUnidentified,
}
