// Host of the email service, in place of the Azure Functions host: the WebJobs SDK indexes both function
// classes and runs the timer on its schedule; a minimal HTTP front serves the HTTP function as the Functions
// host does (route /api/SendEmailTrigger, function-key check for AuthorizationLevel.Function) and no more.
using Microsoft.AspNetCore.Mvc;
using Microsoft.Azure.WebJobs;
using Microsoft.Azure.WebJobs.Host;
using TELTARO.BIHub.EmailService;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
// "Values" are the app settings, which Azure puts into the process environment (managed identity for the Azure SDKs).
foreach (var (name, value) in builder.Configuration.GetSection("Values").AsEnumerable(makePathsRelative: true))
    if (value != null && Environment.GetEnvironmentVariable(name) == null) Environment.SetEnvironmentVariable(name, value);

builder.Host.ConfigureWebJobs(webJobs => webJobs.AddTimers().AddHttp(o => o.SetResponse = (req, result) => req.HttpContext.Items[nameof(IActionResult)] = result));
builder.Services.AddSingleton<ITypeLocator, FunctionTypes>();
builder.Services.AddMvcCore();

var app = builder.Build();
app.MapMethods("/api/SendEmailTrigger", ["GET", "POST"], async (HttpContext context, IJobHost jobHost) =>
{
    var key = app.Configuration["FunctionKey"];
    var given = context.Request.Query["code"].FirstOrDefault() ?? context.Request.Headers["x-functions-key"].FirstOrDefault();
    if (string.IsNullOrEmpty(key) || given != key) { context.Response.StatusCode = StatusCodes.Status401Unauthorized; return; }
    try { await jobHost.CallAsync("SendEmailTrigger", new Dictionary<string, object> { ["req"] = context.Request }, context.RequestAborted); }
    catch (FunctionInvocationException) { context.Response.StatusCode = StatusCodes.Status500InternalServerError; return; } // logged by the job host
    if (context.Items[nameof(IActionResult)] is IActionResult result) await result.ExecuteResultAsync(new ActionContext { HttpContext = context });
});
app.Run();

/// <summary>The function classes the job host indexes.</summary>
class FunctionTypes : ITypeLocator
{
    public IReadOnlyList<Type> GetTypes() => [typeof(EmailService), typeof(SendEmailTrigger)];
}

public partial class Program { }
