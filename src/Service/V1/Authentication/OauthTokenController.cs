/*
 * The OAuth token endpoint of the CMS REST API: a client-credentials grant that checks the client
 * against the registered client providers and answers a JWT signed with the first credential of the
 * registered signing-credential providers, valid for one hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Service.V1.Authentication;

/// <summary>
/// Issues access tokens to configured clients.
/// </summary>
[Route("api/cms/v1/oauth/token")]
public sealed class OauthTokenController(
    IEnumerable<IOauthClientProvider> clientProviders,
    IEnumerable<ISigningCredentialsProvider> signingCredentialsProviders) : ControllerBase
{
    private const int ExpiresInSeconds = 3600;

    /// <summary>
    /// Answers an access token for a client-credentials grant, or an OAuth error.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> TokenAsync(
        [FromForm(Name = "grant_type")] string? grantType,
        [FromForm(Name = "client_id")] string? clientId,
        [FromForm(Name = "client_secret")] string? clientSecret,
        CancellationToken cancellationToken)
    {
        if (grantType != "client_credentials")
        {
            return BadRequest(new { error = "unsupported_grant_type" });
        }

        IOauthClient? client = null;
        foreach (var provider in clientProviders)
        {
            client ??= await provider.GetAsync(clientId ?? string.Empty, clientSecret ?? string.Empty, cancellationToken);
        }

        if (client is null)
        {
            return BadRequest(new { error = "invalid_client" });
        }

        SigningCredentials? signingCredentials = null;
        foreach (var provider in signingCredentialsProviders)
        {
            signingCredentials ??= (await provider.GetSigningCredentialsAsync(cancellationToken)).FirstOrDefault();
        }

        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = new Dictionary<string, object> { ["client_id"] = client.ClientId },
            Expires = DateTime.UtcNow.AddSeconds(ExpiresInSeconds),
            SigningCredentials = signingCredentials
                ?? throw new InvalidOperationException("No signing credentials are configured for the CMS REST API token endpoint."),
        });

        return Ok(new { access_token = token, token_type = "Bearer", expires_in = ExpiresInSeconds });
    }
}
