/*
 * Exercises the Admin API's branding controller against the database and against Blob storage
 * reached through the app's own token manager. Each test first empties BrandDetails, so at most
 * one branding row exists while it runs. It then checks both the controller's answers and whether
 * the logo blob exists at the URL the controller returned.
 */
extern alias admin;
using admin::TELTARO.BIHub.API.Admin.Controllers;
using admin::TELTARO.BIHub.API.Admin.Interface;
using admin::TELTARO.BIHub.API.Admin.Models;
using Microsoft.Extensions.DependencyInjection;
using static BIHub.Tests.AdminJobTests;
using static BIHub.Tests.UserApiFixture;

namespace BIHub.Tests;

public class AdminBrandingTests(AdminJobFactory factory) : IClassFixture<AdminJobFactory>
{
    /// <summary>
    /// Logo content as a data URL; every add or update with an accepted image type stores it under
    /// a new blob URL.
    /// </summary>
    const string Png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

    /// <summary>
    /// The blob name is everything after "/branding/" in the logo URL, which is why 10, that
    /// marker's length, is added to its index; the check runs in a fresh scope of the app's
    /// container.
    /// </summary>
    Task<bool> BlobExists(string url) => factory.Services.CreateScope().ServiceProvider.GetRequiredService<ITokenManager>()
        .GetBlobClient(url[(url.IndexOf("/branding/") + 10)..]).ExistsAsync().ContinueWith(t => t.Result.Value);

    [Fact]
    public async Task J01_Branding_is_added_with_its_logo_read_updated_and_deleted()
    {
        await Sql("DELETE FROM BrandDetails");
        // An unknown image extension is refused with 400, and the valid add that follows answers
        // 201.
        Assert.Equal(400, Code(await Controller<BrandingDetailController>(factory).AddBrandingDetail(new PostBrandingModel { BrandName = "Contoso", Base64String = Png, ImageExtension = "tiff" })));

        var added = Ok(await Controller<BrandingDetailController>(factory).AddBrandingDetail(new PostBrandingModel { BrandName = "Contoso", Base64String = Png, ImageExtension = "png" }), 201);
        Assert.True(await BlobExists(added.LogoUrl));
        Assert.Equal(added.LogoUrl, Ok(await Controller<BrandingDetailController>(factory).GetBrandingDetail()).LogoUrl);
        // An update carrying only a name keeps the stored logo URL; one carrying new image data
        // gets a new URL, and the old blob is deleted, as the tuple below checks.
        var renamed = Ok(await Controller<BrandingDetailController>(factory).UpdateBrandingDetail(new PostBrandingModel { BrandName = "Fabrikam" }));
        Assert.Equal(("Fabrikam", added.LogoUrl), (renamed.BrandName, renamed.LogoUrl));
        var relogo = Ok(await Controller<BrandingDetailController>(factory).UpdateBrandingDetail(new PostBrandingModel { BrandName = "Fabrikam", Base64String = Png, ImageExtension = "gif" }));
        Assert.Equal(("gif", false, true), (Ok(await Controller<BrandingDetailController>(factory).GetBrandingDetail()).ImageExtension, await BlobExists(added.LogoUrl), await BlobExists(relogo.LogoUrl)));

        // Delete removes the blob; afterwards the read answers with a null body rather than an
        // error status, and a second delete gives 404.
        Ok(await Controller<BrandingDetailController>(factory).DeleteBrandingDetail());
        Assert.False(await BlobExists(relogo.LogoUrl));
        Assert.Null(Ok(await Controller<BrandingDetailController>(factory).GetBrandingDetail()));
        Assert.Equal(404, Code(await Controller<BrandingDetailController>(factory).DeleteBrandingDetail()));
    }

    [Theory]
    [InlineData(Png, "tiff", 400)]
    [InlineData("data:image/png;base64,not base64!", "png", 500)]
    public async Task A_logo_update_with_an_unknown_image_type_or_invalid_data_is_refused_and_keeps_the_logo(string base64, string extension, int status)
    {
        await Sql("DELETE FROM BrandDetails");
        var added = Ok(await Controller<BrandingDetailController>(factory).AddBrandingDetail(new PostBrandingModel { BrandName = "Contoso", Base64String = Png, ImageExtension = "png" }), 201);

        // The first case fails on the extension (400), the second on data that is not valid base64
        // (500); in both, the stored URL, extension and blob stay as they were.
        Assert.Equal(status, Code(await Controller<BrandingDetailController>(factory).UpdateBrandingDetail(new PostBrandingModel { BrandName = "Contoso", Base64String = base64, ImageExtension = extension })));

        Assert.True(await BlobExists(added.LogoUrl));
        var kept = Ok(await Controller<BrandingDetailController>(factory).GetBrandingDetail());
        Assert.Equal((added.LogoUrl, "png"), (kept.LogoUrl, kept.ImageExtension));
    }
}
