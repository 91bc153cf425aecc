/*
 * Tests the dashboard page once the app is logged in. OnFirstPanel connects through AppSession,
 * accepts the licence, and waits for the first panel's cards. Pick opens the drawer, expands it
 * and chooses a panel; Slide and Count wrap the slide command and count matches. What is shown
 * comes from the shared server's data, so tests that change server state restart the server in
 * finally.
 */
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Dashboards.Tests
{
    public class DashboardTests
    {
        /// <summary>
        /// OnDashboard waits only for the page; this also waits for a card text of the first panel.
        /// </summary>
        static async Task<AppSession> OnFirstPanel()
        {
            var app = await AppSession.OnDashboard();
            await app.See("Acme Tooling");
            return app;
        }

        static async Task Pick(AppSession app, string panel)
        {
            // Compress.svg is only on screen while the drawer is open, so DashTab is tapped only
            // when the drawer is closed. Expanding all dashboards makes the panel's name tappable,
            // and the header confirms the switch.
            if (!app.Screen().Contains("Compress.svg"))
                await app.Tap("DashTab");
            await app.TapText("Expand.svg");
            await app.TapText(panel);
            await app.See("HeaderLabel: " + panel);
        }

        /// <summary>
        /// Resolves the slider's line and sends an integer value.
        /// </summary>
        static async Task Slide(AppSession app, string slider, int value) => await app.Run($"slide {app.Line(slider)} {value}");

        /// <summary>
        /// The text is escaped, so it is counted literally; for example, three collapsed dashboards
        /// give three GoDownCarrot.svg.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        // Job 6: log-in, company, drawer, and the first panel with its title, report date and cards.
        [Fact]
        public async Task FirstLoad_ShowsTheFirstPanelsCards()
        {
            using var app = await OnFirstPanel();
            string screen = app.Screen();
            Assert.Contains("CustomLabel: Dramerex Demo Manufacturing", screen);
            Assert.Contains("HeaderLabel: Open Orders", screen);
            Assert.Contains("AsOfDate: (11/4/2024)", screen);
            Assert.Contains("listView: list, 4 items", screen);
        }

        // Each DecimalType in the server's currency and number format, midpoints rounded away from zero; None untouched.
        [Fact]
        public async Task Cards_FormatEachDecimalType()
        {
            using var app = await OnFirstPanel();
            string screen = app.Screen();
            // Each value must be the whole text of a card label, up to the line end with an
            // optional \r, so a longer number with the same prefix would not match.
            foreach (string value in new[] { "Cole Hydraulics", "$18,250.50", "$2,875.76", "1,200", "381", "12.3", "5.6", "31.46", "18.01", "1,520.123", "2.718" })
                Assert.Matches(@"#\d CustomLabel: " + Regex.Escape(value) + "\r?\n", screen);
        }

        // A chart panel runs its page's scripts: QueryDashboard answers, so the busy state ends and the drawer closes.
        [Fact]
        public async Task ChartPanel_ShowsItsPageAndItsScriptAnswers()
        {
            using var app = await OnFirstPanel();
            await Pick(app, "Monthly Sales");
            await app.See("web: Monthly Sales");
            // Waits at most 5 s for the busy state to end and the drawer to close; the first
            // panel's cards must then be gone.
            Assert.True(await app.Head.WaitFor(s => !s.Contains("busy") && !s.Contains("Compress.svg"), 5000), app.Screen());
            Assert.Contains("AsOfDate: (11/1/2024)", app.Screen());
            Assert.DoesNotContain("Acme Tooling", app.Screen());
        }

        // An empty panel shows "no data", no card settings and none of the previous cards; they come back with rows.
        [Fact]
        public async Task EmptyPanel_ShowsNoData()
        {
            using var app = await OnFirstPanel();
            await Pick(app, "Late Jobs");
            await app.See("No data");
            // With no rows, neither the card settings button nor the previous panel's cards stay
            // on screen.
            Assert.DoesNotContain("CardControls", app.Screen());
            Assert.DoesNotContain("Acme Tooling", app.Screen());
            await Pick(app, "Open Orders");
            await app.See("Acme Tooling");
        }

        // Job 7: the drawer opens and closes, collapses and expands all dashboards, and a pick shows that panel.
        [Fact]
        public async Task Drawer_OpenCollapseExpandPickClose()
        {
            using var app = await OnFirstPanel();
            await app.Tap("DashTab");
            await app.See("Compress.svg");
            // Collapsing hides every panel name and leaves one down-arrow for each of the three
            // dashboards; expanding turns them all into up-arrows.
            await app.TapText("Compress.svg");
            Assert.DoesNotContain("Monthly Sales", app.Screen());
            Assert.Equal(3, Count(app.Screen(), "GoDownCarrot.svg"));
            await app.TapText("Expand.svg");
            Assert.Equal(3, Count(app.Screen(), "GoUpCarrot.svg"));
            Assert.Contains("CustomLabel: Scrap by Work Center", app.Screen());
            await app.TapText("On-Time Delivery");
            await app.See("HeaderLabel: On-Time Delivery");
            await app.See("web: On-Time Delivery");
            await app.Tap("DashTab");
            await app.See("Compress.svg");
            // The X icon closes the drawer, which removes Compress.svg.
            await app.TapText("WhiteXThin.svg");
            Assert.DoesNotContain("Compress.svg", app.Screen());
        }

        // Job 8: show data, show chart and split each check access; a dashboard without access denies the data.
        [Fact]
        public async Task ShowDataChartSplit_AfterTheAccessCheck()
        {
            using var app = await OnFirstPanel();
            await Pick(app, "Monthly Sales");
            await app.See("web: Monthly Sales");
            // Data mode replaces the chart with cards, split shows both, and panel mode shows only
            // the chart again.
            await app.Tap("ShowDataLandscape");
            await app.See("#5 CustomLabel: October");
            Assert.DoesNotContain("web: Monthly Sales", app.Screen());
            await app.Tap("ShowSplitLandscape");
            await app.See("web: Monthly Sales");
            Assert.Contains("#5 CustomLabel: October", app.Screen());
            await app.Tap("ShowPanelLandscape");
            Assert.DoesNotContain("October", app.Screen());
            await Pick(app, "Scrap by Work Center");
            await app.See("web: Scrap by Work Center");
            // For this panel the data view is refused with an Access Denied alert.
            await app.Tap("ShowDataLandscape");
            await app.See("Access Denied");
            await app.See("You do not have access to view data for this dashboard.");
        }

        // Job 9: refresh asks the server again; its new report date is today's, shown as a time.
        [Fact]
        public async Task Refresh_ReloadsThePanel()
        {
            using var app = await OnFirstPanel();
            try
            {
                await app.Tap("RefreshPanelLandscape");
                // The report date must now be shown as a time, for example "AsOfDate: (3:07:45
                // PM)"; the card values stay the same.
                Assert.True(await app.Head.WaitFor(s => Regex.IsMatch(s, @"AsOfDate: \(\d+:\d\d:\d\d\s[AP]M\)"), 10000), app.Screen());
                Assert.Contains("$18,250.50", app.Screen());
            }
            finally
            {
                await AppSession.RestartServer(); // forgets the refreshed report date
            }
        }

        // Job 10: card settings saved survive a restart of the app.
        [Fact]
        public async Task CardSettings_SaveSurvivesARestart()
        {
            using var app = await OnFirstPanel();
            await app.Tap("CardControls");
            await Slide(app, "ColumnSlider", 3);
            await Slide(app, "FontSizeSlider", 21);
            // Unchecks the first checked field on screen; after saving, no "Customer:" label is
            // left, so that field is the one hidden.
            await app.TapText("[x]");
            // The last listView on screen is taken, and its items number 0 to 5.
            int list = app.Line("listView", last: true);
            // A missing index or one that is not a number gives back Head.Help; an index past the
            // end gives back the range for both drag and pick.
            Assert.Equal(Host.Head.Help, await app.Run($"drag {list} 5"));
            Assert.Equal(Host.Head.Help, await app.Run($"drag {list} five 0"));
            Assert.Equal($"line {list} has items 0 to 5", await app.Run($"drag {list} 6 0"));
            Assert.Equal($"line {list} has items 0 to 5", await app.Run($"pick {list} 6"));
            // Extra spaces are accepted. Moving item 5 to the top is checked after the relaunch,
            // when "Weight:" comes before the first card text.
            await app.Run($"drag {list}  5  0");
            await app.Tap("Save");
            Assert.DoesNotContain("Customer:", app.Screen());
            // Relaunches on the same storage; the hidden field, the order, the column count and
            // the font size must all come back.
            await AppSession.Start(reuse: app);
            await app.See("Acme Tooling");
            Assert.DoesNotContain("Customer:", app.Screen());
            Assert.True(app.Screen().IndexOf("Weight:") < app.Screen().IndexOf("Acme Tooling"));
            await app.Tap("CardControls");
            Assert.Contains("ColumnValue: 3 Columns", app.Screen());
            Assert.Contains("FontSizeValue: Large", app.Screen());
        }

        // Saved settings belong to their panel and orientation: another panel, or landscape, keeps the defaults.
        [Fact]
        public async Task CardSettings_KeptPerPanelAndOrientation()
        {
            // Dashboard 1's panel 101 and dashboard 110's panel 1 run together as "1101".
            await AppSession.StartServer();
            // RestartServer always stops the current server, so StartServer above makes sure one
            // is running even when this test runs first. The edit gives the third dashboard id 110
            // and its first panel id 1, and grants them in both menu and access.
            await AppSession.RestartServer(data =>
            {
                data["dashboards"][2]["id"] = 110;
                data["dashboards"][2]["panels"][0]["id"] = 1;
                data["users"][0]["menu"] = new JsonArray(1, 2, 110);
                data["users"][0]["access"] = new JsonArray(1, 2, 110);
            });
            try
            {
                await KeptPerPanelAndOrientation();
            }
            finally
            {
                await AppSession.RestartServer();
            }
        }

        /// <summary>
        /// Saves 3 columns for the first panel. The other panels picked, including the one made to
        /// collide as the comment above describes, must still show 1 column, and so must the first
        /// panel after a relaunch in landscape.
        /// </summary>
        static async Task KeptPerPanelAndOrientation()
        {
            using var app = await OnFirstPanel();
            await app.Tap("CardControls");
            await Slide(app, "ColumnSlider", 3);
            await app.Tap("Save");
            await Pick(app, "Scrap by Work Center");
            await app.Tap("ShowDataLandscape");
            // In data mode the card list has at least four items before the settings are opened.
            await app.See("#3 CustomLabel:");
            await app.Tap("CardControls");
            Assert.Contains("ColumnValue: 1 Columns", app.Screen());
            await app.Tap("Close");
            await Pick(app, "Monthly Sales");
            await app.Tap("ShowDataLandscape");
            await app.See("October");
            await app.Tap("CardControls");
            Assert.Contains("ColumnValue: 1 Columns", app.Screen());
            // Passes --allow-http again, because the options given here replace the defaults.
            await AppSession.Start("--allow-http --landscape", app);
            await app.See("Acme Tooling");
            await app.Tap("CardControls");
            Assert.Contains("ColumnValue: 1 Columns", app.Screen());
        }

        // Slider values snap (font sizes by 3), Cancel reverts every change, Restore defaults asks first.
        [Fact]
        public async Task CardSettings_CancelRevertsAndRestoreDefaultsAsksFirst()
        {
            using var app = await OnFirstPanel();
            await app.Tap("CardControls");
            await Slide(app, "SpacingSlider", 9);
            await Slide(app, "FontSizeSlider", 14);
            Assert.Contains("FontSizeValue: Small-Medium", app.Screen());
            await app.TapText("[x]");
            // Close throws away unsaved changes: the unchecked field comes back, and spacing and
            // font size show their values from before this edit.
            await app.Tap("Close");
            Assert.Contains("Customer:", app.Screen());
            await app.Tap("CardControls");
            Assert.Contains("SpacingValue: 5", app.Screen());
            Assert.Contains("FontSizeValue: Medium", app.Screen());
            // This time 4 columns and a hidden field are saved, so that Default has something to
            // reset.
            await Slide(app, "ColumnSlider", 4);
            await app.TapText("[x]");
            await app.Tap("Save");
            await app.Tap("CardControls");
            await app.Tap("Default");
            await app.See("alert");
            // Answering no to the confirmation keeps the saved 4 columns; yes resets to defaults,
            // which the Customer field and 1 column show after switching panels.
            await app.Run("answer no");
            Assert.Contains("ColumnValue: 4 Columns", app.Screen());
            await app.Tap("Default");
            await app.Run("answer yes");
            await Pick(app, "Monthly Sales");
            await Pick(app, "Open Orders");
            await app.See("Customer:");
            await app.Tap("CardControls");
            Assert.Contains("ColumnValue: 1 Columns", app.Screen());
        }

        // Job 11: options menu: About (with the licence agreement at API level 6 and up), Connection info.
        [Fact]
        public async Task Options_AboutAndConnectionInfo()
        {
            using var app = await OnFirstPanel();
            await app.Tap("Options");
            await app.TapText("About");
            await app.See("== page AboutPage ==");
            Assert.Contains("LicenceAgreement: Licence agreement", app.Screen());
            await app.Tap("LicenceAgreement");
            await app.See("== popup");
            // The first back closes the licence popup and the second leaves the About page.
            await app.Run("back");
            await app.Run("back");
            await app.See("== page DashboardPage ==");
            await app.Tap("Options");
            await app.TapText("Connection");
            await app.See("== page ConnectionPage ==");
            Assert.Contains("[jsmith]", app.Screen());
        }

        // Adjust split (offered while split): the chosen ratio is kept for the panel, orientation and device.
        [Fact]
        public async Task Options_AdjustSplitKeepsTheRatio()
        {
            using var app = await OnFirstPanel();
            await Pick(app, "Monthly Sales");
            await app.Tap("ShowSplitLandscape");
            await app.See("#5 CustomLabel: October");
            await app.Tap("Options");
            await app.TapText("Adjust");
            // Finds the slider by its range text and sets it to 0.3; OK saves it and returns to
            // the dashboard.
            await app.Run($"slide {app.Line(null, "(0.1..0.9)")} 0.3");
            await app.TapText("OK");
            await app.See("== page DashboardPage ==");
            // dashSettings is another JSON string nested in the storage file; the ratio is read
            // back under the API key and two ids, in the split-ratio entry the app wrote for this
            // state.
            var settings = JsonNode.Parse((string)JsonNode.Parse(File.ReadAllText(app.Storage))["dashSettings"]);
            Assert.Equal(0.3, (double)settings[AppSession.ApiKey + "|1|102"]["SplitRatiosDict"]["TrueTrueTrue"]["GetSetValue"]);
        }
    }
}
