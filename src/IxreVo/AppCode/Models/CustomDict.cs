/*
 * A string-keyed dictionary that also raises PropertyChanged. Spacing and FontSize read and write
 * the card settings of the AppData bound to the root page. Between AttachEventHandler and
 * DetachEventHandler, AppData's changes to those settings are re-raised as this object's own
 * Spacing or FontSize change. AppData's event holds each attached instance until it is detached.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace IxreVo
{
    // One card's row of panel data; Spacing and FontSize follow AppData's card settings while attached.
    public class CustomDict : Dictionary<string, object>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static AppData appdata => (AppData)Application.Current.MainPage.Navigation.NavigationStack[0].BindingContext;

        public double Spacing
        {
            get => appdata.CardSpacing;
            // Setting truncates toward zero, so 12.7 stores 12; this applies to FontSize as well.
            set => appdata.CardSpacing = (int)value;
        }

        public double FontSize
        {
            get => appdata.CardFontSize;
            set => appdata.CardFontSize = (int)value;
        }

        public void AttachEventHandler()
        {
            // Attaching twice subscribes twice, so each change is raised twice until the handler
            // is detached twice.
            appdata.PropertyChanged += AppData_PropertyChanged;
        }

        public void DetachEventHandler()
        {
            appdata.PropertyChanged -= AppData_PropertyChanged;
        }

        private void AppData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AppData.CardSpacing))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Spacing)));
            }
            else if (e.PropertyName == nameof(AppData.CardFontSize))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FontSize)));
            }
        }
    }
}
