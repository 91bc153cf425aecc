/*
 * A startup page that restores the saved language and connection settings and then sends the user
 * either to the dashboard or to the connection page. The constructor seeds
 * Application.Current.Properties with language defaults and placeholder values, then fills the
 * labels. OnAppearing checks camera permission, loads the saved server, key, user name and
 * password, and checks the EULA, the https rule, the version and registration before pushing the
 * dashboard; any failure pushes a ConnectionPage instead. The TryCatch wrappers send failures to
 * HandleError, which shows an alert, logs the error, closes popups and returns to the connection
 * page. The straightToConnectionInfo and stopOnAppearing flags decide whether OnAppearing runs its
 * auto-login at all, and each pushed page shares this page's AppData.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using IxreVo;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using System.Linq;
using System.Globalization;


namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationScreen : ContentPage
    {
        #region Properties
        /// <summary>
        /// Casts BindingContext on every read. The constructor assigns a new AppData before the
        /// first read, and pages pushed from here receive the same instance.
        /// </summary>
        public AppData appdata
        {
            get
            {
                return (AppData)BindingContext;
            }
        }

        #endregion

        /// <summary>
        /// CheckPermissions sets this when a permission is refused, so OnAppearing returns before
        /// loading credentials. Nothing in this class resets it.
        /// </summary>
        bool stopOnAppearing = false;
        /// <summary>
        /// While true, OnAppearing skips the whole startup routine. HandleError and
        /// GoToConnectionInfo set it so that coming back to this page after an error does not
        /// repeat the auto-login.
        /// </summary>
        public bool straightToConnectionInfo = false;
        public Dashboards.DashboardsServiceManager Service = new Dashboards.DashboardsServiceManager();

        #region Constructor

        public NavigationScreen()
        {
            this.InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Must come before the appdata read further down, because appdata casts
            // BindingContext.
            BindingContext = new AppData();

            // deviceCulture is overwritten on every construction. currentLanguage and languagePath
            // are only defaulted when absent, so a choice stored by ChangeLocalization survives.
            Xamarin.Forms.Application.Current.Properties["deviceCulture"] = System.Globalization.CultureInfo.CurrentCulture.ToString();

            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey("currentLanguage"))
            {
                Xamarin.Forms.Application.Current.Properties["currentLanguage"] = "en-US";
            }

            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey("languagePath"))
            {
                Xamarin.Forms.Application.Current.Properties["languagePath"] = "English";
            }

            var language = Xamarin.Forms.Application.Current.Properties["currentLanguage"] as string;

            // The CultureInfo constructor throws for a name that is not a culture. The values
            // written in this class are en-US, es-MX and fr-FR.
            var culture = new System.Globalization.CultureInfo(language);
            Languages.Culture = culture;
            Xamarin.Forms.DependencyService.Get<ILocalize>().SetLocale(culture);

            Xamarin.Forms.Application.Current.Properties["CurrentAPI"] = "API: " + Service.APIVersion;
            // The shop API range and build start as the localized unreachable text.
            Xamarin.Forms.Application.Current.Properties["ShopAPIMin"] = Languages.Unreachable;
            Xamarin.Forms.Application.Current.Properties["ShopAPIMax"] = Languages.Unreachable;
            Xamarin.Forms.Application.Current.Properties["ShopBuild"] = Languages.Unreachable;

            Copyright.Text = $"Copyright © {DateTime.Now.Year}. Dramerex Industrial Software Corp.";

            var buildVersion = Xamarin.Forms.DependencyService.Get<IBuildVersion>().GetVersion();
            BuildVersion.Text = "Version: " + buildVersion;

            AppName.Text = appdata.GetAppName();

            //set activity indicator to true by default
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// This is async void and runs each time the page appears, so the flags decide whether the
        /// auto-login repeats. Exceptions inside the try are shown and end on the connection page.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            AppData data = (AppData)BindingContext;

            if (!straightToConnectionInfo)
            {
                try
                {
                    // Only the camera is checked here, since location and storage default to
                    // false. A refusal has already navigated to the connection page and set
                    // stopOnAppearing.
                    await CheckPermissions();

                    if (stopOnAppearing)
                    {
                        return;
                    }

                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Server"))
                    {
                        data.Server = Xamarin.Forms.Application.Current.Properties["Server"] as string;
                    }

                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("APIKey"))
                    {
                        data.APIKey = Xamarin.Forms.Application.Current.Properties["APIKey"] as string;
                    }

                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UserName"))
                    {
                        data.UserName = Xamarin.Forms.Application.Current.Properties["UserName"] as string;
                    }

                    // The password comes from secure storage rather than Properties. The pattern
                    // match assigns it only when a non-null string is returned.
                    if (await Xamarin.Essentials.SecureStorage.GetAsync("PlainTextPassword") is string password)
                    {
                        data.Password = password;
                    }

                    bool isEULAAccepted = Service.CheckIsEulaAccepted();
                    // Auto-login needs all four credentials non-empty and an accepted EULA. If any
                    // one is missing, the user goes to the connection page.
                    if ((!string.IsNullOrEmpty(data.Server) && !string.IsNullOrEmpty(data.APIKey) && !string.IsNullOrEmpty(data.UserName)
                        && !string.IsNullOrEmpty(data.Password)) && isEULAAccepted)
                    {
                        if ((Utilities.HasMatch(data.Server, "https://") || data.allowInsecureConnection))
                        {
                            appdata.SetLoginSMData();
                            // A failed version check shows the minimum-requirement error and
                            // pushes the connection page instead of the dashboard.
                            if (!await Service.VersionCheck())
                            {
                                await Utilities.ShowPromptDialog(Languages.Error, Languages.MinReqError);
                                await NavigateToConnectionInfo();
                            }
                            else
                            {
                                await NavigateToDashboard();
                            }
                        }
                        else
                        {
                            await NavigateToConnectionInfo();
                        }
                    }
                    else
                    {
                        await NavigateToConnectionInfo();
                    }
                }
                catch (Exception e)
                {
                    await Utilities.ShowPromptDialog(Languages.Error, Languages.ErrorOccured + " " + e.Message);
                    await NavigateToConnectionInfo();
                }

            }
        }

        public async Task NavigateToDashboard()
        {
            // Blocks touches while registration and navigation run. The catch does not rethrow, so
            // input is re-enabled on both the success and the failure path.
            InputTransparent = true;

            try
            {
                var data = (AppData)BindingContext;
                Dictionary<string, object> loginResponse = await Service.Register();
                // An errorMessage in the response becomes the localized login error. The catch
                // below handles it, so the user ends on the connection page.
                if (Utilities.HasValueFor<string>(loginResponse, "errorMessage"))
                {
                    throw new System.Exception(Languages.LoginError);
                }

                // The cast throws if companyInfo is missing or is not a string, and that exception
                // takes the same catch path.
                appdata.CurrentCompany = (string)loginResponse["companyInfo"];

                // Pushes Dashboard page.
                var page = new Dashboards.DashboardPage(){BindingContext = this.BindingContext};
                await this.Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                await Utilities.ShowPromptDialog(Languages.Error, Languages.ErrorOccured + " " + ex.Message);
                await NavigateToConnectionInfo();
            }

            InputTransparent = false;
            // The indicator started in the constructor is stopped here and in the TryCatch
            // handlers.
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
        }

        /// <summary>
        /// SetLoginSMData runs before Login and again after the session token is stored. The method
        /// throws on a non-empty errorMessage or on a missing or empty result, and leaves handling
        /// to its caller, such as AttemptServiceCall.
        /// </summary>
        public async Task HandleLogin() {
            appdata.SetLoginSMData();
            Dictionary<string, string> result = await Service.Login();
            if(result.ContainsKey("errorMessage") && !string.IsNullOrEmpty(result["errorMessage"])) {
                throw new Exception("Unable to Login: " + result["errorMessage"]);
            }
            if(result.ContainsKey("result") && !string.IsNullOrEmpty(result["result"])){
                appdata._sessionToken = result["result"];
                appdata.SetLoginSMData();
            } else {
                throw new Exception(Languages.SessionTokenError);
            }
        }


        public async Task PopPopup()
        {
            // Pops only the top popup, and only when one exists; with no popup the method does
            // nothing.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        /// <summary>
        /// Always pushes a new ConnectionPage with the same AppData, whatever is already on the
        /// stack. GoToConnectionInfo unwinds the stack instead.
        /// </summary>
        public async Task NavigateToConnectionInfo()
        {
            InputTransparent = true;
            AppData data = (AppData)BindingContext;
            // Pushes Connection Info page.
            var page = new ConnectionPage(){BindingContext = data};

            await this.Navigation.PushAsync(page);

            InputTransparent = false;
        }

        /// <summary>
        /// Null or Cancel does nothing, and neither does choosing the language already stored. For
        /// example, current es-MX with Spanish leaves everything unchanged and skips the callback;
        /// current en-US with French stores fr-FR and French, then awaits the callback. Any other
        /// language text changes no property but still runs the callback. Languages.Culture is not
        /// updated here; the stored name is applied where currentLanguage is read, as in the
        /// constructor.
        /// </summary>
        public async Task ChangeLocalization(string language, Func<Task> OnLanguageChanged)
        {
            if ((language != null && language != Languages.Cancel))
            {
                var currentLanguage = Xamarin.Forms.Application.Current.Properties["currentLanguage"] as string;
                if (!currentLanguage.Contains("en") || language != Languages.English)
                {
                    if (!currentLanguage.Contains("es") || language != Languages.Spanish)
                    {
                        if (!currentLanguage.Contains("fr") || language != Languages.French)
                        {
                            if (language == Languages.English)
                            {
                                Xamarin.Forms.Application.Current.Properties["currentLanguage"] = "en-US";
                                Xamarin.Forms.Application.Current.Properties["languagePath"] = "English";
                            }
                            else if (language == Languages.Spanish)
                            {
                                Xamarin.Forms.Application.Current.Properties["currentLanguage"] = "es-MX";
                                Xamarin.Forms.Application.Current.Properties["languagePath"] = "Spanish";
                            }
                            else if (language == Languages.French)
                            {
                                Xamarin.Forms.Application.Current.Properties["currentLanguage"] = "fr-FR";
                                Xamarin.Forms.Application.Current.Properties["languagePath"] = "French";
                            }

                            await OnLanguageChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The params array is passed to the delegate unchanged by TryCatch and AttemptServiceCall.
        /// </summary>
        public delegate Task RequestFunction(params object[] args);
        public delegate Task<T> TypedRequestFunction<T>(params object[] args);

        /// <summary>
        /// utilize this function when the return of the function must be checked for pass/fail checks within the response object
        /// </summary>
        public async Task<T> TryCatch<T>(TypedRequestFunction<T> requestFunction, params object[] functionArgs)
        {
            // On failure default(T) is returned, for example null for a reference type or 0 for
            // int, so callers must check the result.
            T response = default;
            try
            {
                response = await requestFunction(functionArgs);
            }
            catch (Exception ex)
            {
                // The chained assignment hides the indicator and re-enables input before the error
                // dialog appears.
                ActivityIndicator.IsRunning = ActivityIndicator.IsVisible = InputTransparent = false;

                // HandleError ends by navigating to the connection page, so the caller then
                // continues on that page.
                await HandleError(ex.Message, null, null, null, ex);
            }
            
            return response;
        }

        /// <summary>
        /// utilize this function when the return of the original function has expected form and can be checked against the response object
        /// </summary>
        public async Task TryCatch(RequestFunction requestFunction, params object[] functionArgs)
        {
            try
            {
                await requestFunction(functionArgs);
            }
            catch (Exception ex)
            {
                // Same recovery as the typed overload, with no result to return.
                ActivityIndicator.IsRunning = ActivityIndicator.IsVisible = InputTransparent = false;

                await HandleError(ex.Message, null, null, null, ex);
            }
        }
        /// <summary>
        /// a safety mechanism to handle the possibility of a discoonnected session object, the user will be automatically logged in again if a
        /// connection error occurs and the expected object will be returned
        /// </summary>
        public async Task<T> AttemptServiceCall<T>(TypedRequestFunction<T> requestFunction, params object[] functionArgs)
        {
            // Any exception from the first call triggers HandleLogin and one retry with the same
            // arguments, not only connection errors. An exception from the login or the retry
            // reaches the caller.
            T result = default;
            try
            {
                result = await requestFunction(functionArgs);
            }
            catch (Exception ex)
            {
                try
                {
                    await HandleLogin();

                    result = await requestFunction(functionArgs);
                }
                catch (Exception f)
                {
                    throw f;
                }
            }

            return result;
        }

        /// <summary>
        /// handles the Exception object by displaying its message within the device window 
        /// and navigating the connection info page for the user to make any updates to their profile
        /// </summary>
        public async Task HandleError(string message, string title = "", string messagePreamble = "", string buttonText = "", Exception ex = null)
        {
            // Setting the flag first keeps OnAppearing from repeating the auto-login if this page
            // reappears during the navigation below.
            straightToConnectionInfo = true;
            string errorTitle = Languages.Error;
            // A null or empty argument falls back to the localized default. The TryCatch wrappers
            // pass null for title, preamble and button text.
            errorTitle = string.IsNullOrEmpty(title) == false ? title : errorTitle;

            string preamble = Languages.ErrorOccured;
            if (string.IsNullOrEmpty(messagePreamble) == false)
            {
                preamble = messagePreamble;
            }

            string buttonDisplayText = Languages.OK;
            if (string.IsNullOrEmpty(buttonText) == false)
            {
                buttonDisplayText = buttonText;
            }

            // The alert is shown through the application's MainPage, not this page.
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(errorTitle, preamble + " " + message, buttonDisplayText);

            if(ex != null)
            {
                // Two log slots are kept: the previous errorLog moves to errorLog2 and the new
                // entry takes errorLog, so an older errorLog2 is lost. SavePropertiesAsync then
                // persists both.
                string errorMessage = Utilities.GetErrorInfo(ex, preamble, 2000);
                if (Application.Current.Properties.ContainsKey("errorLog"))
                {
                    Application.Current.Properties["errorLog2"] = Application.Current.Properties["errorLog"] as string;
                    Application.Current.Properties["errorLog"] = errorMessage;
                }
                else
                {
                    Application.Current.Properties["errorLog"] = errorMessage;
                }

                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }

            // All popups are closed before page navigation so none stays above the connection
            // page.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await GoToConnectionInfo();
        }

        /// <summary>
        /// redirects the user to their connection information only if they are not already at the connection info page instance
        /// </summary>
        public async Task GoToConnectionInfo()
        {
            // Pops pages while the stack holds more than the root, returning as soon as the last
            // entry of stack is a ConnectionPage. If the loop reaches the root, a new
            // ConnectionPage that shares this BindingContext is pushed.
            straightToConnectionInfo = true;
            var stack = Navigation.NavigationStack;
            while (stack.Count != 1)
            {
                await Navigation.PopAsync();
                var type = stack[stack.Count - 1].GetType();
                if (type == typeof(ConnectionPage))
                    return;
            }

            await Navigation.PushAsync(new ConnectionPage { BindingContext = BindingContext });
            // Cleared only after a fresh push. The early return above leaves the flag true.
            straightToConnectionInfo = false;
        }

        #region application permission request handle

        /// <summary>
        /// Camera is always checked; location and storage only on request. A camera refusal sets
        /// NoCameraPermissions and navigates away. A location refusal sets LockOutOfApp and returns
        /// before the storage check, and a storage refusal also sets LockOutOfApp. Every refusal
        /// sets stopOnAppearing.
        /// </summary>
        public async Task CheckPermissions(bool checkLocation = false, bool checkStorage = false)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                // RequestPermissionsAsync returns a dictionary keyed by permission, so the result
                // is read back under the same key.
                if (results[Permission.Camera] != PermissionStatus.Granted)
                {
                    stopOnAppearing = true;
                    appdata.NoCameraPermissions = true;
                    await Utilities.ShowPromptDialog(Languages.Error, Languages.InsufficientCameraPermissions);
                    await GoToConnectionInfo();
                }
            }

            if (checkLocation)
            {
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse) != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);
                    if (results[Permission.LocationWhenInUse] != PermissionStatus.Granted)
                    {
                        stopOnAppearing = true;
                        appdata.LockOutOfApp = true;
                        await Utilities.ShowPromptDialog(Languages.Error, Languages.InsufficientLocationPermissions);
                        return;
                    }
                }
            }

            if (checkStorage)
            {
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results[Permission.Storage] != PermissionStatus.Granted)
                    {
                        stopOnAppearing = true;
                        appdata.LockOutOfApp = true;
                        await Utilities.ShowPromptDialog(Languages.Error, Languages.InsufficientStoragePermissions);
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
