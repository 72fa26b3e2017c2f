extern alias admin;
using System.Security.Claims;
using admin::TELTARO.BIHub.API.Admin.Controllers;
using admin::TELTARO.BIHub.API.Admin.Interface;
using admin::TELTARO.BIHub.API.Admin.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace BIHub.Tests;

// The Admin API as it starts (environment Production, as `dotnet run` without launch settings).
public class AdminApiFactory : WebApplicationFactory<TenantController>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");
}

public class AdminApiTests(AdminApiFactory factory) : IClassFixture<AdminApiFactory>
{
    [Fact]
    public async Task AdminRequestIsRefusedAtTheLicenceCheck()
    {
        // the licence host is fixed in LicenseValidator and unreachable here: the request stops there, before any controller
        var refusal = await Assert.ThrowsAsync<HttpRequestException>(() => factory.CreateClient().GetAsync("/tenants"));

        Assert.Contains("LicenseValidator", refusal.StackTrace);
    }

    [Fact]
    public async Task ListTenantsBehindTheLicenceCheck()
    {
        using var scope = factory.Services.CreateScope();
        var tenants = scope.ServiceProvider.GetRequiredService<ITenantRepository>();
        var tenant = new TenantModel { TenantId = Guid.NewGuid(), TenantName = "Tenant " + Guid.NewGuid().ToString("N")[..8], ServicePrincipalProfileId = Guid.NewGuid() };
        await tenants.CreateTenant(tenant);
        try
        {
            var httpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            httpContext.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", Guid.NewGuid().ToString())], "Bearer"));
            httpContext.Features.Set(new RequestTelemetry());
            var controller = ActivatorUtilities.CreateInstance<TenantController>(scope.ServiceProvider);
            controller.ControllerContext = new ControllerContext { HttpContext = httpContext };

            var result = (await controller.GetTenant()).Result;

            var listed = Assert.IsAssignableFrom<IEnumerable<TenantModel>>(Assert.IsType<OkObjectResult>(result).Value);
            Assert.Contains(listed, t => t.TenantId == tenant.TenantId && t.TenantName == tenant.TenantName);
        }
        finally
        {
            await tenants.DeleteTenant(tenant.TenantId);
        }
    }
}
