namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

/// <summary>What a payment's status says about where an attempt to pay stands.</summary>
internal enum MercadoPagoPaymentStatus
{
    /// <summary>A state this plugin does not decide anything from.</summary>
    Unknown = 1,

    /// <summary>Waiting on the payer.</summary>
    Pending,

    /// <summary>Approved.</summary>
    Approved,

    /// <summary>Authorized but not yet captured.</summary>
    Authorized,

    /// <summary>Still being processed.</summary>
    InProcess,

    /// <summary>In mediation.</summary>
    InMediation,

    /// <summary>Rejected; <c>status_detail</c> names why.</summary>
    Rejected,

    /// <summary>Cancelled.</summary>
    Cancelled,

    /// <summary><c>refunded</c>.</summary>
    Refunded,

    /// <summary><c>charged_back</c>.</summary>
    ChargedBack,
}
