using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Panda.Monitor.Infrastructure;

namespace Panda.Monitor.Web.Tests;

/// <summary>
/// The program on a freshly created test database (TEST_DB, default panda_monitor_test).
/// </summary>
public class AppFixture : WebApplicationFactory<Program>
{
    public static readonly string Database = Environment.GetEnvironmentVariable("TEST_DB") ?? "panda_monitor_test";

    public AppFixture()
    {
        Environment.SetEnvironmentVariable("WorkflowDbType", "MySql");
        Environment.SetEnvironmentVariable("WorkflowConnectionString",
            $"Server=127.0.0.1;Port=3306;Database={Database};Uid=monitor;Pwd=monitor;SslMode=Disabled;AllowPublicKeyRetrieval=true");
        Query(db =>
        {
            db.Database.EnsureDeleted();
            return db.Database.EnsureCreated();
        });
    }

    public void Seed(params object[] rows) => Query(db =>
    {
        db.AddRange(rows);
        return db.SaveChanges();
    });

    public T Query<T>(Func<BaseDBContext, T> read)
    {
        using var scope = Services.CreateScope();
        return read(scope.ServiceProvider.GetRequiredService<BaseDBContext>());
    }

    /// <summary>
    /// The answer's text, with ' for ", of a GET of url (under /api/ unless it starts with /), or of a POST of body
    /// (JSON, or the HttpContent given); fails unless it succeeds.
    /// </summary>
    public async Task<string> Api(string url, object body = null)
    {
        var c = CreateClient();
        url = url.StartsWith('/') ? url : "/api/" + url;
        var r = body == null ? await c.GetAsync(url) : await c.PostAsync(url, body as HttpContent ?? JsonContent.Create(body));
        return (await r.EnsureSuccessStatusCode().Content.ReadAsStringAsync()).Replace('"', '\'');
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
