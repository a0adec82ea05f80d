/*
 * Example host: serves the CMS REST API's OAuth token endpoint for the clients in appsettings.json,
 * signing with a development key.
 */
using Dalnonix.Cms.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCmsService().AddOauthEndpoints(o => o.AddDevelopmentSigningCredentials());

var app = builder.Build();
app.MapControllers();
app.Run();
