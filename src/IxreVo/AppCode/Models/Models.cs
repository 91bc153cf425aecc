using System.ComponentModel;
using Newtonsoft.Json;

namespace IxreVo
{
    // A saved connection, listed on the Connection page under its API key.
    public class CompanyData
    {
        public string CompanyInfo { get; set; }
        public string APIKey { get; set; }
        public string Server { get; set; }
        public string Terminal { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// A deserialized CompanyData always has a null Password until it is set separately.
        /// </summary>
        [JsonIgnore] // kept in secure storage
        public string Password { get; set; }
    }

    // A panel column shown on the cards, in the user's order.
    public class PanelColumn : INotifyPropertyChanged
    {
        private bool showFirstLabel = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These two raise no PropertyChanged, so a change after binding does not reach the UI.
        /// </summary>
        public string FieldName { get; set; }
        public string BindingPropertyName { get; set; }

        public bool ShowFirstLabel
        {
            get => showFirstLabel;
            // Unlike AppData, this notifies on every set, even when the value is unchanged.
            set
            {
                showFirstLabel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowFirstLabel)));
            }
        }
    }

    // The company's currency (the number format itself comes as a NumberFormatInfo).
    public class CurrencyCode
    {
        public string Code { get; set; }
        public string Symbol { get; set; }
        public int DecimalDigits { get; set; }
    }
}
