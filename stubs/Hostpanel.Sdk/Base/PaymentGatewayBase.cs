// Stands in for the hosting panel's SDK: the base class the panel's payment gateways derive from.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>Gives a gateway the settings the admin saved for its plug-in.</summary>
public abstract class PaymentGatewayBase
{
    private readonly IConfigurationSection _settings;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pluginId);
        ArgumentNullException.ThrowIfNull(configuration);
        _settings = configuration.GetSection("Plugins:" + pluginId);
    }

    /// <summary>The saved setting of that name, or null when none was saved.</summary>
    protected string? GetConfig(string key) => _settings[key];
}
