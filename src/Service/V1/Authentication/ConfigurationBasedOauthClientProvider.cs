/*
 * Answers client lookups from the Clients list in the options, which is read once at construction,
 * so later configuration changes are not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.Service.V1.Authentication;

internal sealed class ConfigurationBasedOauthClientProvider : IOauthClientProvider
{
    private readonly CmsServiceOauthOptions _options;

    public ConfigurationBasedOauthClientProvider(IOptions<CmsServiceOauthOptions> options)
    {
        _options = options.Value;
    }

    public Task<IOauthClient?> GetAsync(string clientId, string clientSecret, CancellationToken cancellationToken = default)
    {
        // A null or empty id or secret returns null without searching, so a configured client with
        // an empty secret can never be matched.
        if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
        {
            return Task.FromResult<IOauthClient?>(null);
        }

        // Both id and secret must match with ordinal, case-sensitive comparison; the first match
        // wins if entries repeat, and null means no match.
        return Task.FromResult<IOauthClient?>(_options.Clients.FirstOrDefault(c =>
            c.ClientId.Equals(clientId, StringComparison.Ordinal)
            && c.ClientSecret.Equals(clientSecret, StringComparison.Ordinal)));
    }

    public Task<IEnumerable<IOauthClient>> ListAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IEnumerable<IOauthClient>>(_options.Clients);
    }
}
