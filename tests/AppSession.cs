/*
 * Drives one run of the app on the console head for end-to-end tests, next to one HTTP server that
 * all sessions in the process share. StartServer picks a free loopback port once and starts the
 * server from the data file beside the test binaries. Because the port and the server are static
 * and shared, the assembly attribute turns off test parallelization. Start launches a head, or
 * relaunches it for a reused session, on a storage file unique to the session. Line parses the
 * text screen into line numbers, and Tap and Type feed those numbers back as commands; Dispose
 * stops the head and deletes its files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dashboards.Host;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dashboards.Tests
{
    /// <summary>The app on the console head, driven through its typed commands, with the E2 server stand-in beside it.</summary>
    public sealed class AppSession : IDisposable
    {
        /// <summary>
        /// Typed into the APIKey field by Connect; tests also send it as a header and look up saved
        /// data under it.
        /// </summary>
        public const string ApiKey = "E2DEMO-4F7A-9C21";
        /// <summary>
        /// Zero until the first StartServer call, then fixed for the process, so every restart
        /// serves the same URL that a session may already have saved.
        /// </summary>
        static int port;
        /// <summary>
        /// Null before the first start, and between StopAsync and the next StartAsync inside
        /// RestartServer.
        /// </summary>
        static WebApplication server;

        public Head Head { get; private set; }
        /// <summary>
        /// A 32-hex-digit GUID makes the file name unique per instance, so sessions never share
        /// saved settings; a reused session keeps it, so a relaunched head reads what the last run
        /// wrote.
        /// </summary>
        public string Storage { get; } = Path.Combine(Path.GetTempPath(), "dashboards-test-" + Guid.NewGuid().ToString("N") + ".json");
        public static string ServerUrl => "http://127.0.0.1:" + port;
        static string DataFile => Path.Combine(AppContext.BaseDirectory, "e2data.json");

        public static async Task StartServer()
        {
            // Binding to port 0 makes the OS assign a free port; the listener is stopped at once
            // so the server can bind that port.
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            // Repeat calls return without starting a second server.
            if (server == null)
                server = await E2Server.StartAsync(port, DataFile);
        }

        /// <summary>Restarts the server, which forgets its sessions; <paramref name="edit"/> changes its data file for this run.</summary>
        public static async Task RestartServer(Action<JsonNode> edit = null)
        {
            // Stopping first frees the port for the new server and drops every log-in session the
            // server held.
            await server.StopAsync();
            server = null;
            if (edit == null)
            {
                await StartServer();
                return;
            }
            // The edit works on a parsed copy, so the shared data file is untouched and a later
            // restart without an edit goes back to the original data.
            JsonNode node = JsonNode.Parse(File.ReadAllText(DataFile));
            edit(node);
            string edited = Path.GetTempFileName();
            File.WriteAllText(edited, node.ToJsonString());
            server = await E2Server.StartAsync(port, edited);
            File.Delete(edited); // read at start
        }

        /// <summary>
        /// Empty tokens are dropped when options are split, so "" yields only the storage arguments
        /// and leaves out --allow-http.
        /// </summary>
        public static async Task<AppSession> Start(string options = "--allow-http", AppSession reuse = null)
        {
            await StartServer();
            var session = reuse ?? new AppSession();
            // With reuse, the old head is stopped before a new one opens the same storage, which
            // acts like quitting and relaunching the app.
            session.Head?.Stop();
            session.Head = Head.Start(HeadOptions.Parse((options + " --storage " + session.Storage).Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            return session;
        }

        public string Screen() => Head.Screen();

        /// <summary>The line number of the first (or last) element of the given field name (or, with text:, line holding the text).</summary>
        public int Line(string field, string text = null, bool last = false)
        {
            // With last set, the lines are reversed, so the bottom-most match is found first; a
            // matching line that is not found throws, with the screen in the message.
            string[] lines = Screen().Split('\n');
            if (last)
                Array.Reverse(lines);
            foreach (string line in lines)
            {
                // Group 1 is the line number, the optional "#n" or "#n*" is an item marker, then
                // comes the control type, the optional field name (group 2), and the text (group
                // 3). For example, "  12 CustomEntry Server: [x]" gives 12, "Server" and "[x]".
                Match m = Regex.Match(line, @"^\s*(\d+) (?:#\d+\*? )?\S+(?: (\S+))?: (.*)$");
                if (m.Success && (text == null ? m.Groups[2].Value == field : m.Groups[3].Value.Contains(text)))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException($"no {field ?? text} on the screen:\n{Screen()}");
        }

        /// <summary>
        /// The line number is looked up on the screen as it is now, so the field must be visible or
        /// Line throws before any command is sent.
        /// </summary>
        public Task<string> Tap(string field) => Head.Run("tap " + Line(field));
        public Task<string> TapText(string text) => Head.Run("tap " + Line(null, text));
        /// <summary>
        /// The text follows the line number unquoted, so it can contain spaces.
        /// </summary>
        public Task<string> Type(string field, string text) => Head.Run($"type {Line(field)} {text}");
        public Task<string> Run(string command) => Head.Run(command);

        public async Task See(string text, int timeoutMs = 20000)
        {
            // The timeout is 20 s by default; when it runs out, the screen is added to the failure
            // message.
            if (!await Head.WaitFor(s => s.Contains(text), timeoutMs))
                throw new Xunit.Sdk.XunitException($"'{text}' never showed:\n{Screen()}");
        }

        /// <summary>
        /// Waits for the connection page so typing does not race the app's start. It only taps
        /// Connect, so callers wait for whatever comes next.
        /// </summary>
        public async Task Connect(string user = "jsmith", string password = "Shop2024", string server = null)
        {
            await See("== page ConnectionPage ==");
            await Type("Server", server ?? ServerUrl);
            await Type("APIKey", ApiKey);
            await Type("UserName", user);
            await Type("Password", password);
            await Tap("Connect");
        }

        /// <summary>Connects for the first time, accepting the licence agreement, and waits for the first panel.</summary>
        public static async Task<AppSession> OnDashboard(string user = "jsmith", string password = "Shop2024")
        {
            // Uses the default --allow-http because ServerUrl is plain http. Each new session has
            // fresh storage, so the licence agreement always shows.
            var session = await Start();
            await session.Connect(user, password);
            await session.See("AcceptButton");
            await session.Tap("AcceptButton");
            await session.See("== page DashboardPage ==");
            return session;
        }

        public void Dispose()
        {
            // Delete does not throw on a missing file; the keystore path exists only once a head
            // has been started.
            Head?.Stop();
            File.Delete(Storage);
            if (Head != null)
                File.Delete(Head.Options.Keystore);
        }
    }
}
