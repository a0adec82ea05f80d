/*
 * The builder that the CMS REST API's registration extensions hang off, and its implementation over
 * the host's service collection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Builder for the CMS REST API's services.
/// </summary>
public interface ICmsServiceBuilder
{
    /// <summary>
    /// The host's service collection that registrations are added to.
    /// </summary>
    IServiceCollection Services { get; }
}

internal sealed class CmsServiceBuilder(IServiceCollection services) : ICmsServiceBuilder
{
    public IServiceCollection Services { get; } = services;
}
