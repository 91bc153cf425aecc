using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IxreVo
{
    /* This is the connection page for the mobile app.
     * This is where users will be sent the moment they load the app.
     * This page essentially serves as a login screen for the app, except instead of using credentials,
     * it has the user's unique connection and login information.
     */
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionPage : ContentPage
    {
        /*
         * Important Variables, this Dictionary attaches an API key (which is unique) to a system of accounts that is associated with
         * that API Key. These accounts are made up of various Business Tier connection properties, to make Progress Login as smooth as
         * possible. This Dictionary gets serialized to a JSON and then gets stored in Xamarin.Forms's local storage.
         */ 
        // ReSharper disable once MemberCanBePrivate.Global
        public Dashboards.DashboardsServiceManager Service => _rootPage.Service;
        private bool terminalRequired;
        private bool hasSavedCompanies;
        private bool _fromScan;
        private bool fromTextChanged;
        private bool fromNewCompany;
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once IdentifierTypo
        public Dictionary<string, HashSet<CompanyData>> CompanyDict = new Dictionary<string, HashSet<CompanyData>>();
        // ReSharper disable once UseObjectOrCollectionInitializer
        private ObservableCollection<CompanyData> CompanyList = new ObservableCollection<CompanyData>();

        /// <summary>
        /// Starts true so that text changes raised while the page is built and first filled do not
        /// run the company matching in Common_TextChanged.
        /// </summary>
        private bool appearingLock = true;
        private double templateHeight = 50;

        /*
         * This method is called when the user decides to connect to a server.
         * It takes the user to the main page where they can begin using the app.
         */
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        public async void Navigate(object sender, EventArgs args)
        {
            // Busy also makes the page input-transparent, so every return path must call
            // ShowHideBusy(false).
            ShowHideBusy(true);
            try
            {
                AppData appData = (AppData) BindingContext;
                // Some quality control
                if (Utilities.HasMatch(appData.Server, "https://") || appData.allowInsecureConnection)
                {
                    appdata.SetLoginSMData();
                    // Repeat an in depth Version Check, this will alert the user if they are using a version
                    // of the app that is incompatible with the version of the web services
                    if (!await Service.VersionCheck())
                    {
                        await Utilities.ShowPromptDialog(Languages.Error, Languages.MinReqError);
                        ShowHideBusy(false);
                        return;
                    }

                    // Collect Connection Data
                    Dictionary<string, object> result = await Service.Register();

                    // If an Error occurs while trying to Register, display the error message
                    if (Utilities.HasValueFor<string>(result, "errorMessage"))
                    {
                        string errorMessage = (string) result["errorMessage"];
                        await Utilities.ShowPromptDialog(Languages.Error, Languages.ErrorOccured + " " + errorMessage);
                        ShowHideBusy(false);
                        return;
                    }

                    // If It's the first time running this version of the app, open EULA check window
                    if (await ProcessEula(sender))
                    {
                        return;
                    }

                    // Save useful information we got from connecting to websceta
                    SaveConnectionInfo(result);

                    // A reply without "companyInfo" throws here; SaveConnectionInfo also reads
                    // "result". The catch below reports either case.
                    appdata.CurrentCompany = (string) result["companyInfo"];
                    Dashboards.DashboardPage secondPage = new Dashboards.DashboardPage()
                        {BindingContext = BindingContext};
                    await Navigation.PushAsync(secondPage);
                }
                else
                {
                    await Utilities.ShowPromptDialog(Languages.Error, Languages.SecureConnectionError);
                }
            }
            catch (Exception e)
            {
                ShowHideBusy(false);
                await _rootPage.HandleError(e.Message, null, null, null, e);
            }

            // Also runs after the catch, which already cleared the busy state; clearing it twice
            // has no effect.
            ShowHideBusy(false);
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public EventHandler LanguagesEventHandler { get; set; }

        /// <summary>
        /// Lowercased, so API keys that differ only in case share one entry in CompanyDict.
        /// </summary>
        private string dictKey => APIKey.Text.ToLower();

        // A saved company's password is kept in the device's secure storage, not in the company list
        private static string PasswordKey(CompanyData company) => "Password|" + company.APIKey + "|" + company.Server + "|" + company.Username;

        public AppData appdata => (AppData) _rootPage.BindingContext;

        /// <summary>
        /// Taken once, when the page is built, from the first page on the main page's navigation
        /// stack. That page must already be a NavigationScreen, or the cast throws before the
        /// constructor runs.
        /// </summary>
        private NavigationScreen _rootPage = (NavigationScreen)Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[0];
        private NavigationScreen rootPage => _rootPage;

        public ConnectionPage()
        {
            // Do not display navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Initialize XAML Page
            InitializeComponent();
            
            // Set the system language as the app language at launch
            System.Globalization.CultureInfo systemLang = new System.Globalization.CultureInfo(Xamarin.Forms.Application.Current.Properties["currentLanguage"] as string);
            // Properties["currentLanguage"] must be set before this page is created. A missing
            // value gives CultureInfo a null name, which throws.
            Languages.Culture = systemLang;
            DependencyService.Get<ILocalize>().SetLocale(systemLang);
            
            // Retrieve data from in between app instances, which ones are still applicable?
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("companyDict"))
            {
                string json = Xamarin.Forms.Application.Current.Properties["companyDict"] as string;
                // ReSharper disable once InconsistentNaming
                CompanyDict = JsonConvert.DeserializeObject<Dictionary<string, HashSet<CompanyData>>>(json);
                
            }
            
            // Loading bar is not visible and the connect button is not enabled
            Connect.IsEnabled = false;
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;

            // Defining hooks for when the list view scrolls, and when items are selected
            listView.SelectionChanged += ListView_SelectionChanged;
            listView.QueryItemSize += ListView_QueryItemSize;
            Minus.Clicked += DeleteCompany;
            Plus.Clicked += EnterNewCompanyMode;
            Undo.Clicked += UndoEverything;
            SizeChanged += Sizing;
            Password.Completed += Password_Completed;
            MenuBanner.SizeChanged += (sender, args) =>
            {
                OptionsColumn.Width = IndicatorColumn.Width = (MenuBanner.Height - MenuBanner.Padding.VerticalThickness);
                // Options and indicator columns are square to the banner's inner height. For an
                // inner height of 110 the logo column is 309 wide.
                LogoColumn.Width = (MenuBanner.Height - MenuBanner.Padding.VerticalThickness) * 2.809090909090909;
            };

            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            // Only these two assemblies require a terminal; terminalRequired feeds both Connect
            // checks.
            if (assemblyName == "ShopFloorClock" ||
                assemblyName == "ShopEmployeeDC")
            {
                terminalRequired = true;
                TerminalLabel.IsVisible = Terminal.IsVisible = true;
            }

            Eula.CancelCommand = new Command(() =>
            {
                Eula.IsVisible = false;
            });
            Eula.AcceptCommand = new Command(() =>
            {
                Eula.IsVisible = false;
                // Passing Eula as the sender makes ProcessEula return false on this second pass,
                // so connecting continues instead of showing the agreement again. Version check
                // and Register both run again.
                Navigate(Eula, null);
            });
        }

        private void ListView_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            // Each row counts its item size plus the vertical spacing, and the list is sized to
            // show every row. For example 50 + 5 + 5 = 60, so 3 companies make the list 180 high.
            templateHeight = e.ItemSize + listView.ItemSpacing.VerticalThickness;
            listView.HeightRequest = CompanyList.Count * templateHeight;

        }

        private void UndoEverything(object sender, EventArgs e)
        {
            // Reloads the fields and the company list from saved values, discarding edits.
            OnAppearing();
            listView.HeightRequest = CompanyList.Count * templateHeight;
        }

        private void ListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            CompanyData data = (CompanyData) listView.SelectedItem;
            // During a scan the entries come from the QR code, so a selection must not overwrite
            // them.
            if (!_fromScan)
            {
                APIKey.Text = data.APIKey;
                Server.Text = data.Server;
                Terminal.Text = data.Terminal;
                UserName.Text = data.Username;
                Password.Text = data.Password;
            }

            Minus.IsEnabled = true;
            Minus.Opacity = 1;
            Plus.IsEnabled = true;
            Plus.Opacity = 1;
            // Any new Companies detected. remove the 'new' company
            if (CompanyList.Last().CompanyInfo == Languages.NewComp && !fromNewCompany)
            {
                CompanyList.Remove(CompanyList.Last());
                // Clearing and reassigning ItemsSource makes the list view rebind to the changed
                // collection.
                listView.ItemsSource = null;
                listView.ItemsSource = CompanyList;
                listView.HeightRequest = CompanyList.Count * templateHeight;
            }

            // Selection is set again after the source is rebound.
            listView.SelectedItem = data;
            // The flag only protects the one selection made by AddNewCompanyItem.
            fromNewCompany = false;
        }

        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once UnusedMember.Local
        private async Task<bool> ProcessEula(object sender)
        {
            // A sender of Eula means the user has just accepted, so the check is skipped.
            if (sender == Eula)
            {
                return false;
            }
            
            bool foundEula = false;
            // Only servers whose API version supports the agreement are asked, and only until it
            // is accepted.
            if (Service.APIVersion >= Dashboards.DashboardsServiceManager.Versions.Eula && !Service.CheckIsEulaAccepted())
            {
                Eula.PDFStream = await _rootPage.TryCatch<Stream>(Service.DownloadEulaPDF);
                Eula.IsVisible = true;
                ShowHideBusy(false);
                foundEula = true;
            }
            
            return foundEula;
        }

        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once UnusedMember.Local
        private void EnterNewCompanyMode(object sender, EventArgs e)
        {
            // Look if there's "New Company" in the company list
            if (CompanyList.Count > 0)
            {
                // At most one placeholder, recognised by its localized "New Company" text and
                // always kept last.
                if (CompanyList.Last().CompanyInfo != Languages.NewComp)
                {
                    AddNewCompanyItem();
                }
            }
            else
            {
                AddNewCompanyItem();
            }

            // Add and delete stay disabled while the placeholder is selected. A selection of a
            // real company enables them again.
            Minus.IsEnabled = false;
            Minus.Opacity = 0.5;
            Plus.IsEnabled = false;
            Plus.Opacity = 0.5;
        }

        private void AddNewCompanyItem()
        {
            CompanyList.Add(new CompanyData
            {
                CompanyInfo = Languages.NewComp,
                APIKey = ""
            });
            listView.ItemsSource = null;
            listView.ItemsSource = CompanyList;
            // Set before selecting the placeholder, so the selection handler does not remove the
            // item that was just added.
            fromNewCompany = true;
            listView.SelectedItem = CompanyList.Last();
            listView.HeightRequest = CompanyList.Count * templateHeight;
            // When this comes from typing in the API key field, the typed key is kept.
            if (!fromTextChanged)
            {
                APIKey.Text = "";
            }

            // Autofill for api key if there's a valid one
            if (appearingLock && Xamarin.Forms.Application.Current.Properties.ContainsKey("APIKey"))
            {
                APIKey.Text = Xamarin.Forms.Application.Current.Properties["APIKey"] as string;
            }
        }

        private async void DeleteCompany(object sender, EventArgs e)
        {
            string alertText = Languages.CompanyDeletionWarning;
            if (await DisplayAlert(Languages.Warning, alertText, Languages.OK, Languages.Cancel))
            {
                CompanyData item = (CompanyData) listView.SelectedItem;
                // The index is taken before removal. When the last item is deleted, the one before
                // it is selected. For example, deleting index 2 of 3 selects index 1.
                int selectedIndex = listView.DataSource.DisplayItems.IndexOf(item);
                CompanyList.Remove(item);
                // An empty list always gets the placeholder, so selection code can rely on Last().
                if (CompanyList.Count == 0)
                {
                    EnterNewCompanyMode(null, null);
                }
                else
                {
                    listView.ItemsSource = null;
                    listView.ItemsSource = CompanyList;
                    listView.HeightRequest = CompanyList.Count * templateHeight;
                    if (selectedIndex == CompanyList.Count)
                    {
                        selectedIndex--;
                    }

                    listView.SelectedItem = CompanyList[selectedIndex];
                    // Called directly so the entries are filled from the newly selected company.
                    ListView_SelectionChanged(null, null);
                }
            }
        }

        private void Password_Completed(object sender, EventArgs e)
        {
            if (InfoComplete())
            {
                // A null sender means the EULA check runs as usual.
                Navigate(null, null);
            }
        }
        
        /*
         * This method dynamically responds to when the screen gets resized
         * Important when the screen is in landscape or portrait, Important for proper UI
         */
        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once UnusedMember.Local
        private void Sizing(object sender, EventArgs args)
        {
            // Portrait stacks login info above the controls across both columns. Landscape puts
            // them side by side, each spanning both rows.
            if (Height > Width)
            {
                BannerRow.Height = new GridLength(.07, GridUnitType.Star);
                Grid.SetRow(LoginInfo, 0);
                Grid.SetRow(Controls, 1);
                Grid.SetRowSpan(LoginInfo, 1);
                Grid.SetRowSpan(Controls, 1);
                Grid.SetColumn(LoginInfo, 0);
                Grid.SetColumn(Controls, 0);
                Grid.SetColumnSpan(LoginInfo, 2);
                Grid.SetColumnSpan(Controls, 2);
                Controls.VerticalOptions = LayoutOptions.Start;
            }
            else
            {
                BannerRow.Height = new GridLength(.12, GridUnitType.Star);
                Grid.SetRow(LoginInfo, 0);
                Grid.SetRow(Controls, 0);
                Grid.SetRowSpan(LoginInfo, 2);
                Grid.SetRowSpan(Controls, 2);
                Grid.SetColumn(LoginInfo, 0);
                Grid.SetColumn(Controls, 1);
                Grid.SetColumnSpan(LoginInfo, 1);
                Grid.SetColumnSpan(Controls, 1);
                Controls.VerticalOptions = LayoutOptions.Center;
            }
        }

        public void ShowHideBusy(bool busy)
        {
            // InputTransparent blocks taps on the page while busy.
            ActivityIndicator.IsVisible = ActivityIndicator.IsRunning = InputTransparent = busy;
        }

        // ReSharper disable once UnusedMember.Local
        /*
         * This method collects and stores connection information after the app has attempted to connect.
         */
        private void SaveConnectionInfo (Dictionary<string, object> info)
        {
            AppData data = (AppData) BindingContext;

            // This is the encrypted password 
            string password = (string)info["result"];

            // Store this information, application properties dit ar for very brief connection data, meant for storing
            // data until it can be updated
            Xamarin.Forms.Application.Current.Properties["Server"] = data.Server;
            Xamarin.Forms.Application.Current.Properties["APIKey"] = data.APIKey;
            Xamarin.Forms.Application.Current.Properties["UserName"] = data.UserName;
            Xamarin.Forms.Application.Current.Properties["Terminal"] = data.Terminal;
            // The typed password lives only in secure storage. OnAppearing reads it back from
            // there.
            Xamarin.Forms.Application.Current.Properties.Remove("PlainTextPassword");
            SecureStorage.SetAsync("PlainTextPassword", Password.Text);
            Xamarin.Forms.Application.Current.Properties["Password"] = password;
            CompanyData company = new CompanyData
            {
                Server = data.Server,
                APIKey = data.APIKey,
                Terminal = data.Terminal,
                Username = data.UserName,
                Password = data.Password,
                CompanyInfo = (string) info["companyInfo"]
            };
            // The key joins API key, server and user name, for example "Password|k|s|u". Entries
            // that differ only by terminal share one stored password.
            SecureStorage.SetAsync(PasswordKey(company), company.Password);

            // Store, or append this information in the correct location
            if (CompanyList.Any())
            {
                if (CompanyList.Last().CompanyInfo == Languages.NewComp)
                {
                    CompanyList[CompanyList.Count - 1] = company;
                }
                else
                {
                    // The selected item must be in CompanyList; IndexOf gives -1 otherwise.
                    CompanyList[(CompanyList.IndexOf((CompanyData) listView.SelectedItem))] = company;
                }
            }
            else
            {
                CompanyList.Add(company);
            }

            // The whole set for this API key is rebuilt from CompanyList. A company deleted from
            // the list leaves storage only when the next successful connection saves.
            CompanyDict[dictKey] = new HashSet<CompanyData>();
            foreach (var companyData in CompanyList)
            {
                CompanyDict[dictKey].Add(companyData);
            }

            Xamarin.Forms.Application.Current.Properties["companyDict"] = JsonConvert.SerializeObject(CompanyDict);

            // Properties are written to disk only through this call.
            Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /*
         * This method is very self explanatory. when the "Scan QR Code" link gets tapped, it activates the scanner page,
         * which opens the camera. IF there's a QR Code, it automatically connects with the input server inside the
         * QR Code, if not, then the user must fill out the fields themselves.
         */
        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once UnusedMember.Local
        private async void ShowScanDialog(object sender, EventArgs args)
        {
            // While set, OnAppearing does not reload saved fields and a selection does not
            // overwrite the entries. OnAppearing clears it again.
            InputTransparent = _fromScan = true;
            ScanDialogView scanDialog = new ScanDialogView(true) {WidthRequest = Width};
            var popup = new PopupDialog<string>(scanDialog, false, false);
            scanDialog.CancelButtonEventHandler += (send, obj) =>
            {
                // An empty result means the scan was cancelled and nothing is filled in.
                popup.PageClosedTaskCompletionSource.TrySetResult("");
            };
            scanDialog.ScanResultEventHandler += (result, obj) =>
            {
                popup.PageClosedTaskCompletionSource.TrySetResult((string)result);
            };
            try
            {
                await PopupNavigation.Instance.PushAsync(popup);

                var result = await popup.PageClosedTask;

                if (!string.IsNullOrEmpty(result))
                {
                    // The scanned text must hold exactly four '|'-separated fields, in the order
                    // server, user name, API key, terminal. For example "a|b|c|d" gives Server "a"
                    // and Terminal "d". Any other shape is ignored.
                    string[] split = result.Split('|');
                    if (split.Length == 4)
                    {
                        AppData appData = (AppData) BindingContext;
                        if (appData != null)
                        {
                            appData.Server = split[0];
                            appData.UserName = split[1];
                            appData.APIKey = split[2];
                            appData.Terminal = split[3];
                            InvalidateMeasure();
                        }
                    }
                }
                await PopupNavigation.Instance.PopAsync();
                InputTransparent = _fromScan = false;
            }
            catch (Exception e)
            {
                await _rootPage.HandleError(e.Message, null, null, null, e);
            }
        }

        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once UnusedMember.Local
        /*
         * This method is called every time a character is typed or deleted from an entry field.
         * Since all fields except for password are required, check to see if all the required fields have been filled.
         * If all the fields are there (Except for the optional one: "SSID", then enable the Connect button
         * If not, then leave the connect button disabled.
         */
        private void Common_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing in the API key field, after the page has loaded, with saved companies.
            // Exactly one match selects that company. No match or several matches fall back to the
            // "New Company" placeholder.
            if ((sender == APIKey) && !appearingLock && hasSavedCompanies)
            {
                // Condition: API Key field is filled and there's a company that matches that API Key
                IEnumerable<CompanyData> companies = CompanyList.Where(x => !string.IsNullOrEmpty(APIKey.Text) && x.APIKey == APIKey.Text);
                if (companies.Count() == 1)
                {
                    fromNewCompany = false;
                    listView.SelectedItem = companies.First();
                    ListView_SelectionChanged(null, null);
                }
                else
                {
                    fromTextChanged = true;
                    EnterNewCompanyMode(null, null);
                    fromTextChanged = false;
                }
            }

            // The terminal counts as filled whenever this assembly does not require one.
            bool isTerminalPopulated = !terminalRequired || !String.IsNullOrEmpty(Terminal.Text);
            if (!string.IsNullOrEmpty(Server.Text) && !string.IsNullOrEmpty(APIKey.Text) 
                                                   && !string.IsNullOrEmpty(UserName.Text) 
                                                   && !string.IsNullOrEmpty(Password.Text) 
                                                   && !appdata.LockOutOfApp 
                                                   && isTerminalPopulated)
            {
                Connect.IsEnabled = true;
                Connect.Opacity = 1;
            }
            else
            {
                Connect.IsEnabled = false;
                Connect.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Same rule as the one that enables Connect in Common_TextChanged; the two must change
        /// together.
        /// </summary>
        private bool InfoComplete()
        {
            return !string.IsNullOrEmpty(Server.Text) && !string.IsNullOrEmpty(APIKey.Text) &&
                   !string.IsNullOrEmpty(UserName.Text) && !string.IsNullOrEmpty(Password.Text) &&
                   !appdata.LockOutOfApp && (!terminalRequired || !string.IsNullOrEmpty(Terminal.Text));
        }
        
        /*
         * This method is called every time the Connection page is about to be shown, so connectivity info is updated
         * for every instance that the user initiates.
         */

        protected override async void OnAppearing()
        {
            try
            {
                if (!_fromScan)
                {
                    // While set, Common_TextChanged ignores the API key fields being filled from
                    // saved values, and AddNewCompanyItem may autofill the saved key.
                    appearingLock = true;
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Server"))
                    {
                        Server.Text = Xamarin.Forms.Application.Current.Properties["Server"] as string;
                    }
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("APIKey"))
                    {
                        APIKey.Text = Xamarin.Forms.Application.Current.Properties["APIKey"] as string;
                    }
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Terminal"))
                    {
                        Terminal.Text = Xamarin.Forms.Application.Current.Properties["Terminal"] as string;
                    }
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                    {
                        UserName.Text = Xamarin.Forms.Application.Current.Properties["UserName"] as string;
                    }
                    if (await SecureStorage.GetAsync("PlainTextPassword") is string password)
                    {
                        Password.Text = password;
                    }

                    // The placeholder is added first so the list is never empty. If saved
                    // companies are found, it is replaced by them.
                    EnterNewCompanyMode(null, null);
                    if (!string.IsNullOrEmpty(APIKey.Text))
                    {
                        // As APIKeys are keys of multiple connections, they're stored like that 
                        if (CompanyDict.ContainsKey(dictKey))
                        {
                            // Sort the Dictionary by Company name, and populate the Listview with all of the companies
                            // That have the required API Key.
                            CompanyList = new ObservableCollection<CompanyData>();
                            CompanyList = new ObservableCollection<CompanyData>(CompanyDict[dictKey]
                                .OrderBy((x) => x.CompanyInfo)
                                .ToList());
                            foreach (CompanyData company in CompanyList)
                            {
                                // Passwords are filled in from secure storage under the same key
                                // that SaveConnectionInfo used.
                                company.Password = await SecureStorage.GetAsync(PasswordKey(company));
                            }
                            listView.ItemsSource = null;
                            listView.ItemsSource = CompanyList;
                            try
                            {
                                // If the app opens and there's an APIKey saved that matches an Account, select it
                                CompanyData account = CompanyList.Where(x => x.APIKey == Xamarin.Forms.Application.Current.Properties["APIKey"] as string)
                                    .First();
                                listView.SelectedItem = account;
                                ListView_SelectionChanged(null, null);
                                Minus.IsEnabled = true;
                                Minus.Opacity = 1;
                                Plus.IsEnabled = true;
                                Plus.Opacity = 1;
                            }
                            catch
                            {
                                EnterNewCompanyMode(null, null);
                            }
                        }
                        // Set whenever the API key field is non-empty, even when no companies were
                        // stored for it.
                        hasSavedCompanies = true;
                    }
                    else
                    {
                        hasSavedCompanies = false;
                    }

                    appearingLock = false;

                    if (appdata.NoCameraPermissions)
                    {
                        Scanner.IsEnabled = false;
                        Scanner.Opacity = 0.5;
                    }
                }
                AppData binding = (AppData) BindingContext;
                string ssidInUse = DependencyService.Get<IConnectionInfo>().GetCurrentWiFiSSID();
                // An SSID reported as "<unknown ssid>" is treated as no SSID.
                if (Utilities.Matches(ssidInUse, "<unknown ssid>"))
                {
                    ssidInUse = "";
                }
                // The binding is written only when the SSID has changed.
                if (Utilities.DiffersFrom(binding.SSID, ssidInUse))
                {
                    binding.SSID = ssidInUse;
                }
                _fromScan = false;
            }
            catch (Exception e)
            {
                await _rootPage.HandleError(e.Message, null, null, null, e);
            }
        }
    }
}
