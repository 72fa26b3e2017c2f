/*
 * Runs the email service's own host in-process and checks its mails end to end. The fixture seeds
 * a user-API tenant, then starts the service's job host and HTTP front against the same database.
 * Tests insert subscription rows with SQL, then start the timer function through IJobHost or post
 * to the HTTP function over Kestrel. They wait for .eml files with their subject in the shared
 * mail folder. Each test makes its subject unique. RunTimer deactivates this user's subscriptions
 * after every run, so each timer test mails only the rows it added.
 */
extern alias email;
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;
using Azure.Identity;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BIHub.Tests;

/// <summary>
/// The email service's host from its own Program (job host and HTTP front, on a free port), with the App Service settings
/// of its appsettings.json and host.json in the site root; data of a user API tenant (<see cref="UserApiFixture"/>).
/// </summary>
public sealed class EmailServiceFixture : IAsyncLifetime
{
    /// <summary>
    /// Five levels up from the test output folder (framework, configuration, bin, test project,
    /// tests) is the repository root, which holds the service's folder and the .run/mail folder.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    /// <summary>
    /// The service project's folder serves as the source of appsettings.json and as the script
    /// root, so the host.json beside it configures the job host.
    /// </summary>
    private static readonly string Site = Path.Combine(Root, "003_TELTAROBIHubEmailService");
    /// <summary>
    /// A tenant and signed-in user owned by this fixture; this instance is separate from the one
    /// UserApiJobTests receives as a class fixture.
    /// </summary>
    public UserApiFixture Api { get; } = new();
    // the host's content root is its output folder (here the tests'): its own appsettings.json is read from the project; a free port
    public WebApplicationFactory<email::Program> Host { get; } = new WebApplicationFactory<email::Program>().WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) =>
        c.AddJsonFile(Path.Combine(Site, "appsettings.json")).AddInMemoryCollection(new Dictionary<string, string> { ["Urls"] = "http://127.0.0.1:0" })));
    /// <summary>
    /// Null until InitializeAsync has run.
    /// </summary>
    public HttpClient Front { get; private set; }

    /// <summary>
    /// The tenant must exist and the script-root variable must be set before CreateClient builds
    /// the host, and UseKestrel must come first so the factory listens on the real port taken from
    /// Urls; port 0 lets the system pick a free one, and Front's base address then carries the
    /// bound port.
    /// </summary>
    public async Task InitializeAsync()
    {
        await Api.InitializeAsync();
        Environment.SetEnvironmentVariable("AzureWebJobsScriptRoot", Site);
        Host.UseKestrel();
        Front = Host.CreateClient();
    }

    public async Task DisposeAsync()
    {
        // Only this user's subscription rows are deleted, and this runs before the API fixture is
        // disposed; the host is disposed before the tenant fixture it depends on.
        await UserApiFixture.Sql("DELETE FROM ReportSubscription WHERE CreatedByUserId = @u", ("u", Api.UserId));
        await Host.DisposeAsync();
        await Api.DisposeAsync();
    }

    /// <summary>Runs the timer function through the job host; then this user's subscriptions are retired, so the next run mails only new ones.</summary>
    public async Task RunTimer()
    {
        // The function is invoked by name at once instead of at its schedule, and the timer
        // argument is bound by its parameter name, myTimer.
        await Host.Services.GetRequiredService<IJobHost>().CallAsync("GetSubscriptionDetails", new Dictionary<string, object> { ["myTimer"] = new TimerInfo(null, null) });
        await UserApiFixture.Sql("UPDATE ReportSubscription SET IsActive = 0 WHERE CreatedByUserId = @u", ("u", Api.UserId));
    }

    /// <summary>A report of its own (so its export history is the test's), with a subscription in the database as the user API writes it.</summary>
    public async Task<(Guid Id, Guid ReportId)> AddSubscription(string subject, string schedule = "* * * * *", bool active = true,
        DateTime? start = null, DateTime? end = null, string timeZone = "(UTC) Coordinated Universal Time")
    {
        // Each subscription gets its own report so that ExportHistory rows queried by ReportId
        // belong to this test alone; passing an RLS role marks the asset as needing an effective
        // identity and maps the user with that role.
        var reportId = await Api.AddAsset("Report", new { name = subject, datasetId = Api.DatasetId, pages = new[] { "Overview" } }, rlsRole: "Europe");
        var id = Guid.NewGuid();
        // Dates are stored as text with the month first and a 12-hour clock, e.g. 14:05 is written
        // as 02:05 PM.
        string Date(DateTime d) => d.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);
        // The positional VALUES list depends on the table's column order. The subject is written
        // as both the subscription name and the mail subject. By default the start is a day back
        // and the end 30 days ahead, and the schedule fires every minute, so a default row is due.
        // The recipients are one unique address and one shared address, which is why MailWithPdf
        // waits for two mails.
        await UserApiFixture.Sql("INSERT INTO ReportSubscription VALUES (@id, @subject, @r, NULL, @schedule, @to, @subject, 'See attached', @u, @e, @a, 'Overview', @from, @till, @tz)",
            ("id", id), ("subject", subject), ("r", reportId), ("schedule", schedule), ("to", $"ann-{id:N}@contoso.test;bob@contoso.test"),
            ("u", Api.UserId), ("e", Api.Email), ("a", active), ("from", Date(start ?? DateTime.UtcNow.AddDays(-1))),
            ("till", Date(end ?? DateTime.UtcNow.AddDays(30))), ("tz", timeZone));
        return (id, reportId);
    }

    /// <summary>The mails kept by the SMTP stand-in with this subject.</summary>
    public static string[] Mails(string subject) => Directory.GetFiles(Path.Combine(Root, ".run/mail"), "*.eml")
        .Select(File.ReadAllText).Where(m => m.Contains($"Subject: {subject}\r\n")).ToArray();

    /// <summary>Waits for the mails to the subscription's two subscribers and returns one with its PDF attachment.</summary>
    public static async Task<(string Mail, byte[] Pdf)> MailWithPdf(string subject)
    {
        // Polls up to 50 times at 200 ms, about ten seconds, and stops as soon as two matching
        // files exist; the assertion after it reports how many were found if the wait ran out.
        for (var i = 0; i < 50 && Mails(subject).Length < 2; i++) await Task.Delay(200);
        var mails = Mails(subject);
        Assert.True(mails.Length >= 2, $"{mails.Length} mails with subject {subject}");
        // Singleline lets the lazy group span lines, so it takes the base64 body from the blank
        // line after the PDF part's headers up to the next boundary line. Convert.FromBase64String
        // skips the line breaks inside it. Only the first mail is decoded.
        var part = Regex.Match(mails[0], "Content-Type: application/pdf;.*?\r\n\r\n(.*?)\r\n--", RegexOptions.Singleline);
        Assert.True(part.Success, mails[0]);
        return (mails[0], Convert.FromBase64String(part.Groups[1].Value));
    }

    /// <summary>
    /// A 32-digit hex guid suffix keeps subjects distinct, since these tests do not clear the mail
    /// folder or the database.
    /// </summary>
    public static string Unique(string what) => $"{what} {Guid.NewGuid():N}";
}

