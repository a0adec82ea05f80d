/*
 * Tests of the OAuth registrations, providers and token endpoint, each through AddCmsService in a
 * test host as a host joins them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using Dalnonix.Cms.DependencyInjection;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Exercises the OAuth registrations, providers and token endpoint through a real WebApplication on
/// the in-memory test server. Each test builds its own app with CreateApp, which seeds one
/// configured client, editor with secret Secret, and routes all log text into the shared
/// _logMessages queue. Service tests resolve providers or options straight from app.Services, while
/// endpoint tests go through PostTokenAsync, which maps controllers and starts the app before
/// posting the form.
/// </summary>
public class OauthTests
{
    /// <summary>
    /// xUnit creates a fresh class instance for every test case, so warning counts never carry over
    /// from one case to the next.
    /// </summary>
    private readonly ConcurrentQueue<string> _logMessages = new();

    /// <summary>
    /// The environment name defaults to Development; the warning test passes Production to show how
    /// the logged output changes.
    /// </summary>
    private WebApplication CreateApp(Action<ICmsServiceBuilder> add, string environmentName = "Development")
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environmentName });
        builder.WebHost.UseTestServer();
        // Index 0 under the Clients key binds exactly one client, which is why the binding test
        // expects a count of 1 before its delegate adds more.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Dalnonix:Cms:Service:Oauth:Clients:0:ClientId"] = "editor",
            ["Dalnonix:Cms:Service:Oauth:Clients:0:ClientSecret"] = "Secret",
        });
        // Clearing the default providers leaves the capturing provider as the only log sink, so
        // the host's output lands only in the queue.
        builder.Logging.ClearProviders().AddProvider(new CapturingLoggerProvider(_logMessages));
        // The caller picks which registrations to chain onto the builder that AddCmsService
        // returns.
        add(builder.Services.AddCmsService());
        return builder.Build();
    }

    private static async Task<HttpResponseMessage> PostTokenAsync(WebApplication app, string grantType, string clientSecret)
    {
        // Mapping and starting happen here and not in CreateApp, so tests that only resolve
        // services never start the server.
        app.MapControllers();
        await app.StartAsync();
        // client_id is always editor, the one configured client; only the grant type and secret
        // change between cases.
        return await app.GetTestClient().PostAsync("/api/cms/v1/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = grantType,
            ["client_id"] = "editor",
            ["client_secret"] = clientSecret,
        }));
    }

    [Fact]
    public async Task ConfigurationProvider_BindsClientsThenRunsDelegate()
    {
        int? boundClients = null;
        // The delegate records how many clients are already present when it runs, then appends a
        // second client.
        await using var app = CreateApp(b => b.AddOauthConfigurationProvider(o =>
        {
            boundClients = o.Clients.Count;
            o.Clients.Add(new OauthClient { ClientId = "importer", ClientSecret = "other" });
        }));

        var clients = await app.Services.GetRequiredService<IOauthClientProvider>().ListAsync();

        // A count of 1 shows configuration was bound before the delegate ran; a delegate that ran
        // first would see 0.
        Assert.Equal(1, boundClients);
        // Listing order is expected to be the bound client first, then the one the delegate added.
        Assert.Equal(["editor", "importer"], clients.Select(c => c.ClientId));
        // Both a null builder and a null delegate are expected to throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => ((ICmsServiceBuilder)null!).AddOauthConfigurationProvider(_ => { }));
        Assert.Throws<ArgumentNullException>(() => new ServiceCollection().AddCmsService().AddOauthConfigurationProvider(null!));
    }

    /// <summary>
    /// Secret matches; secret in lowercase must fail, so the comparison is case-sensitive; an empty
    /// secret must fail too.
    /// </summary>
    [Theory]
    [InlineData("Secret", true)]
    [InlineData("secret", false)]
    [InlineData("", false)]
    public async Task ClientProvider_MatchesIdAndSecretOrdinally(string secret, bool found)
    {
        await using var app = CreateApp(b => b.AddOauthConfigurationProvider(_ => { }));

        var client = await app.Services.GetRequiredService<IOauthClientProvider>().GetAsync("editor", secret);

        // When no client comes back, client?.ClientId is null, the comparison yields false, and
        // that matches the not-found cases.
        Assert.Equal(found, client?.ClientId == "editor");
    }

    [Fact]
    public void DevelopmentSigningCredentials_AddOne256BitHmacKey()
    {
        var options = new CmsServiceOauthOptions();
        options.AddDevelopmentSigningCredentials();

        var credentials = Assert.Single(options.SigningCredentials);
        // KeySize is reported in bits, so 256 here means a 32-byte HMAC key.
        Assert.Equal(("development_key", SecurityAlgorithms.HmacSha256, 256), (credentials.Kid, credentials.Algorithm, credentials.Key.KeySize));
    }

    [Theory]
    [InlineData("Production", 1)]
    [InlineData("Development", 0)]
    public async Task PostConfigure_WarnsOfDevelopmentKeyOutsideDevelopment(string environmentName, int warnings)
    {
        await using var app = CreateApp(b => b.AddOauthConfigurationProvider(o => o.AddDevelopmentSigningCredentials()), environmentName);

        // Reading Value runs the options pipeline, post-configuration included, and that is when
        // the warning gets logged.
        _ = app.Services.GetRequiredService<IOptions<CmsServiceOauthOptions>>().Value;

        Assert.Equal(warnings, _logMessages.Count(m => m.Contains("development signing credentials")));
    }

    [Fact]
    public async Task SigningCredentialsProvider_OrdersSymmetricThenValidCertificatesByExpiry()
    {
        var now = DateTimeOffset.Now;
        // Builds a self-signed ECDsa certificate valid from now plus notBeforeDays to now plus
        // notAfterDays.
        SigningCredentials Certificate(int notBeforeDays, int notAfterDays) => new(
            new X509SecurityKey(new CertificateRequest("CN=test", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSelfSigned(now.AddDays(notBeforeDays), now.AddDays(notAfterDays))),
            SecurityAlgorithms.EcdsaSha256);
        var in30Days = Certificate(-1, 30);
        var in90Days = Certificate(-1, 90);
        var symmetric = new SigningCredentials(new SymmetricSecurityKey(new byte[32]), SecurityAlgorithms.HmacSha256);
        // The mix covers two valid certificates, one expired (-10 to -1 days), one not yet valid
        // (1 to 10 days), one symmetric key and one bare RSA key with no certificate.
        SigningCredentials[] configured = [in30Days, Certificate(-10, -1), symmetric, Certificate(1, 10), in90Days,
            new SigningCredentials(new RsaSecurityKey(RSA.Create()), SecurityAlgorithms.RsaSha256)];
        await using var app = CreateApp(b => b.AddOauthConfigurationProvider(o => configured.ToList().ForEach(o.SigningCredentials.Add)));

        var sorted = await app.Services.GetRequiredService<ISigningCredentialsProvider>().GetSigningCredentialsAsync();

        // The symmetric key is expected first, then the valid certificates with the latest expiry
        // first, 90 days before 30; the expired, not-yet-valid and RSA entries are expected to be
        // left out.
        Assert.Equal([symmetric, in90Days, in30Days], sorted);
    }

    [Fact]
    public async Task TokenEndpoint_IssuesTokenThatVerifiesAgainstSigningKey()
    {
        var key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
        await using var app = CreateApp(b => b.AddOauthEndpoints(o => o.SigningCredentials.Add(new SigningCredentials(key, SecurityAlgorithms.HmacSha256))));

        var response = await PostTokenAsync(app, "client_credentials", "Secret");
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        // Issuer and audience checks are turned off because the controller's token descriptor sets
        // neither.
        var result = await new JsonWebTokenHandler().ValidateTokenAsync(body.GetProperty("access_token").GetString(),
            new TokenValidationParameters { IssuerSigningKey = key, ValidateIssuer = false, ValidateAudience = false });

        Assert.True(result.IsValid);
        Assert.Equal("editor", result.Claims["client_id"]);
        // expires_in is expected to be 3600 seconds, one hour.
        Assert.Equal(("Bearer", 3600), (body.GetProperty("token_type").GetString(), body.GetProperty("expires_in").GetInt32()));
    }

    [Theory]
    [InlineData("password", "Secret", "unsupported_grant_type")]
    [InlineData("client_credentials", "secret", "invalid_client")]
    public async Task TokenEndpoint_AnswersOauthErrors(string grantType, string clientSecret, string error)
    {
        // No signing credentials are added, which is enough here: both error responses return
        // before the controller looks for credentials.
        await using var app = CreateApp(b => b.AddOauthEndpoints());

        var response = await PostTokenAsync(app, grantType, clientSecret);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(error, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
    }

    /// <summary>
    /// One object serves as both the provider and the logger for every category, and it renders
    /// each entry through the supplied formatter.
    /// </summary>
    private sealed class CapturingLoggerProvider(ConcurrentQueue<string> messages) : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            messages.Enqueue(formatter(state, exception));

        public void Dispose()
        {
        }
    }
}
