/*
 * The lookups of OAuth clients and token signing credentials that the token endpoint reads.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Service.V1.Authentication;

/// <summary>
/// Looks up the clients allowed to ask for tokens.
/// </summary>
public interface IOauthClientProvider
{
    /// <summary>
    /// Answers the client whose id and secret match, or null.
    /// </summary>
    Task<IOauthClient?> GetAsync(string clientId, string clientSecret, CancellationToken cancellationToken = default);

    /// <summary>
    /// Answers all known clients.
    /// </summary>
    Task<IEnumerable<IOauthClient>> ListAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Supplies the credentials that tokens are signed with, preferred first.
/// </summary>
public interface ISigningCredentialsProvider
{
    /// <summary>
    /// Answers the signing credentials, preferred first.
    /// </summary>
    ValueTask<IList<SigningCredentials>> GetSigningCredentialsAsync(CancellationToken cancellation = default);
}
