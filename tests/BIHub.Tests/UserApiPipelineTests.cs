/*
 * Starts the API in memory through WebApplicationFactory, which uses the assembly of
 * BrandingDetailController as its entry point, and checks that an anonymous GET of /branding is
 * answered with 401.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using TELTARO.BIHub.API.Controllers;

namespace BIHub.Tests;

public class UserApiPipelineTests : IClassFixture<WebApplicationFactory<BrandingDetailController>>
{
    private readonly WebApplicationFactory<BrandingDetailController> _factory;

    public UserApiPipelineTests(WebApplicationFactory<BrandingDetailController> factory) => _factory = factory;

    [Fact]
    public async Task AnonymousRequestToAuthorizedRouteIsRefused()
    {
        var response = await _factory.CreateClient().GetAsync("/branding");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
