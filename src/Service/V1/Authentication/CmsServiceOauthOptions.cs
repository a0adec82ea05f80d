/*
 * Holds the OAuth clients and token signing credentials that the configuration-based providers
 * read, plus a helper that adds a random development key.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Service.V1.Authentication;

public class CmsServiceOauthOptions
{
    internal const string ConfigSectionPath = "Dalnonix:Cms:Service:Oauth";
    /// <summary>
    /// The post-configure step looks for this key id to warn when the development key is used
    /// outside the Development environment.
    /// </summary>
    internal const string DevelopmentSigningCredentialsKeyId = "development_key";

    public IList<OauthClient> Clients { get; } = [];

    /// <summary>
    /// One or more credentials used to sign tokens issued to REST API users.
    /// </summary>
    public IList<SigningCredentials> SigningCredentials { get; } = [];

    /// <summary>
    /// Adds one in-memory symmetric key for development usage.
    /// Only call this in local development environments.
    /// </summary>
    public void AddDevelopmentSigningCredentials()
    {
        // 32 random bytes give a 256-bit key for HMAC-SHA256; it lives only in memory, so each
        // process start gets a new key.
        var key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32))
        {
            KeyId = DevelopmentSigningCredentialsKeyId // Used for detection
        };

        SigningCredentials.Add(new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
    }
}
