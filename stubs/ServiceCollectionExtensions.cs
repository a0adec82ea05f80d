/*
 * Stand-in for the outside library whose namespace CmsServiceBuilderExtensions imports; that library
 * is not served by the package registry. It holds only the one member the project calls and hands
 * it on to TryAddEnumerable of Microsoft.Extensions.DependencyInjection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EPiServer.Extensions.Internal;

/// <summary>
/// Registration helpers for <see cref="IServiceCollection"/>.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds a singleton implementation of an enumerable service unless that implementation is
    /// already registered for the service.
    /// </summary>
    /// <returns>The service collection for method chaining.</returns>
    public static IServiceCollection TryAddEnumerableSingleton<TService, TImplementation>(this IServiceCollection services)
        where TService : class
        where TImplementation : class, TService
    {
        services.TryAddEnumerable(ServiceDescriptor.Singleton<TService, TImplementation>());
        return services;
    }
}
