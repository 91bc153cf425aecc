/*
 * Drives the mobile app from a console. Start points the device-host statics (main thread, screen
 * size, storage, alert handler, denied permissions, camera image, keystore, HTTP default) at one
 * Head and its dedicated UiThread, then builds the app on that thread and waits for it to settle.
 * Run parses a command, performs the touch, key, answer or back action on the UI thread through
 * OnUi, then settles and returns a fresh text screen. BuildScreen replaces targets and topLayer,
 * so the line numbers in a command refer to the most recently built screen. Alerts raised by the
 * app wait in a queue until they are answered, and they block touches meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GoogleVisionBarCodeScanner;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using SfCheckBox = Syncfusion.XForms.Buttons.SfCheckBox;
using SfListView = Syncfusion.ListView.XForms.SfListView;
using SfRangeSlider = Syncfusion.SfRangeSlider.XForms.SfRangeSlider;

namespace Dashboards.Host
{
    /// <summary>
    /// The console head: what the Android/iOS head does (UI thread, screen, platform services, the app),
    /// with a text screen and typed touches.
    /// </summary>
    public class Head
    {
        /// <summary>
        /// Returned for any command that cannot be parsed. N is a line number from the last screen,
        /// and drag takes its two item indexes as one argument.
        /// </summary>
        public const string Help = "commands: tap N | type N TEXT | enter N | pick N INDEX | drag N FROM TO | slide N VALUE | keys TEXT | answer yes|no|ok | back | screen | wait TEXT | quit";

        /// <summary>
        /// One app alert waiting for the user. A null Cancel marks a single-button alert, which is
        /// shown with an ok choice.
        /// </summary>
        sealed class Alert
        {
            public string Title, Message, Accept, Cancel;
            /// <summary>
            /// With RunContinuationsAsynchronously, the app code awaiting the answer does not run
            /// inline inside the SetResult call in Answer.
            /// </summary>
            public TaskCompletionSource<bool> Answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// App creation, screen builds, touches and alert-list changes are marshalled onto this
        /// thread.
        /// </summary>
        readonly UiThread ui = new UiThread();
        /// <summary>
        /// The newest alert is last. Answer and Back take the last one, and BuildScreen shows all
        /// of them.
        /// </summary>
        readonly List<Alert> alerts = new List<Alert>();
        /// <summary>
        /// Replaced by each BuildScreen. Index n-1 holds screen line n, and the list starts empty
        /// until a screen is built.
        /// </summary>
        List<Target> targets = new List<Target>();
        /// <summary>
        /// Layer count of the last screen. A target whose Layer differs from it lies under a popup.
        /// </summary>
        int topLayer;

        public HeadOptions Options { get; private set; }

        /// <summary>
        /// The statics are set before the app is created so that the app sees them while it starts.
        /// The call blocks until the app is built and the UI has settled.
        /// </summary>
        public static Head Start(HeadOptions options, Func<Application> createApp = null)
        {
            var head = new Head { Options = options };
            // Portrait sizes are 411x731 for a phone and 800x1280 for a tablet. Landscape swaps
            // width and height, so a landscape phone is 731x411.
            Size screen = options.Tablet ? new Size(800, 1280) : new Size(411, 731);
            DeviceHost.MainThread = head.ui;
            DeviceHost.ScreenSize = options.Landscape ? new Size(screen.Height, screen.Width) : screen;
            DeviceHost.PropertiesFile = options.Storage;
            DeviceHost.AlertHandler = head.QueueAlert;
            // A fresh set is made on each Start, so only this head's options decide which
            // permissions are denied.
            PermissionTable.Denied = new HashSet<Permission>();
            if (options.DenyCamera)
                PermissionTable.Denied.Add(Permission.Camera);
            Camera.ImageFile = options.Camera;
            Xamarin.Essentials.SecureStorage.StorageFile = options.Keystore;
            IxreVo.AppData.AllowInsecureDefault = options.AllowHttp;
            PlatformServices.Register(options);
            // Popups left on the shared popup stack are cleared before the app is built. Without
            // createApp, a new IxreVo.App is created.
            head.OnUi(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAllAsync();
                return (createApp ?? (() => new IxreVo.App()))();
            }).GetAwaiter().GetResult();
            head.Settle().GetAwaiter().GetResult();
            return head;
        }

        public void Stop() => ui.Stop();

        /// <summary>
        /// Runs f on the UI thread and returns its result or exception as a task. On the UI thread
        /// itself, f runs at once, so a caller there does not wait on its own queue.
        /// </summary>
        public Task<T> OnUi<T>(Func<T> f)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Run(object _)
            {
                try { done.SetResult(f()); }
                catch (Exception e) { done.SetException(e); }
            }
            if (ui.IsCurrent)
                Run(null);
            else
                ui.Post(Run, null);
            return done.Task;
        }

        /// <summary>
        /// Wraps the action in a function returning true, so both overloads share one path.
        /// </summary>
        public Task OnUi(Action a) => OnUi(() => { a(); return true; });

        /// <summary>The text screen: the top page, the popups above it, the alerts above all.</summary>
        public string Screen() => ui.IsCurrent ? BuildScreen() : OnUi(BuildScreen).GetAwaiter().GetResult();

        /// <summary>
        /// The method-group form without the page stack, used by Screen and WaitFor.
        /// </summary>
        string BuildScreen() => BuildScreen(false);

        /// <summary>With <paramref name="stack"/>, the pages under the top one come first (the splash at start).</summary>
        string BuildScreen(bool stack)
        {
            var screen = new ScreenText();
            Page page = TopPage();
            string under = "";
            // Pages under the top one are built only when the main page is a NavigationPage. Each
            // gets its own ScreenText, so its lines are printed but never become touch targets.
            if (stack && Application.Current?.MainPage is NavigationPage navigation)
                foreach (Page p in navigation.Navigation.NavigationStack.Where(p => p != page))
                {
                    var shown = new ScreenText();
                    shown.Page("page", p);
                    under += shown;
                }
            if (page != null)
                screen.Page("page", page);
            // Popups follow the page in stack order, so the last popup makes the top layer.
            foreach (Page popup in PopupNavigation.Instance.PopupStack)
                screen.Page("popup", popup);
            // Alerts are printed after everything else. An alert without a Cancel text shows a
            // single ok choice.
            foreach (Alert alert in alerts)
            {
                screen.Heading("alert " + alert.Title);
                screen.Line(alert.Message);
                screen.Line(alert.Cancel == null ? $"[ok: {alert.Accept}]" : $"[yes: {alert.Accept}] [no: {alert.Cancel}]");
            }
            // Screens built by WaitFor also land here, so a touch after a wait uses the lines that
            // WaitFor last built.
            targets = screen.Targets;
            topLayer = screen.Layers;
            return under + screen;
        }

        /// <summary>
        /// A modal page covers the navigation page's current page. A main page that is not a
        /// NavigationPage is the top page itself, and with no app running the result is null.
        /// </summary>
        static Page TopPage()
        {
            Page main = Application.Current?.MainPage;
            return main is NavigationPage nav ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage : main;
        }

        /// <summary>
        /// The app's alert call awaits the returned task. That task completes only when Answer, or
        /// Back through Answer, removes this alert.
        /// </summary>
        Task<bool> QueueAlert(Page page, string title, string message, string accept, string cancel)
        {
            var alert = new Alert { Title = title, Message = message, Accept = accept, Cancel = cancel };
            if (ui.IsCurrent)
                alerts.Add(alert);
            else
                ui.Post(_ => alerts.Add(alert), null); // the alert list belongs to the UI thread
            return alert.Answer.Task;
        }

        /// <summary>Runs one command and returns the screen once the UI has settled (or a one-line message).</summary>
        public async Task<string> Run(string command)
        {
            // The command splits into at most three words: verb, line number and the rest kept
            // whole. For example, "type 4 hello world" gives type, 4 and "hello world".
            string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Help;
            string verb = words[0].ToLowerInvariant();
            string error;
            switch (verb)
            {
                case "screen":
                    await Settle();
                    return Screen();
                case "wait":
                    if (words.Length < 2)
                        return Help;
                    // Substring(4) drops the four-letter verb so the wanted text keeps its inner
                    // spaces. For example, "wait Sales total" waits for "Sales total".
                    string wanted = command.Trim().Substring(4).Trim();
                    // WaitFor polls for up to 30 s. On timeout, the current screen follows the
                    // message.
                    if (!await WaitFor(s => s.Contains(wanted)))
                        return $"timed out waiting for \"{wanted}\"\n" + Screen();
                    return Screen();
                case "keys":
                    if (words.Length < 2)
                        return Help;
                    error = await OnUi(() => Keys(command.Trim().Substring(4).Trim()));
                    break;
                case "answer":
                    // A missing answer word becomes an empty string, which Answer rejects with
                    // Help once an alert is open.
                    error = await OnUi(() => Answer(words.Length > 1 ? words[1].ToLowerInvariant() : ""));
                    break;
                case "back":
                    error = await OnUi(Back);
                    break;
                case "tap":
                case "enter":
                case "type":
                case "pick":
                case "drag":
                case "slide":
                    // tap and enter need only a line number. The other touch verbs also need an
                    // argument.
                    if (words.Length < 2 || !int.TryParse(words[1], out int n) || (verb != "tap" && verb != "enter" && words.Length < 3))
                        return Help;
                    string argument = words.Length > 2 ? words[2] : null;
                    error = await OnUi(() => Touch(verb, n, argument));
                    break;
                default:
                    return Help;
            }
            // A non-null error is returned without settling, so a failed command shows only its
            // message and not a screen.
            if (error != null)
                return error;
            await Settle();
            return Screen();
        }

        /// <summary>A keyboard (or a scanner that types) sends TEXT and Enter to the focused entry.</summary>
        string Keys(string text)
        {
            // DeviceHost.Focused holds the element that has the keyboard, and only an Entry
            // accepts keys.
            if (!(DeviceHost.Focused is Entry entry))
                return "no entry has the keyboard";
            // The whole text is replaced, then Completed fires, as typing followed by Enter would
            // do.
            entry.Text = text;
            entry.SendCompleted();
            return null;
        }

        string Answer(string answer)
        {
            if (alerts.Count == 0)
                return "no alert to answer";
            if (answer != "yes" && answer != "no" && answer != "ok")
                return Help;
            // Answers the newest alert. yes and ok both give true, and only no gives false.
            Alert alert = alerts[alerts.Count - 1];
            alerts.Remove(alert);
            alert.Answer.SetResult(answer != "no");
            return null;
        }

        /// <summary>
        /// The back key first answers the newest alert with no. Otherwise it goes to the top popup,
        /// which is popped if it does not handle the key. With no popup, it goes to the main page.
        /// </summary>
        string Back()
        {
            if (alerts.Count > 0)
                return Answer("no");
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups[popups.Count - 1].SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
            }
            else
            {
                Application.Current?.MainPage?.SendBackButtonPressed(); // a NavigationPage pops when its page does not handle it
            }
            return null;
        }

        /// <summary>The user's touch on numbered line n of the last screen.</summary>
        string Touch(string verb, int n, string argument)
        {
            // The checks run in this order: an open alert blocks every touch, then the line must
            // exist, lie on the top layer, and have no disabled or input-transparent element on
            // its path.
            if (alerts.Count > 0)
                return "an alert is open: answer it first";
            if (n < 1 || n > targets.Count)
                return $"no line {n} on the screen";
            Target target = targets[n - 1];
            if (target.Layer != topLayer)
                return $"line {n} is covered by a popup";
            if (target.Path.OfType<VisualElement>().Any(v => !v.IsEnabled || v.InputTransparent))
                return $"line {n} does not take input now";
            switch (verb)
            {
                // type sets the text without firing Completed; enter fires it.
                case "type" when target.Element is Entry entry:
                    entry.Text = argument;
                    return null;
                case "enter" when target.Element is Entry entry:
                    entry.SendCompleted();
                    return null;
                // The value is parsed with the invariant culture, so "2.5" is accepted and "2,5"
                // is not. An unparsable value falls through to the default error.
                case "slide" when target.Element is SfRangeSlider slider && double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out double value):
                    slider.Move(value);
                    return null;
                // drag accepts a line that is a list itself, or a line inside a list item through
                // target.List.
                case "drag" when (target.Element as SfListView ?? target.List) is SfListView dragged:
                    string[] move = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (move.Length != 2 || !int.TryParse(move[0], out int from) || !int.TryParse(move[1], out int to))
                        return Help;
                    // Both indexes must lie between 0 and count-1 of the displayed items. With 5
                    // items, "3 0" passes and "0 5" fails.
                    int count = dragged.DataSource.DisplayItems.Count;
                    if (from < 0 || from >= count || to < 0 || to >= count)
                        return $"line {n} has items 0 to {count - 1}";
                    dragged.Drag(from, to);
                    return null;
                // An index that does not parse falls through to the default error.
                case "pick" when int.TryParse(argument, out int index):
                    SfListView list = target.Element as SfListView ?? target.List;
                    if (list == null)
                        return $"line {n} is not a list";
                    if (index < 0 || index >= list.DataSource.DisplayItems.Count)
                        return $"line {n} has items 0 to {list.DataSource.DisplayItems.Count - 1}";
                    list.Pick(index);
                    return null;
                case "tap":
                    // Walks the path from its last element back to its first, so the innermost
                    // handler wins. A button is clicked, a checkbox is toggled (null becomes
                    // checked), a view's first tap recognizer fires, and reaching the item depth
                    // picks that list item.
                    for (int i = target.Path.Length - 1; i >= 0; i--)
                    {
                        Element e = target.Path[i];
                        if (e is Button button)
                        {
                            button.SendClicked();
                            return null;
                        }
                        if (e is SfCheckBox checkBox)
                        {
                            checkBox.IsChecked = checkBox.IsChecked != true;
                            return null;
                        }
                        TapGestureRecognizer tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                        if (tap != null)
                        {
                            tap.SendTapped((View)e);
                            return null;
                        }
                        if (i == target.ItemDepth)
                        {
                            target.List.Pick(target.ItemIndex);
                            return null;
                        }
                    }
                    return $"line {n} does not respond to a tap";
                default:
                    return $"cannot {verb} line {n}. " + Help;
            }
        }

        /// <summary>Waits until the UI queue has been idle for ~300 ms (at most 10 s).</summary>
        async Task Settle()
        {
            // Polls every 25 ms until the UI thread has had nothing queued or running for 300 ms.
            // After 10 s it returns anyway, so a UI that keeps posting work only delays the
            // command.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!ui.IdleFor(300) && DateTime.UtcNow < deadline)
                await Task.Delay(25);
        }

        public async Task<bool> WaitFor(Func<string, bool> screenCondition, int timeoutMs = 30000)
        {
            // Builds the screen on the UI thread every 100 ms, which also refreshes the touch
            // targets. The condition is tested before the deadline, so even a zero timeout gets
            // one check.
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                if (screenCondition(await OnUi(BuildScreen)))
                    return true;
                if (DateTime.UtcNow >= deadline)
                    return false;
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// The command loop: prints the screen, then reads commands, echoing each and the screen after it.
        /// Returns true when <paramref name="until"/> completes, false on quit or end of input.
        /// </summary>
        public async Task<bool> RunLoop(TextReader input, TextWriter output, Task until = null)
        {
            await Settle();
            // The first screen also lists the pages under the top one, such as the splash.
            output.WriteLine(await OnUi(() => BuildScreen(true)));
            // until is checked only between lines. A task that completes during ReadLine ends the
            // loop after that line has run.
            while (until == null || !until.IsCompleted)
            {
                string line = input.ReadLine();
                // End of input counts as quit. The app gets its sleep signal before the loop
                // returns false.
                if (line == null || line.Trim() == "quit")
                {
                    await OnUi(() => Application.Current?.SendSleep()); // the app leaves the screen
                    return false;
                }
                if (line.Trim() == "")
                    continue;
                output.WriteLine("> " + line.Trim());
                output.WriteLine(await Run(line));
            }
            return true;
        }
    }
}
