extern alias admin;
using admin::TELTARO.BIHub.API.Admin.Controllers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BIHub.Tests;

// The Admin API as it starts (environment Production, as `dotnet run` without launch settings).
public class AdminApiFactory : WebApplicationFactory<TenantController>
{
    /// <summary>
    /// WebApplicationFactory defaults to Development; Production keeps the startup of a plain run,
    /// licence check included.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");
}

public class AdminApiTests(AdminApiFactory factory) : IClassFixture<AdminApiFactory>
{
    [Fact]
    public async Task AdminRequestIsRefusedAtTheLicenceCheck()
    {
        // the licence host is fixed in LicenseValidator and unreachable here: the request stops there, before any controller
        var refusal = await Assert.ThrowsAsync<HttpRequestException>(() => factory.CreateClient().GetAsync("/tenants"));

        // The stack trace places the failure in the licence check.
        Assert.Contains("LicenseValidator", refusal.StackTrace);
    }
}
