namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;

/// <summary>What kind of document a payer's identification number is for.</summary>
internal enum MercadoPagoIdentificationType
{
    /// <summary>The Brazilian personal tax id.</summary>
    Cpf = 1,
}
