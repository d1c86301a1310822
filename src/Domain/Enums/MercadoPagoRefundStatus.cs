namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

/// <summary>What a refund's status says about what it did.</summary>
internal enum MercadoPagoRefundStatus
{
    /// <summary>
    /// Not said, or not one Mercado Pago has documented.
    /// </summary>
    Unknown = 1,

    /// <summary>Done.</summary>
    Approved,

    /// <summary>
    /// Accepted but not yet confirmed.
    /// </summary>
    InProcess,

    /// <summary>Did not go through.</summary>
    Rejected,

    /// <summary>Cancelled before it could finish.</summary>
    Cancelled,

    /// <summary>Repaid.</summary>
    Refunded,
}
