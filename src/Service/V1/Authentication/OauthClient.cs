/*
 * An OAuth client as the providers answer it, and the configured form that the configuration
 * binder fills from the Clients list.
 */
namespace Dalnonix.Cms.Service.V1.Authentication;

/// <summary>
/// A client allowed to ask for tokens.
/// </summary>
public interface IOauthClient
{
    /// <summary>
    /// The client's id.
    /// </summary>
    string ClientId { get; }

    /// <summary>
    /// The client's secret.
    /// </summary>
    string ClientSecret { get; }
}

/// <summary>
/// A client configured under the Clients list of <see cref="CmsServiceOauthOptions"/>.
/// </summary>
public class OauthClient : IOauthClient
{
    /// <inheritdoc />
    public string ClientId { get; set; } = string.Empty;

    /// <inheritdoc />
    public string ClientSecret { get; set; } = string.Empty;
}
