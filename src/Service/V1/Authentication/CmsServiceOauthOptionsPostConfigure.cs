/*
 * Runs as a post-configure step each time CmsServiceOauthOptions is built and logs a warning when
 * a development signing key is present outside the Development environment.
 */
using System.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.Service.V1.Authentication;

internal sealed class CmsServiceOauthOptionsPostConfigure(
    ILogger<CmsServiceOauthOptionsPostConfigure> logger,
    IHostEnvironment hostEnvironment) : IPostConfigureOptions<CmsServiceOauthOptions>
{
    /// <summary>
    /// The options name is ignored, so the check applies to every named instance.
    /// </summary>
    public void PostConfigure(string? name, CmsServiceOauthOptions options)
    {
        if (hostEnvironment.IsDevelopment())
        {
            return;
        }

        // Matching is by key id only, so any credential whose id equals the development id
        // triggers the warning, whatever its origin.
        if (options.SigningCredentials.Any(c => c.Kid == CmsServiceOauthOptions.DevelopmentSigningCredentialsKeyId))
        {
            logger.DevelopmentSigningCredentialsBeingUsed();
        }
    }
}

internal static partial class CmsServiceOauthOptionsPostConfigureLoggerExtensions
{
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "CMS REST API is using development signing credentials, generated for CmsServiceOauthOptions via AddDevelopmentSigningCredentials. Do not use these in production environments.")]
    public static partial void DevelopmentSigningCredentialsBeingUsed(this ILogger<CmsServiceOauthOptionsPostConfigure> logger);
}