/// <summary>
/// With both test classes in one collection, one EmailServiceFixture is shared and the host starts
/// only once.
/// </summary>
[CollectionDefinition("email")]
public class EmailCollection : ICollectionFixture<EmailServiceFixture> { }

/// <summary>One test per job of the email service, through its host.</summary>
[Collection("email")]
public class EmailServiceJobTests(EmailServiceFixture email)
{
    [Fact]
    public async Task The_timer_mails_a_due_subscription_with_the_PDF_kept_in_blob_storage_and_the_export_history()
    {
        var subject = EmailServiceFixture.Unique("Timer");
        // An offset of five and a half hours; with an every-minute schedule the row is due
        // whatever the offset.
        var (_, reportId) = await email.AddSubscription(subject, timeZone: "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi");

        await email.RunTimer();

        var (mail, pdf) = await EmailServiceFixture.MailWithPdf(subject);
        Assert.Contains("From: bihub@localhost", mail);
        // The attachment name is subject, underscore, page name; a long header may be folded onto
        // a continuation line, so CRLF plus space is collapsed before matching.
        Assert.Contains($"name=\"{subject}_Overview.pdf\"", mail.Replace("\r\n ", " ")); // header unfolded
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
        var history = await UserApiFixture.SqlValue("SELECT GROUP_CONCAT(ExportResult ORDER BY Id) FROM ExportHistory WHERE ReportId = @r", ("r", reportId));
        // Rows must come in Id order as Started, Completed, Downloaded; StartsWith lets rows after
        // these pass.
        Assert.StartsWith("Started,Completed,Downloaded", (string)history);
        var blobUrl = (string)await UserApiFixture.SqlValue("SELECT BlobUrl FROM ExportHistory WHERE ReportId = @r AND ExportResult = 'Downloaded'", ("r", reportId));
        // The blob is read with DefaultAzureCredential, so the environment must provide a
        // credential the blob endpoint accepts; its bytes must equal the mailed attachment.
        var blob = await new BlobClient(new Uri(blobUrl), new DefaultAzureCredential()).DownloadContentAsync();
        Assert.Equal(pdf, blob.Value.Content.ToArray());
    }

