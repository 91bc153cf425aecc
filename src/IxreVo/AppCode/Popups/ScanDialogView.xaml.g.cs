using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreVo
{
    public partial class ScanDialogView : global::Xamarin.Forms.ContentView
    {
        private global::Xamarin.Forms.RowDefinition TopRow;
        private global::Xamarin.Forms.RowDefinition CameraRow;
        private global::Xamarin.Forms.RowDefinition ControlsRow;
        private global::Xamarin.Forms.RowDefinition BottomRow;
        private global::Xamarin.Forms.ColumnDefinition LeftColumn;
        private global::Xamarin.Forms.ColumnDefinition RightColumn;
        private global::Xamarin.Forms.BoxView ColorBox;
        private global::Xamarin.Forms.StackLayout EntryInfo;
        private global::Xamarin.Forms.Label InstructionsLabel;
        private global::Xamarin.Forms.StackLayout EntryStack;
        private global::Xamarin.Forms.Frame EntryFrame;
        private global::Xamarin.Forms.Entry EntryData;
        private global::Xamarin.Forms.Button Enter;
        private global::IxreVo.CodeScanner Scanner;
        private global::IxreVo.SVGImageButton TorchOff;
        private global::IxreVo.SVGImageButton TorchOn;
        private global::IxreVo.SVGImageButton Stop_Scan;
        private global::IxreVo.SVGImageButton Start_Scan;
        private global::IxreVo.SVGImageButton Cancel;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ScanDialogView));
            TopRow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition>(this, "TopRow");
            CameraRow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition>(this, "CameraRow");
            ControlsRow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition>(this, "ControlsRow");
            BottomRow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition>(this, "BottomRow");
            LeftColumn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition>(this, "LeftColumn");
            RightColumn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition>(this, "RightColumn");
            ColorBox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "ColorBox");
            EntryInfo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "EntryInfo");
            InstructionsLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "InstructionsLabel");
            EntryStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "EntryStack");
            EntryFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "EntryFrame");
            EntryData = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "EntryData");
            Enter = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "Enter");
            Scanner = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.CodeScanner>(this, "Scanner");
            TorchOff = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "TorchOff");
            TorchOn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "TorchOn");
            Stop_Scan = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Stop_Scan");
            Start_Scan = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Start_Scan");
            Cancel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IxreVo.SVGImageButton>(this, "Cancel");
        }
    }
}
