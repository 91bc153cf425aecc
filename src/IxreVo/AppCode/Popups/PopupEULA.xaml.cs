/*
 * Shows an agreement PDF inside a popup view and forwards its button clicks to commands supplied
 * by the host. The host sets PDFStream, the three commands and IsReadOnly through bindable
 * properties. The view binds its own XAML against itself, so those values reach the PDF viewer and
 * buttons directly. Setting IsReadOnly to true hides the agreement controls.
 */
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPdfViewer.XForms;
namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupEULA : ContentView
    {
        #region Fields

        #region Bindable Fields

        /// <summary>
        /// Registered under the name "PDFStream" to match the CLR property below, so XAML bindings
        /// using that name reach this field.
        /// </summary>
        public static readonly BindableProperty SourceStreamProperty =
            BindableProperty.Create("PDFStream", typeof(Stream), typeof(PopupEULA), null, BindingMode.OneWay);

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(PopupEULA), null, BindingMode.OneWay);

        public static readonly BindableProperty AcceptCommandProperty =
            BindableProperty.Create("AcceptCommand", typeof(ICommand), typeof(PopupEULA), null, BindingMode.OneWay);

        public static readonly BindableProperty CloseCommandProperty =
            BindableProperty.Create("CloseCommand", typeof(ICommand), typeof(PopupEULA), null, BindingMode.OneWay);

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create("IsReadOnly",
                typeof(bool), typeof(PopupEULA),
                default(bool), BindingMode.OneWay,
                null, OnIsReadOnlyChanged);

        /// <summary>
        /// Runs only when the value actually changes. Because the default is false, the agreement
        /// controls keep their XAML visibility until IsReadOnly is first set; setting true gives
        /// IsVisible false.
        /// </summary>
        static void OnIsReadOnlyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PopupEULA popupEULA = bindable as PopupEULA;

            bool IsReadOnly = (bool)newValue;

            popupEULA.AgreementControls.IsVisible = !IsReadOnly;
        }
        #endregion

        #endregion

        #region Properties

        public Stream PDFStream
        {
            get => (Stream)GetValue(SourceStreamProperty);
            set => SetValue(SourceStreamProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }



        public ICommand AcceptCommand
        {
            get => (ICommand)GetValue(AcceptCommandProperty);
            set => SetValue(AcceptCommandProperty, value);
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        #endregion

        #region ctor

        public PopupEULA()
        {
            InitializeComponent();
            // Makes the control its own binding context, so XAML bindings to PDFStream and the
            // commands resolve against these properties rather than an inherited context.
            BindingContext = this;

            // Must follow InitializeComponent, which creates pdfViewerControl; without the toolbar
            // the viewer only displays the document.
            pdfViewerControl.Toolbar.Enabled = false;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Passes the clicked button as the command parameter, as the other two handlers also do.
        /// </summary>
        void AcceptButton_Clicked(object sender, System.EventArgs e)
        {
            AcceptCommand.Execute(sender);
        }

        void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            CancelCommand.Execute(sender);
        }

        void ClosButton_Clicked(object sender, System.EventArgs e)
        {
            CloseCommand.Execute(sender);
        }

        #endregion
    }
}
