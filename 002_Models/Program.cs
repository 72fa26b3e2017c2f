/*
 * Builds and runs the Admin BI Hub web API. It stores the BIHub connection string in a static
 * field, then registers controllers with Newtonsoft JSON, API versioning, JWT bearer
 * authentication, telemetry and the admin services and repositories. The pipeline runs the license
 * check first, then authentication and authorization, then the controllers. Every application
 * service here is registered as scoped, so each request gets its own instances.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Newtonsoft.Json.Converters;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Middlewares;
using TELTARO.BIHub.API.Admin.Repository;
using TELTARO.BIHub.API.Admin.Service;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;
// This is set before the host is built, so it holds its value by the first request. A missing
// BIHub entry leaves it null.
SQLConstants.CONNECTION_STRING = configuration.GetConnectionString("BIHub");

// Newtonsoft: the responses carry Power BI model types (GroupUsers, Groups, ServicePrincipalProfiles)
builder.Services.AddControllers().AddNewtonsoftJson(options => options.SerializerSettings.Converters.Add(new StringEnumConverter()));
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

// Unlike in the user API, the SQL connector and the Power BI client wrapper are scoped here rather
// than singletons.
builder.Services.AddScoped<ISQLConnector, SQLConnector>();
builder.Services.AddScoped<IExecuteProcedure, ExecuteProcedure>();
builder.Services.AddScoped<ICustomTelemetry, CustomTelemetry>();
builder.Services.AddScoped<IPowerBIClientWrapper, PowerBIClientWrapper>();
builder.Services.AddScoped<ITokenManager, TokenManager>();
builder.Services.AddScoped<IArmClientWrapper, ArmClientWrapper>();
builder.Services.AddScoped<IAssetRepository, AssetRepository>();
builder.Services.AddScoped<IBrandingDetailRepository, BrandingDetailRepository>();
builder.Services.AddScoped<IBrandingDetailService, BrandingDetailService>();
builder.Services.AddScoped<ICapacityRepository, CapacityRepository>();
builder.Services.AddScoped<ICapacityService, CapacityService>();
builder.Services.AddScoped<ICleanUpRepository, CleanUpRepository>();
builder.Services.AddScoped<ICleanUpService, CleanUpService>();
builder.Services.AddScoped<IGroupRepository, GroupRepository>();
builder.Services.AddScoped<IGroupService, GroupService>();
builder.Services.AddScoped<IRoleRepository, RoleRepository>();
builder.Services.AddScoped<IRoleService, RoleService>();
builder.Services.AddScoped<ITenantRepository, TenantRepository>();
builder.Services.AddScoped<ITenantService, TenantService>();
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IThemeRepository, ThemeRepository>();
builder.Services.AddScoped<IThemeService, ThemeService>();
builder.Services.AddScoped<ITraceRepository, TraceRepository>();
builder.Services.AddScoped<ITraceService, TraceService>();
builder.Services.AddScoped<IWorkspaceService, WorkspaceService>();
builder.Services.AddScoped<IWorkspaceRoleAssignmentRepository, WorkspaceRoleAssignmentRepository>();
builder.Services.AddScoped<IWorkspaceRoleAssignmentService, WorkspaceRoleAssignmentService>();

var app = builder.Build();
// LicenseValidator runs before authentication, so it cannot rely on an authenticated user. If it
// ends a request without calling the next step, authentication, authorization and the controller
// never run.
app.UseMiddleware<LicenseValidator>();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();
