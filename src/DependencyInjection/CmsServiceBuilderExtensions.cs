/*
 * Registers the configuration-based OAuth client provider, signing-credentials provider and
 * options post-configure step, then builds CmsServiceOauthOptions from the configuration section
 * followed by the caller's delegate. The options pipeline runs these in order: binding, then the
 * delegate, then post-configure, then data-annotation validation. Code in the delegate therefore
 * sees, and can add to, what configuration supplied. ValidateOnStart makes validation failures
 * surface when the host starts rather than when the options are first read.
 */
using System;
using EPiServer.Extensions.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Authentication;

namespace Dalnonix.Cms.DependencyInjection;

public static partial class CmsServiceBuilderExtensions
{
    /// <summary>
    /// Adds OAuth endpoints to the REST API using default options.
    /// </summary>
    /// <param name="builder">The service builder.</param>
    /// <returns>The service builder for method chaining.</returns>
    public static ICmsServiceBuilder AddOauthEndpoints(this ICmsServiceBuilder builder) => builder.AddOauthEndpoints(static _ => { });

    /// <summary>
    /// Registers configuration based OAuth client and signing credentials providers,
    /// configuring options via an action delegate.
    /// </summary>
    /// <param name="builder">The service builder.</param>
    /// <param name="configure">Delegate to configure OAuth options.</param>
    /// <returns>The service builder for method chaining.</returns>
    public static ICmsServiceBuilder AddOauthConfigurationProvider(this ICmsServiceBuilder builder, Action<CmsServiceOauthOptions> configure)
    {
        // Both arguments are required; a null for either throws ArgumentNullException before
        // anything is registered.
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(configure);

        builder.Services.TryAddEnumerableSingleton<IOauthClientProvider, ConfigurationBasedOauthClientProvider>();
        builder.Services.TryAddEnumerableSingleton<ISigningCredentialsProvider, ConfigurationBasedSigningCredentialsProvider>();
        // Post-configure runs after all Configure calls, so the development-key check sees
        // credentials from both configuration and the delegate.
        builder.Services.TryAddEnumerableSingleton<IPostConfigureOptions<CmsServiceOauthOptions>, CmsServiceOauthOptionsPostConfigure>();

        // Register Options pattern for CmsServiceOauthOptions with configuration binding
        builder.Services.AddOptions<CmsServiceOauthOptions>()
            .BindConfiguration(CmsServiceOauthOptions.ConfigSectionPath)
            // Configure custom settings from provided action
            .Configure(configure)
            // Validate options on application start instead of first resolution
            .ValidateOnStart()
            .ValidateDataAnnotations();

        return builder;
    }
}
