/*
 * Holds the app's login fields, current company, card layout settings and number formats, and
 * raises PropertyChanged when a tracked property changes value. Tracked setters go through Set,
 * which compares with the default equality comparer and notifies only on a real change. SSID,
 * LockOutOfApp and the other auto-properties raise no notification. SetLoginSMData copies the
 * connection fields and session token into the service data held by the first page on the
 * navigation stack.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace IxreVo
{
    // The app's state: connection fields, company, card layout and number formats (BindingContext of the pages).
    public class AppData : INotifyPropertyChanged
    {
        /// <summary>
        /// Read once per instance as the initial allowInsecureConnection, so it must be set before
        /// AppData is created. The console head sets it from --allow-http.
        /// </summary>
        public static bool AllowInsecureDefault;

        public bool allowInsecureConnection = AllowInsecureDefault;
        public string _sessionToken;

        private string server, apiKey, userName, password, terminal, currentCompany;
        private List<PanelColumn> panelColumns = new List<PanelColumn>();
        /// <summary>
        /// Card layout defaults are 2 columns, spacing 5 and font size 16.
        /// </summary>
        private int cardColumns = 2, cardSpacing = 5, cardFontSize = 16;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Server { get => server; set => Set(ref server, value); }
        public string APIKey { get => apiKey; set => Set(ref apiKey, value); }
        public string UserName { get => userName; set => Set(ref userName, value); }
        public string Password { get => password; set => Set(ref password, value); }
        public string Terminal { get => terminal; set => Set(ref terminal, value); }
        public string CurrentCompany { get => currentCompany; set => Set(ref currentCompany, value); }
        /// <summary>
        /// Assigning a new list notifies, while adding or removing items in the list does not.
        /// </summary>
        public List<PanelColumn> PanelColumns { get => panelColumns; set => Set(ref panelColumns, value); }
        public int CardColumns { get => cardColumns; set => Set(ref cardColumns, value); }
        public int CardSpacing { get => cardSpacing; set => Set(ref cardSpacing, value); }
        public int CardFontSize { get => cardFontSize; set => Set(ref cardFontSize, value); }

        public string SSID { get; set; }
        public bool LockOutOfApp { get; set; }
        public bool NoCameraPermissions { get; set; }
        public CurrencyCode CurrencyCode { get; set; }
        public NumberFormatInfo NFI { get; set; }
        public SfListView ListView { get; set; }

        public void SetLoginSMData()
        {
            // Needs a navigation-based MainPage with a NavigationScreen at the bottom of the
            // stack, and throws otherwise.
            var smData = ((NavigationScreen)Application.Current.MainPage.Navigation.NavigationStack[0]).Service.DashboardSMData;
            smData.Server = Server;
            smData.APIKey = APIKey;
            smData.UserName = UserName;
            smData.Password = Password;
            smData.Terminal = Terminal;
            smData.SessionToken = _sessionToken;
        }

        public string GetAppName()
        {
            return Languages.AppNameDashboards;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // For PanelColumns the default comparer checks reference identity, so assigning the
            // same list again raises nothing.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
