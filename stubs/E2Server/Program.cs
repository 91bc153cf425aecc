// Stand-in for the E2 Shop System web services that the Dashboards app calls (DashboardsServiceManager),
// computed from e2data.json: plain JSON over HTTP, headers APIKey and SessionToken, errors as {"errorMessage": ...}
// (401 = unknown or expired session). Sessions live in memory, so a restarted server forgets them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

int portIndex = Array.IndexOf(args, "--port");
int port = portIndex >= 0 ? int.Parse(args[portIndex + 1]) : 5099;
var server = await E2Server.StartAsync(port, Path.Combine(AppContext.BaseDirectory, "e2data.json"));
Console.WriteLine("E2Server listening on " + string.Join(", ", server.Urls));
await server.WaitForShutdownAsync();

public static class E2Server
{
    static readonly JsonSerializerOptions Output = new() { PropertyNamingPolicy = null };

    public static async Task<WebApplication> StartAsync(int port, string dataFile)
    {
        var data = JsonSerializer.Deserialize<E2Data>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var sessions = new ConcurrentDictionary<string, User>();
        var reportDates = new ConcurrentDictionary<int, DateTime>();

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        IResult WithCredentials(Credentials c, Func<User, IResult> answer)
        {
            if (!string.Equals(c.APIKey, data.ApiKey, StringComparison.OrdinalIgnoreCase))
                return Error(HttpStatusCode.Forbidden, "Invalid API key.");
            var user = data.Users.FirstOrDefault(u => string.Equals(u.UserName, c.UserName, StringComparison.OrdinalIgnoreCase) && u.Password == c.Password);
            return user == null ? Error(HttpStatusCode.Forbidden, "Invalid user name or password.") : answer(user);
        }

        IResult WithSession(HttpContext context, Func<User, IResult> answer) =>
            sessions.TryGetValue(context.Request.Headers["SessionToken"].ToString(), out var user)
                ? answer(user)
                : Error(HttpStatusCode.Unauthorized, "Your session has expired. Please log in again.");

        IResult PanelAnswer(User user, int dashId, int panelId, bool refresh)
        {
            if (!user.Menu.Contains(dashId))
                return Error(HttpStatusCode.Forbidden, "You do not have access to this dashboard.");
            var panel = data.Dashboards.FirstOrDefault(d => d.Id == dashId)?.Panels.FirstOrDefault(p => p.Id == panelId);
            if (panel == null)
                return Error(HttpStatusCode.NotFound, "Dashboard panel not found.");
            if (refresh)
                reportDates[panelId] = DateTime.Now;
            DateTime? reportDate = reportDates.TryGetValue(panelId, out var date) ? date : panel.ReportDate;
            var report = new { GridData = panel.Rows, LastReportDate = reportDate, GridColumns = panel.Columns };
            return Json(new { PanelData = new { Panels = new[] { new { panel.DisplayType, Report = report } } }, GridData = ChartPage(panel) });
        }

        app.MapGet("/api/version", () => Json(new { APIMin = data.ApiMin, APIMax = data.ApiMax, data.Build }));
        app.MapPost("/api/register", (Credentials c) => WithCredentials(c, user => Json(new
        {
            companyInfo = data.Company,
            result = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(data.ApiKey + ":" + c.Password)))
        })));
        app.MapPost("/api/login", (Credentials c) => WithCredentials(c, user =>
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            sessions[token] = user;
            return Json(new { result = token });
        }));
        app.MapGet("/api/eula", (HttpContext context) =>
            string.Equals(context.Request.Headers["APIKey"], data.ApiKey, StringComparison.OrdinalIgnoreCase)
                ? Results.File(Pdf(data.Eula), "application/pdf", "EULA.pdf")
                : Error(HttpStatusCode.Forbidden, "Invalid API key."));
        app.MapPost("/api/eula", (HttpContext context) => WithSession(context, user => Json(new { result = "true" })));
        app.MapGet("/api/misc", (HttpContext context) => WithSession(context, user => Json(new[] { data.Currency, data.NumberFormat })));
        app.MapGet("/api/dashboards", (HttpContext context) => WithSession(context, user => Json(data.Dashboards
            .Where(d => user.Menu.Contains(d.Id))
            .Select(d => new { DashboardTitle = d.Title, ID = d.Id, Panels = d.Panels.Select(p => new { PanelTitle = p.Title, DashboardPanel_ID = p.Id }) }))));
        app.MapGet("/api/dashboards/{dashId}/access", (HttpContext context, int dashId) =>
            WithSession(context, user => Json(new { HasAccess = user.Access.Contains(dashId) })));
        app.MapGet("/api/dashboards/{dashId}/panels/{panelId}", (HttpContext context, int dashId, int panelId) =>
            WithSession(context, user => PanelAnswer(user, dashId, panelId, false)));
        app.MapPost("/api/dashboards/{dashId}/panels/{panelId}/refresh", (HttpContext context, int dashId, int panelId) =>
            WithSession(context, user => PanelAnswer(user, dashId, panelId, true)));

        await app.StartAsync();
        return app;
    }

    static IResult Json(object value) => Results.Json(value, Output);

    static IResult Error(HttpStatusCode status, string message) => Results.Json(new { errorMessage = message }, Output, statusCode: (int)status);

    // The panel's chart page: its points are embedded, QueryDashboard(n) (0 document ready, 1 refresh, 2 kick-off) answers from them.
    static string ChartPage(Panel panel)
    {
        var points = panel.Rows.Select(r => new { label = r[panel.ChartLabel].ToString(), value = (double)r[panel.ChartValue] }).ToList();
        double max = points.Count == 0 ? 1 : points.Max(p => Math.Abs(p.value));
        string title = WebUtility.HtmlEncode(panel.Title);
        string body = panel.DisplayType == "Headline"
            ? $"<p class=\"headline\">{points.Sum(p => p.value).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}</p>"
            : string.Concat(points.Select(p => $"<div class=\"bar\" style=\"width:{(int)(Math.Abs(p.value) / max * 100)}%\">{WebUtility.HtmlEncode(p.label)}</div>"));
        string json = JsonSerializer.Serialize(new { type = panel.DisplayType, label = panel.ChartLabel, value = panel.ChartValue, points });
        return $$"""
            <!DOCTYPE html>
            <html>
            <head><meta name="viewport" content="width=device-width, initial-scale=1"><title>{{title}}</title>
            <style>body{font-family:sans-serif} .bar{background:#1E90FF;color:#fff;margin:4px 0;padding:4px} .headline{font-size:48px;text-align:center}</style></head>
            <body>
            <h3>{{title}}</h3>
            {{body}}
            <script>
            var panel = {{json}};
            var states = ["ready", "refreshed", "started"];
            function QueryDashboard(n) {
                if (states[n] === undefined) return JSON.stringify({ error: "true" });
                var total = 0;
                for (var i = 0; i < panel.points.length; i++) total += panel.points[i].value;
                return JSON.stringify({ error: "false", state: states[n], type: panel.type, points: panel.points.length, total: total });
            }
            </script>
            </body>
            </html>
            """;
    }

    // A one-page PDF showing the licence agreement's lines.
    static byte[] Pdf(string[] lines)
    {
        string text = "BT /F1 11 Tf 50 760 Td 15 TL " + string.Concat(lines.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") ' ")) + "ET";
        string[] objects =
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (int offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}

record Credentials(string APIKey, string UserName, string Password, string Terminal);
record User(string UserName, string Password, int[] Menu, int[] Access);
record Panel(int Id, string Title, string DisplayType, DateTime? ReportDate, string ChartLabel, string ChartValue, JsonArray Columns, JsonArray Rows);
record Dashboard(int Id, string Title, List<Panel> Panels);
record E2Data(string Company, string ApiKey, int ApiMin, int ApiMax, string Build, JsonNode Currency, JsonNode NumberFormat, string[] Eula, List<User> Users, List<Dashboard> Dashboards);
