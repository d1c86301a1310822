/*
 * Builds the payer sent to Mercado Pago from a payment instruction. Email and name are trimmed,
 * and the name is capped at 250 characters. A CPF identification is added only for a Brazilian
 * billing address. The result is null when all three parts are absent.
 */
using System.Linq;
using Renrelia.Hostpanel.Plugins.MercadoPago.Domain.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

internal sealed record MercadoPagoPayer(string? Email, string? Name, MercadoPagoIdentification? Identification)
{
    public const string BrazilCountry = "BR";
    public const int CpfDigits = 11;

    /// <summary>Longest a <c>name</c> may be.</summary>
    public const int MaxNameLength = 250;

    public static MercadoPagoPayer? From(PaymentInstruction instruction)
    {
        var email = Trimmed(instruction.PayerEmail);
        var name = Trimmed(instruction.PayerName);
        var payer = new MercadoPagoPayer(
            email,
            name is null ? null : MercadoPagoText.Limit(name, MaxNameLength),
            IdentificationOf(instruction));

        // With nothing to send, null lets the payer be left out entirely.
        return payer.Email is null && payer.Name is null && payer.Identification is null ? null : payer;
    }

    /// <summary>
    /// The CPF for a Brazilian billing address: the tax id's digits when there are exactly eleven
    /// of them, else null.
    /// </summary>
    private static MercadoPagoIdentification? IdentificationOf(PaymentInstruction instruction)
    {
        // The country is trimmed and compared case-insensitively, so " br " counts as Brazil.
        if (!string.Equals(instruction.BillingCountry?.Trim(), BrazilCountry, StringComparison.OrdinalIgnoreCase)
            || instruction.ClientTaxId is null)
        {
            return null;
        }

        // Every character other than an ASCII digit is dropped, so "123.456.789-09" becomes
        // "12345678909".
        var digits = new string(instruction.ClientTaxId.Where(char.IsAsciiDigit).ToArray());

        // Eleven digits make a CPF, and any other count, such as 14, gives null.
        return digits.Length is CpfDigits ? new MercadoPagoIdentification(MercadoPagoIdentificationType.Cpf, digits) : null;
    }

    /// <summary>
    /// Whitespace-only text counts as absent.
    /// </summary>
    private static string? Trimmed(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
