using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using JaltaZo.WebApi;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace JaltaZo.Tests;

/// <summary>
/// Starts the check scan server stand-in on a free loopback port for the tests of one class.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; }

    public string Address => App.Urls.First();

    public Task InitializeAsync()
    {
        // With port 0, the OS chooses a free port, and Address reads the bound address back from
        // App.Urls once StartAsync has finished.
        App = CheckScanServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
        return App.StartAsync();
    }

    public Task DisposeAsync() => App.StopAsync();
}

// CheckScanApi keeps its server and credentials in static fields, so these tests run one at a time.
public class CheckScanApiTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;

    public CheckScanApiTests(ServerFixture server)
    {
        this.server = server;
    }

    private async Task<ApiResult<ApiMessage>> SignIn(string address, string password)
    {
        Properties.Settings.Default.ServerAddress = address;
        ApiResult<ApiMessage> result = null;
        await CheckScanApi.Authenticate("church", "demo", password, r => result = r);
        return result;
    }

    [Fact]
    public async Task SignInTellsARightPasswordAWrongOneAndNoServerApart()
    {
        var right = await SignIn(server.Address, "demo-password");
        Assert.True(right.Success);
        Assert.False(right.Data.HasError());
        Assert.Equal(1, right.Data.Id);
        Assert.Equal("Demo User", right.Data.Data);

        var wrong = await SignIn(server.Address, "wrong");
        // A wrong password still succeeds at the HTTP level, because Authenticate answers 200 with
        // Error 1; the failure shows only through HasError.
        Assert.True(wrong.Success);
        Assert.True(wrong.Data.HasError());
        Assert.NotEmpty(wrong.Data.Data);

        // Binding a listener to port 0 and then stopping it yields a port that was just free, so
        // nothing answers there and the call itself fails.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var nobody = await SignIn($"http://127.0.0.1:{closedPort}", "demo-password");
        Assert.False(nobody.Success);
    }

    [Fact]
    public async Task TheServersBundlesAreListed()
    {
        await SignIn(server.Address, "demo-password");
        List<Bundle> bundles = null;

        await CheckScanApi.GetBundles(r => bundles = r.Data.ReadData<List<Bundle>>());

        var bundle = Assert.Single(bundles);
        Assert.Equal("1: Checks", bundle.Text);
    }

    [Fact]
    public async Task AnAddedPatternIsListed()
    {
        await SignIn(server.Address, "demo-password");
        var pattern = "^t(?<routing>[0-9]+)t\\s*(?<account>[0-9\\-]+)o\\s*(?<check>[0-9]+)$";
        List<string[]> patterns = null;

        await CheckScanApi.AddPattern("First Bank & Trust", pattern, r => Assert.True(r.Success));
        await CheckScanApi.GetPatterns(p => patterns = p);

        // Contains rather than Single is used because the server's pattern list lives for the
        // whole fixture. The ampersand and the backslashes must survive the trip to the server and
        // back for this to match.
        Assert.Contains(patterns, p => p[0] == "First Bank & Trust" && p[1] == pattern);
    }

    [Fact]
    public async Task PatternsRefusedOrAnsweredWithoutAnEnvelopeAreAnError()
    {
        await SignIn(server.Address, "wrong");
        Exception error = null;

        // With the wrong password, the middleware answers 401 before the route runs, and that
        // answer must reach the error callback.
        await CheckScanApi.GetPatterns(p => { }, e => error = e);

        Assert.NotNull(error);

        // An address where no check scan API answers gives a bare 404.
        await SignIn(server.Address + "/nowhere", "demo-password");
        error = null;

        await CheckScanApi.GetPatterns(p => { }, e => error = e);

        Assert.NotNull(error);
    }
}
