// Stands in for the hosting panel's SDK: the services the panel offers its payment plug-ins.
namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>What a payment plug-in may ask of the panel.</summary>
public interface IPluginHostPaymentApi
{
    /// <summary>Asks the panel to read that order's status again.</summary>
    Task RequestOrderReadAsync(string orderReference, CancellationToken ct);
}
