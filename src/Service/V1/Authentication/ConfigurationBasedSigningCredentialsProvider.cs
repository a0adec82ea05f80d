/*
 * Builds the ordered signing-credential list once at construction and returns that same list on
 * every call. Symmetric keys come first in their configured order, then X509 certificates valid at
 * that moment, latest expiry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Service.V1.Authentication;

internal sealed class ConfigurationBasedSigningCredentialsProvider : ISigningCredentialsProvider
{
    private readonly List<SigningCredentials> _sortedCredentials;

    public ConfigurationBasedSigningCredentialsProvider(IOptions<CmsServiceOauthOptions> options)
    {
        // Validity is judged only here, so a certificate that expires while the process runs stays
        // in the list.
        _sortedCredentials = BuildSortedCredentials(options.Value);
    }

    public ValueTask<IList<SigningCredentials>> GetSigningCredentialsAsync(CancellationToken cancellation = default)
    {
        return ValueTask.FromResult<IList<SigningCredentials>>(_sortedCredentials);
    }

    private static List<SigningCredentials> BuildSortedCredentials(CmsServiceOauthOptions options)
    {
        if (options.SigningCredentials.Count == 0)
        {
            return [];
        }

        var sorted = new List<SigningCredentials>(options.SigningCredentials.Count);

        // Add symmetric keys first (in their original order)
        sorted.AddRange(options.SigningCredentials.Where(c => c.Key is SymmetricSecurityKey));

        // Add valid X509 keys sorted by NotAfter (latest first)
        var now = DateTime.Now;
        // Credentials with other key types, and certificates not yet valid or already expired, are
        // left out; for two valid certificates expiring in 30 and 90 days, the 90-day one comes
        // first.
        sorted.AddRange(options.SigningCredentials
            .Where(c => c.Key is X509SecurityKey x509 && x509.Certificate.NotBefore < now && x509.Certificate.NotAfter > now)
            .OrderByDescending(c => ((X509SecurityKey)c.Key).Certificate.NotAfter));

        return sorted;
    }
}
