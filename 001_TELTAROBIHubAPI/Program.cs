/*
 * Builds and runs the user-facing BI Hub web API. It stores the BIHub connection string in a
 * static field, then registers controllers, API versioning, JWT bearer authentication, telemetry
 * and the service and repository pairs, and starts the request pipeline. Controllers receive the
 * implementations behind each interface through dependency injection. Scoped registrations give
 * each request its own instance, and singletons give one instance for the whole process.
 * Authentication runs before authorization so the user is known when access is checked.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using System.Text.Json.Serialization;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Repository;
using TELTARO.BIHub.API.Service;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;
// The connection string goes into a static field before the host is built, so code reading
// SQLConstants.CONNECTION_STRING sees it from the first request on. A missing BIHub entry leaves
// it null.
SQLConstants.CONNECTION_STRING = configuration.GetConnectionString("BIHub");

// Enums are written as their names, for example BookmarkType.shared as "shared" rather than 1.
builder.Services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
builder.Services.AddApiVersioning(options =>
{
    options.DefaultApiVersion = new ApiVersion(1, 0);
    // A request that names no API version is handled as version 1.0.
    options.AssumeDefaultVersionWhenUnspecified = true;
}).AddMvc();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    // Tokens are checked against this authority's issuer metadata and must carry this audience.
    options.Authority = configuration["Authentication:Authority"];
    options.Audience = configuration["Authentication:Audience"];
});
builder.Services.AddAuthorization();
builder.Services.AddApplicationInsightsTelemetry();
builder.Services.AddHttpContextAccessor();

builder.Services.AddScoped<UtilityService>();
builder.Services.AddScoped<ICustomTelemetry, CustomTelemetry>();
// The SQL connector, the Power BI client wrapper and blob storage are singletons, so one instance
// serves every request, concurrently.
builder.Services.AddSingleton<ISQLConnector, SQLConnector>();
builder.Services.AddScoped<IExecuteProcedure, ExecuteProcedure>();
builder.Services.AddSingleton<IPowerBIClientWrapper, PowerBIClientWrapper>();
builder.Services.AddSingleton<IBlobStorage, BlobStorage>();
builder.Services.AddScoped<ITokenManager, TokenManager>();
builder.Services.AddScoped<IBookmarkService, BookmarkService>();
builder.Services.AddScoped<IBookmarkRepository, BookmarkRepository>();
builder.Services.AddScoped<IBrandingDetailService, BrandingDetailService>();
builder.Services.AddScoped<IBrandingDetailRepository, BrandingDetailRepository>();
builder.Services.AddScoped<IDashboardService, DashboardService>();
builder.Services.AddScoped<IDashboardRepository, DashboardRepository>();
builder.Services.AddScoped<IDatasetService, DatasetService>();
builder.Services.AddScoped<IDatasetRepository, DatasetRepository>();
builder.Services.AddScoped<IEmbedConfigService, EmbedConfigService>();
builder.Services.AddScoped<IEmbedConfigRepository, EmbedConfigRepository>();
builder.Services.AddScoped<IAssetRepository, AssetRepository>();
builder.Services.AddScoped<IExportService, ExportService>();
builder.Services.AddScoped<IExportRepository, ExportRepository>();
builder.Services.AddScoped<IReportService, ReportService>();
builder.Services.AddScoped<IReportRepository, ReportRepository>();
builder.Services.AddScoped<IReportSubscriptionService, ReportSubscriptionService>();
builder.Services.AddScoped<IReportSubscriptionRepository, ReportSubscriptionRepository>();
builder.Services.AddScoped<IThemeService, ThemeService>();
builder.Services.AddScoped<IThemeRepository, ThemeRepository>();
builder.Services.AddScoped<IUserDetailService, UserDetailService>();
builder.Services.AddScoped<IUserDetailRepository, UserDetailRepository>();

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();
