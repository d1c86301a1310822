using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.MercadoPago.Domain;

/// <summary>
/// The invoice's lines as the buyer's "Items" (<c>items</c>).
/// </summary>
internal static class MercadoPagoItems
{
    /// <summary>
    /// Most lines listed one by one; an invoice with more is sent as a single item.
    /// </summary>
    public const int MaxLines = 20;

    /// <summary>Longest a <c>title</c> may be.</summary>
    public const int MaxTitleLength = 250;

    private const string InvoiceTitlePrefix = "Invoice ";
    private const int SingleQuantity = 1;

    /// <summary>
    /// Falls back to one item for the whole amount unless every line can be listed exactly, for
    /// example with 25 lines.
    /// </summary>
    public static IReadOnlyList<MercadoPagoItem> From(PaymentInstruction instruction) =>
        FromLines(instruction) ?? [Single(instruction)];

    private static MercadoPagoItem Single(PaymentInstruction instruction)
    {
        var title = string.IsNullOrWhiteSpace(instruction.Description)
            ? InvoiceTitlePrefix + instruction.OrderNumber
            : instruction.Description.Trim();

        return new MercadoPagoItem(MercadoPagoText.Limit(title, MaxTitleLength), SingleQuantity, instruction.AmountMinor);
    }

    private static List<MercadoPagoItem>? FromLines(PaymentInstruction instruction)
    {
        if (instruction.Lines is not { Count: > 0 and <= MaxLines } lines)
        {
            return null;
        }

        var items = new List<MercadoPagoItem>(lines.Count);
        // Held as decimal because an int quantity times a long amount can overflow long
        // arithmetic.
        decimal total = 0;

        foreach (var line in lines)
        {
            // One unusable line drops the whole list, so items never cover only part of the
            // invoice. A fractional quantity such as 1.5 also fails here.
            if (line is null
                || string.IsNullOrWhiteSpace(line.Description)
                || line.UnitAmountMinor <= 0
                || line.Quantity < decimal.One
                || line.Quantity > int.MaxValue
                || decimal.Truncate(line.Quantity) != line.Quantity)
            {
                return null;
            }

            var quantity = (int)line.Quantity;
            total += quantity * (decimal)line.UnitAmountMinor;

            // A sum past the amount charged means an imported line or a discount, and "Items"
            // listed this way would contradict what the buyer is asked to pay.
            if (total > instruction.AmountMinor)
            {
                return null;
            }

            items.Add(new MercadoPagoItem(
                MercadoPagoText.Limit(line.Description.Trim(), MaxTitleLength),
                quantity,
                line.UnitAmountMinor));
        }

        // A sum short of the charge, for example lines totalling 900 on 1000, also falls back to
        // the single item.
        return total == instruction.AmountMinor ? items : null;
    }
}
