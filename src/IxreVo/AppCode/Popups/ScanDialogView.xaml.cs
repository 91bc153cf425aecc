/*
 * A scanning panel that takes a code either from the camera control Scanner or from the typed
 * EntryData field. Both routes end in HandleScanResult, which switches the torch off and raises
 * ScanResultEventHandler. Cancel does the same torch shut-off before raising
 * CancelButtonEventHandler. ShowManualInput, ScanEnabled and Instructions update their controls
 * directly. The grid layout is recomputed by Sizing on every size change, reading the current
 * orientation and showManualInput.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace IxreVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanDialogView : ContentView, IScanResultHandler
    {
        private bool showManualInput = false;
        public bool ShowManualInput
        {
            get => showManualInput;
            set
            {
                // Controls are touched only on a real change, so setting the same value again does
                // nothing.
                if (value != showManualInput)
                {
                    showManualInput = value;
                    ColorBox.IsVisible = EntryInfo.IsVisible = showManualInput;
                }
            }
        }
        private bool _scanEnabled = false;
        public bool ScanEnabled
        {
            get => _scanEnabled;
            set
            {
                if (_scanEnabled != value)
                {
                    _scanEnabled = value;
                    // The start button is hidden while a scan runs.
                    Start_Scan.IsVisible = !_scanEnabled;
                }
            }
        }

        public System.EventHandler TorchButtonEventHandler { get; set; }
        public System.EventHandler BeginScanButtonEventHandler { get; set; }
        public System.EventHandler CancelButtonEventHandler { get; set; }
        public System.EventHandler ScanResultEventHandler { get; set; }
        private string _instructions = "something";
        public string Instructions
        {
            get { return _instructions; }
            set
            {
                if (!string.Equals(_instructions, value))
                {
                    _instructions = value;

                   // The label is set only when the text differs by ordinal comparison.
                   InstructionsLabel.Text = _instructions;
                    
                }
            }
        }
        public ScanDialogView(bool QR = false)
        {
            InitializeComponent();
            // The torch is turned off first so it does not stay lit after the panel is dismissed.
            Cancel.Clicked += (s, e) =>
            {
                if (Scanner.IsTorchOn)
                {
                    Scanner.ToggleTorch();
                }
                CancelButtonEventHandler?.Invoke(this, e);
            };
            

            SizeChanged += Sizing;
            Enter.Clicked += async (sender, args) =>
            {
                // Null text becomes an empty string, so the handler always receives a non-null
                // result.
                if (EntryData.Text == null)
                {
                    EntryData.Text = "";
                }
                HandleScanResult(EntryData.Text);
                
            };

            EntryData.Completed += async (sender, args) =>
            {
                if (EntryData.Text == null)
                {
                    EntryData.Text = "";
                }
                HandleScanResult(EntryData.Text);

            };
          
            ICheckFlashlight flashlightTest = DependencyService.Get<ICheckFlashlight>();
            // Without a flashlight both torch buttons are hidden, and the scan buttons take column
            // 1 spanning two columns, filling the freed space.
            if (!flashlightTest.hasFlashlight())
            {
                TorchOn.IsVisible = TorchOff.IsVisible = false;
                Grid.SetColumn(Start_Scan, 1);
                Grid.SetColumnSpan(Start_Scan, 2);
                Grid.SetColumn(Stop_Scan, 1);
                Grid.SetColumnSpan(Stop_Scan, 2);

            }

        }

        /// <summary>
        /// ContentView has no appearing event of its own, so the hosting page must call this to put
        /// the keyboard focus on the entry field.
        /// </summary>
        public void OnAppearing()
        {
            EntryData.Focus();
        }
        private void Sizing(object sender, EventArgs args)
        {
            // In portrait the side columns collapse. The camera gets 1 star against 0.5 for each
            // spacer row and 0.25 for the controls row.
            if (Height > Width)
            {
                LeftColumn.Width = RightColumn.Width = 0;
                TopRow.Height = BottomRow.Height = new GridLength(.5, GridUnitType.Star);
                CameraRow.Height = new GridLength(1, GridUnitType.Star);
                ControlsRow.Height = new GridLength(.25, GridUnitType.Star);
            }
            else
            {
                LeftColumn.Width = RightColumn.Width = GridLength.Star;
                TopRow.Height = BottomRow.Height = 0;
                // In landscape without manual input, the camera and controls rows split 4:1, so
                // the camera gets four fifths of the star height.
                CameraRow.Height = new GridLength(4, GridUnitType.Star);
                ControlsRow.Height = new GridLength(1, GridUnitType.Star);
                // In landscape, manual input swaps back to a portrait-like layout so the entry row
                // has room. This is read only here, so toggling ShowManualInput takes effect on
                // the next size change.
                if (showManualInput)
                {
                    LeftColumn.Width = RightColumn.Width = 0;
                    TopRow.Height = BottomRow.Height = new GridLength(1, GridUnitType.Star);
                    CameraRow.Height = new GridLength(1, GridUnitType.Star);
                    ControlsRow.Height = new GridLength(.5, GridUnitType.Star);
                }
            }
        }
        private void Torch_Clicked(object sender, EventArgs e)
        {
            Scanner.ToggleTorch();

        }

        private void Scan_Clicked(object sender, EventArgs e)
        {
            // One button both starts and stops the scan, choosing by the scanner's current state
            // and keeping ScanEnabled in step.
            if (!Scanner.IsScanning)
            {
                Scanner.StartScan();
                ScanEnabled = true;
            }
            else
            {
                Scanner.StopScan();
                ScanEnabled = false;
            }

        }
        public void HandleScanResult(string result)
        {
            if (Scanner.IsTorchOn)
            {
                Scanner.ToggleTorch();
            }
            // The result string itself is passed as the sender, with empty event arguments.
            ScanResultEventHandler?.Invoke(result, new EventArgs());
        }
        private void Scanner_ScanCompleted(object sender, ScanCompletedEventArgs e)
        {
            
            HandleScanResult(e.Result);
        }

    }
}
