/*
 * Tests the connection page end to end: each test starts an AppSession, types commands, and checks
 * both the text screen and the JSON storage file the app writes. The server is shared, so tests
 * that restart it with edited data restart it again in finally to restore the original data for
 * later tests. Some tests reach UI objects directly through Head.OnUi, to call handlers or lay out
 * pages.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GoogleVisionBarCodeScanner;
using IxreVo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Dashboards.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Reparses the file on every call, so it reflects the latest write; it throws when the
        /// file does not exist.
        /// </summary>
        static JObject Saved(AppSession app) => JObject.Parse(File.ReadAllText(app.Storage));

        /// <summary>
        /// Checks one snapshot of the screen without waiting, unlike See, so it follows a See or a
        /// command whose effect is already visible.
        /// </summary>
        static void Shows(AppSession app, params string[] texts)
        {
            string screen = app.Screen();
            foreach (string text in texts)
                if (!screen.Contains(text))
                    throw new Xunit.Sdk.XunitException($"no '{text}' on the screen:\n{screen}");
        }

        // Job 2: Connect is enabled only when complete; the EULA shows the first time, Cancel stays, Accept opens the Dashboard.
        [Fact]
        public async Task Connect_FirstTime_EulaCancelStays_AcceptOpensDashboardWithCompany()
        {
            using var app = await AppSession.Start();
            await app.See("== page ConnectionPage ==");
            await app.Type("Server", AppSession.ServerUrl);
            await app.Type("APIKey", AppSession.ApiKey);
            await app.Type("UserName", "jsmith");
            // Until the password is filled in, the Connect button carries the disabled suffix.
            Shows(app, "Connect: Connect.svg (disabled)");
            await app.Type("Password", "Shop2024");
            // The trailing newline makes sure no " (disabled)" follows the icon name.
            Shows(app, "Connect: Connect.svg\n");
            await app.Tap("Connect");
            await app.See("AcceptButton");
            using var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.Add("APIKey", AppSession.ApiKey);
            // The agreement is fetched straight from the server with the key header, and its byte
            // count must match what the popup reports.
            Shows(app, $"pdf, {(await client.GetByteArrayAsync(AppSession.ServerUrl + "/api/eula")).Length} bytes");
            await app.Tap("CancelButton");
            // Cancel closes the agreement without accepting it, so the next Connect shows it
            // again.
            Assert.DoesNotContain("AcceptButton", app.Screen());
            await app.Tap("Connect");
            await app.See("AcceptButton");
            await app.Tap("AcceptButton");
            await app.See("== page DashboardPage ==");
            await app.See("Dramerex Demo Manufacturing");
            // After accepting, the server URL and the company list are saved, and the password
            // text appears nowhere in the file.
            Assert.Equal(AppSession.ServerUrl, (string)Saved(app)["Server"]);
            Assert.Contains("Dramerex Demo Manufacturing", (string)Saved(app)["companyDict"]);
            Assert.DoesNotContain("Shop2024", File.ReadAllText(app.Storage));
        }

        [Fact]
        public async Task HttpServer_IsRefused_UnlessAllowed()
        {
            // Without --allow-http the app rejects the http server URL before any log-in.
            using var app = await AppSession.Start("");
            await app.Connect();
            await app.See("Only secure (https://) connections are allowed.");
            await app.TapText("OK");
            Shows(app, "== page ConnectionPage ==");
            Assert.DoesNotContain("AcceptButton", app.Screen());
        }

        [Fact]
        public async Task WrongPassword_ShowsTheServersError_AndStays()
        {
            using var app = await AppSession.Start();
            await app.Connect(password: "wrong");
            await app.See("Invalid user name or password.");
            await app.TapText("OK");
            Shows(app, "== page ConnectionPage ==");
            Assert.DoesNotContain("AcceptButton", app.Screen());
            // After a failed log-in there may be no storage file at all; the test passes either
            // way as long as no Server was saved.
            Assert.False(File.Exists(app.Storage) && Saved(app).ContainsKey("Server"));
        }

        [Fact]
        public async Task NextStart_GoesStraightToTheDashboard_AndRelogsAfterServerRestart()
        {
            using var app = await AppSession.OnDashboard();
            // Relaunching on the same storage skips the connection page, because the earlier
            // log-in was saved.
            await AppSession.Start(reuse: app);
            await app.See("== page DashboardPage ==");
            Assert.DoesNotContain("ConnectionPage", app.Screen());
            await app.See("AsOfDate: (11/4/2024)");
            // The restart wipes the server's sessions, so the refresh must log in again by itself;
            // a new report date and no error show that it did.
            await AppSession.RestartServer();
            await app.Tap("RefreshPanelLandscape");
            Assert.True(await app.Head.WaitFor(s => s.Contains("AsOfDate: (") && !s.Contains("(11/4/2024)"), 20000), app.Screen());
            Assert.DoesNotContain("Error", app.Screen());
            // A log-in again that the server refuses shows its error and the Connection page, the password still filled in.
            try
            {
                // The first user's password in the server data no longer matches the one the app
                // saved, so the silent log-in again is refused.
                await AppSession.RestartServer(data => data["users"][0]["password"] = "Changed1");
                await app.Tap("RefreshPanelLandscape");
                await app.See("Unable to Login: Invalid user name or password.");
                // "answer ok" dismisses the alert; no alert may remain once the connection page is
                // back.
                await app.Run("answer ok");
                await app.See("== page ConnectionPage ==");
                Assert.DoesNotContain("== alert", app.Screen());
                // The user name is kept in plain view and the password stays filled in, masked.
                Shows(app, "CustomEntry UserName: [jsmith]", "CustomEntry Password: [********]");
            }
            finally
            {
                // Restores the original password for the tests that follow.
                await AppSession.RestartServer();
            }
        }

        // Job 12: a failed call shows the error, logs it and returns to the Connection page.
        [Fact]
        public async Task FailedCall_ShowsError_LogsIt_AndReturnsToConnectionPage()
        {
            using var app = await AppSession.Start();
            // Nothing listens on loopback port 1 here, so the call fails with a refused
            // connection, which has to end up in errorLog.
            await app.Connect(server: "http://127.0.0.1:1");
            await app.See("== alert Error ==");
            await app.Run("answer ok");
            await app.See("== page ConnectionPage ==");
            Assert.Contains("Connection refused", (string)Saved(app)["errorLog"]);
            // A panel that the server refuses after the drawer was loaded.
            await app.Connect();
            await app.See("AcceptButton");
            await app.Tap("AcceptButton");
            await app.See("Acme Tooling");
            try
            {
                // The drawer was loaded before this restart; the first user's menu is then cut to
                // ids 1 and 3, so the panel picked next is one the server now refuses.
                await AppSession.RestartServer(data => data["users"][0]["menu"] = new JsonArray(1, 3));
                await app.Tap("DashTab");
                await app.TapText("Expand.svg");
                await app.TapText("On-Time Delivery");
                await app.See("You do not have access to this dashboard.");
                await app.Run("answer ok");
                await app.See("== page ConnectionPage ==");
                Assert.Contains("You do not have access to this dashboard.", (string)Saved(app)["errorLog"]);
            }
            finally
            {
                await AppSession.RestartServer();
            }
        }

        // Job 3: saved companies of the API key listed; pick fills; New adds; Delete asks and removes; Undo restores.
        [Fact]
        public async Task Companies_PickFillsFields_NewDeleteUndo()
        {
            // Created without Start so that storage can be seeded before any head reads it; "using
            // var _" below disposes this same instance.
            var app = new AppSession();
            const string savedKey = "E2OLD-1B2C-3D4E";
            var company = new { CompanyInfo = "Alpha Works", APIKey = savedKey, Server = "https://alpha.example", Username = "jsmith", Password = "a" };
            var other = new { CompanyInfo = "Beta Plant", APIKey = savedKey, Server = "https://beta.example", Username = "viewer", Password = "b" };
            // companyDict is a JSON string nested inside the JSON file and keyed by the
            // lower-cased API key. The array lists the second company first, yet the screen shows
            // the other one as item 0 and selected.
            File.WriteAllText(app.Storage, JsonConvert.SerializeObject(new
            {
                APIKey = savedKey,
                companyDict = JsonConvert.SerializeObject(new JObject { [savedKey.ToLower()] = JArray.FromObject(new[] { other, company }) })
            }));
            using var _ = await AppSession.Start(reuse: app);
            await app.See("Beta Plant");
            Shows(app, "#0* CustomLabel: Alpha Works", "CustomEntry Server: [https://alpha.example]");
            // "pick <line> <index>" selects a row of the list, which fills the entry fields from
            // that company.
            await app.Run($"pick {app.Line("listView")} 1");
            Shows(app, "CustomEntry Server: [https://beta.example]", "CustomEntry UserName: [viewer]");
            await app.Run($"pick {app.Line("listView")} 0");
            Shows(app, "CustomEntry Server: [https://alpha.example]", "CustomEntry UserName: [jsmith]");
            // Minus deletes the selected company, but only after a yes to the warning; the
            // remaining one becomes item 0 and selected.
            await app.Tap("Minus");
            await app.See("== alert Warning ==");
            await app.Run("answer yes");
            Assert.DoesNotContain("Alpha Works", app.Screen());
            Shows(app, "#0* CustomLabel: Beta Plant", "CustomEntry Server: [https://beta.example]");
            // Plus adds a blank "New Company" row after the existing one, selected, with an empty
            // key.
            await app.Tap("Plus");
            Shows(app, "#1* CustomLabel: New Company", "CustomEntry APIKey: []");
            // Undo brings back the deleted company in its old place and drops the new row.
            await app.Tap("Undo");
            Shows(app, "#0* CustomLabel: Alpha Works", "#1 CustomLabel: Beta Plant", "CustomEntry Server: [https://alpha.example]");
            Assert.DoesNotContain("New Company", app.Screen());
            // Connecting with another key keeps the companies saved before in the list saved under that key.
            await app.Connect();
            await app.See("AcceptButton");
            await app.Tap("AcceptButton");
            await app.See("== page DashboardPage ==");
            var saved = JObject.Parse((string)Saved(app)["companyDict"]);
            Assert.Contains("Alpha Works", saved[AppSession.ApiKey.ToLower()].ToString());
            Assert.Contains("Beta Plant", saved[AppSession.ApiKey.ToLower()].ToString());
        }

        // Job 4: the page comes back in the chosen language, also after quitting and starting again; About shows the app's name and version.
        [Fact]
        public async Task ChangeLanguage_SpanishThenFrench_AndAbout()
        {
            using var app = await AppSession.Start();
            await app.See("== page ConnectionPage ==");
            await app.Tap("Options");
            await app.TapText("Change Language");
            // The popup's content is read on the UI thread; the popup stack is indexed from 0.
            var languages = await app.Head.OnUi(() => (ChangeLanguageView)PopupNavigation.Instance.PopupStack[0].Content);
            // The handler is called twice with the same language, and the page must still end up
            // in Spanish.
            await app.Head.OnUi(() => { languages.LanguagesEventHandler(Languages.Spanish, EventArgs.Empty); languages.LanguagesEventHandler(Languages.Spanish, EventArgs.Empty); });
            await app.See("Label: Servidor");
            // The language stack's width request must stay the same when the page is laid out in
            // landscape (731 by 411); the page is then set back to portrait.
            double width = languages.FindByName<StackLayout>("LanguageStack").WidthRequest;
            await app.Head.OnUi(() => Application.Current.MainPage.Layout(new Rectangle(0, 0, 731, 411)));
            Assert.Equal(width, languages.FindByName<StackLayout>("LanguageStack").WidthRequest);
            await app.Head.OnUi(() => Application.Current.MainPage.Layout(new Rectangle(0, 0, 411, 731)));
            await app.Tap("Options");
            await app.TapText("Cambiar idioma");
            await app.Tap("French");
            await app.See("Label: Mot de passe");
            // Ends the head's command loop with "quit", then relaunches it on the same storage;
            // French has to survive the relaunch.
            await app.Head.RunLoop(new StringReader("quit"), TextWriter.Null);
            await AppSession.Start(reuse: app);
            await app.See("Label: Mot de passe");
            await app.Tap("Options");
            // TapText matches a substring, so only part of the French menu entry is given.
            await app.TapText("propos");
            await app.See("== page AboutPage ==");
            Shows(app, "AppName: Dashboards", "Version: 1.0.0");
        }

        // Job 5: Start scan reads "server|user|key|terminal" from the camera into the fields; Cancel leaves them; torch toggles.
        [Fact]
        public async Task Scan_FillsFields_CancelLeavesThem_TorchToggles()
        {
            string image = Path.Combine(Path.GetTempPath(), "dashboards-qr-" + System.Guid.NewGuid().ToString("N") + ".png");
            // The payload has four pipe-separated fields: server, user, key and terminal.
            var matrix = new ZXing.QrCode.QRCodeWriter().encode("https://e2.example|jsmith|" + AppSession.ApiKey + "|T1", ZXing.BarcodeFormat.QR_CODE, 300, 300);
            using (var bitmap = new SKBitmap(matrix.Width, matrix.Height))
            {
                // Each QR module becomes one black or white pixel; the PNG is handed to the head
                // through --camera.
                for (int x = 0; x < matrix.Width; x++)
                    for (int y = 0; y < matrix.Height; y++)
                        bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                File.WriteAllBytes(image, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            using var app = await AppSession.Start("--allow-http --camera " + image);
            await app.See("== page ConnectionPage ==");
            await app.Type("Server", "https://mine.example");
            await app.Tap("Scanner");
            // Torch buttons are named by their current state: tapping TorchOff turns the torch on,
            // and TorchOn turns it off.
            await app.Tap("TorchOff");
            Assert.True(Methods.IsTorchOn());
            await app.Tap("TorchOn");
            Assert.False(Methods.IsTorchOn());
            await app.Tap("TorchOff");
            // Cancel turns the torch off and closes the popup, leaving the typed server unchanged.
            await app.Tap("Cancel");
            Assert.False(Methods.IsTorchOn());
            Assert.DoesNotContain("== popup", app.Screen());
            Shows(app, "CustomEntry Server: [https://mine.example]");
            await app.Tap("Scanner");
            // "keys" sends the same pipe-separated text as typed input, and it fills the fields
            // just as a scan does.
            await app.Run("keys https://typed.example|viewer|" + AppSession.ApiKey + "|T2");
            Shows(app, "CustomEntry Server: [https://typed.example]", "CustomEntry UserName: [viewer]");
            await app.Tap("Scanner");
            // Start_Scan decodes the camera image and fills server, user and key from it.
            await app.Tap("Start_Scan");
            await app.See("CustomEntry Server: [https://e2.example]");
            Shows(app, "CustomEntry UserName: [jsmith]", $"CustomEntry APIKey: [{AppSession.ApiKey}]");
            File.Delete(image);
            // Painting the same results again draws one rectangle a code, not one more each paint.
            var scanner = await app.Head.OnUi(() =>
            {
                // A scanner built apart from the app, laid out at 400 by 400 and given one result.
                // Drawing it twice must leave one scaled rectangle, not two.
                var view = new CodeScanner();
                view.Layout(new Rectangle(0, 0, 400, 400));
                view.ResultsList.Add(new BarcodeResult { DisplayValue = "A", ActualPreviewWidth = 400, ActualPreviewHeight = 400, TopRightX = 100, BottomLeftY = 100 });
                return view;
            });
            await app.Head.OnUi(scanner.Draw);
            await app.Head.OnUi(scanner.Draw);
            Assert.Equal(1, await app.Head.OnUi(() => scanner.ScaledRectangles.Count));
        }
    }
}