    [Fact]
    public async Task The_HTTP_function_mails_now_with_the_function_key_and_refuses_a_wrong_key()
    {
        var subject = EmailServiceFixture.Unique("Now");
        // Inactive, so no timer run in another test mails it; only the HTTP call below can.
        var (id, reportId) = await email.AddSubscription(subject, active: false);
        var body = new
        {
            reportSubscriptionId = id, subscriptionName = subject, reportId, schedule = "* * * * *", subscribers = new[] { "ann@contoso.test", "bob@contoso.test" },
            subject, content = "See attached", createdByUserId = email.Api.UserId, createdByUserEmail = email.Api.Email, isActive = true,
            reportPageName = "Overview", startDateTime = DateTime.Today, endDateTime = DateTime.Today.AddDays(30), timeZone = "(UTC) Coordinated Universal Time",
        };

        // A wrong code must be refused with 401; the second call's code is the one the host is
        // expected to accept.
        Assert.Equal(HttpStatusCode.Unauthorized, (await email.Front.PostAsJsonAsync("/api/SendEmailTrigger?code=wrong-key", body)).StatusCode);
        var response = await email.Front.PostAsJsonAsync("/api/SendEmailTrigger?code=local-function-key", body);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var (_, pdf) = await EmailServiceFixture.MailWithPdf(subject);
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
    }

    /// <summary>
    /// One case makes the export fail with a report the workspace lacks, the other the mail with an
    /// address the SMTP client will not send; both must give 500 and no mail.
    /// </summary>
    [Theory]
    [InlineData("export", "ann@contoso.test")]
    [InlineData("mail", "j\u00fcrgen@contoso.test")] // non-ASCII local part: the SMTP client does not send it
    public async Task The_HTTP_function_answers_an_error_when_the_export_or_the_mail_fails(string failing, string subscriber)
    {
        var subject = EmailServiceFixture.Unique("Failing " + failing);
        var (_, reportId) = await email.AddSubscription(subject, active: false);
        if (failing == "export") // a report in the database that the Power BI workspace does not hold
        {
            // The fresh id replaces the report from AddSubscription. It gets an Asset row and an
            // Owner mapping, so the user holds it in the database while the workspace has no such
            // report.
            reportId = Guid.NewGuid();
            await UserApiFixture.Sql("INSERT INTO Asset (AssetId, TenantId, AssetType, AssetName, ReportType) VALUES (@a, @t, 'Report', @n, 'PowerBIReport')",
                ("a", reportId), ("t", email.Api.TenantId), ("n", subject));
            await email.Api.Map(email.Api.UserId, reportId, "Owner");
        }
        // A minimal body: report, recipients, texts and creator, with no subscription id, schedule
        // or dates.
        var body = new { reportId, subscribers = new[] { subscriber }, subject, content = "See attached", createdByUserId = email.Api.UserId, createdByUserEmail = email.Api.Email };

        var response = await email.Front.PostAsJsonAsync("/api/SendEmailTrigger?code=local-function-key", body);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        // Mails is read once without waiting, so this only shows that no mail had been written
        // when the 500 came back.
        Assert.Empty(EmailServiceFixture.Mails(subject));
    }

