/*
 * The host's entry to the CMS REST API registrations, and the OAuth endpoint registration: the token
 * controller as an MVC application part, plus the configuration-based providers behind it.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Authentication;

namespace Dalnonix.Cms.DependencyInjection;

public static partial class CmsServiceBuilderExtensions
{
    /// <summary>
    /// Starts the CMS REST API registrations on the host's service collection.
    /// </summary>
    /// <param name="services">The host's service collection.</param>
    /// <returns>The service builder for method chaining.</returns>
    public static ICmsServiceBuilder AddCmsService(this IServiceCollection services) => new CmsServiceBuilder(services);

    /// <summary>
    /// Adds OAuth endpoints to the REST API, configuring options via an action delegate.
    /// </summary>
    /// <param name="builder">The service builder.</param>
    /// <param name="configure">Delegate to configure OAuth options.</param>
    /// <returns>The service builder for method chaining.</returns>
    public static ICmsServiceBuilder AddOauthEndpoints(this ICmsServiceBuilder builder, Action<CmsServiceOauthOptions> configure)
    {
        builder.Services.AddControllers().AddApplicationPart(typeof(OauthTokenController).Assembly);
        return builder.AddOauthConfigurationProvider(configure);
    }
}