    [Fact]
    public async Task The_user_APIs_send_now_reaches_the_HTTP_function_and_the_mail_is_sent()
    {
        var subject = EmailServiceFixture.Unique("Send now");
        var (id, _) = await email.AddSubscription(subject, active: false);
        // A second user API host whose SendEmailNowFunctionURL points at this fixture's front, so
        // the request travels from the user API to the function and then to SMTP.
        await using var userApi = email.Api.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(
            new Dictionary<string, string> { ["SendEmailNowFunctionURL"] = new Uri(email.Front.BaseAddress, "/api/SendEmailTrigger?code=").ToString() })));
        var client = userApi.CreateClient();
        // Reuses the signed-in user's bearer token so the new host sees the same user.
        client.DefaultRequestHeaders.Authorization = email.Api.Client.DefaultRequestHeaders.Authorization;

        // Only the subscription id is sent; the row is inactive, so this path alone can mail it.
        var response = await client.PostAsync($"/sendemail/{id}", null);

        // The response body becomes the failure message, which shows the API's error if the call
        // fails.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var (_, pdf) = await EmailServiceFixture.MailWithPdf(subject);
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
    }
}

/// <summary>The rules the timer rests on: only an active subscription, due in the last quarter hour and within its dates, is mailed.</summary>
[Collection("email")]
public class EmailServiceRuleTests(EmailServiceFixture email)
{
    /// <summary>
    /// Each case pairs an always-due subscription with one that breaks a single rule; the due
    /// mail's arrival shows the run finished before the skipped subject's absence is checked.
    /// </summary>
    [Theory]
    [InlineData("not due")]
    [InlineData("inactive")]
    [InlineData("not started")]
    [InlineData("ended")]
    public async Task Only_a_due_active_subscription_within_its_dates_is_mailed(string rule)
    {
        var now = DateTime.UtcNow;
        var later = now.AddMinutes(30);
        var due = EmailServiceFixture.Unique("Due");
        var skipped = EmailServiceFixture.Unique(rule);
        await email.AddSubscription(due);
        // For not due, the schedule fires daily at now plus 30 minutes, e.g. at 10:00 it is "30 10
        // * * *", outside the last quarter hour; a start tomorrow or an end yesterday puts now
        // outside the dates.
        await email.AddSubscription(skipped, rule == "not due" ? $"{later.Minute} {later.Hour} * * *" : "* * * * *", active: rule != "inactive",
            start: rule == "not started" ? now.AddDays(1) : null, end: rule == "ended" ? now.AddDays(-1) : null);

        await email.RunTimer();

        await EmailServiceFixture.MailWithPdf(due);
        Assert.Empty(EmailServiceFixture.Mails(skipped));
    }

    [Theory]
    [InlineData("StartDateTime")]
    [InlineData("TimeZone")]
    public async Task A_subscription_with_an_empty_column_does_not_stop_the_run(string column)
    {
        var due = EmailServiceFixture.Unique("Due");
        await email.AddSubscription(due);
        var (id, _) = await email.AddSubscription(EmailServiceFixture.Unique("Empty " + column));
        // The column is blanked after the insert because AddSubscription always writes a value;
        // the column name interpolated into the SQL comes only from the InlineData values.
        await UserApiFixture.Sql($"UPDATE ReportSubscription SET {column} = '' WHERE ReportSubscriptionId = @id", ("id", id));

        await email.RunTimer();

        // The due subscription's mail shows the run went past the row with the empty column.
        await EmailServiceFixture.MailWithPdf(due);
    }
}
