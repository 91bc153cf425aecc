/*
 * Builds a popup view that shows a title and a message, then fills its input area based on the
 * optional parameters: a row of response buttons, a text entry with an OK button, or a single OK
 * button. Each path reports back through OptionEventHandler, passing the answer as the sender
 * argument: the chosen response ID as text, the typed text, or an empty string. Each click handler
 * sets InputTransparent, so the popup stops taking input after the first answer. Sizing runs on
 * every SizeChanged and keeps the popup width tied to the main page.
 */
namespace IxreVo
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptDialog : ContentView
    {
        /// <summary>
        /// Latest text of the entry, updated on each TextChanged; it stays null if the user submits
        /// without typing.
        /// </summary>
        private string entryText;
        /// <summary>
        /// Receives the answer as its sender argument, not the control. When nothing is subscribed,
        /// the null-conditional invoke drops the answer silently.
        /// </summary>
        public EventHandler OptionEventHandler { get; set; }

        public PromptDialog(string title, string message, ProPromptValidationParameters proPromptParameters = null)
        {
            InitializeComponent();

            PopupStack.BackgroundColor = Color.FromHex("#DBEDFF");

            var assembly = Assembly.GetExecutingAssembly();

            this.SizeChanged += Sizing;

            this.Title.Text = title;
            this.Message.Text = message;

            string svg = $"{assembly.GetName().Name}.Assets.Common.Dynamic.svg";

            // With null parameters a single OK button is added; with any other prompt type, no
            // input controls are added at all.
            if (proPromptParameters != null)
            {
                if (proPromptParameters.proPromptType == ProPromptType.HasResponseOptionsPrompt)
                {
                    // Each option must also be a key in responseIDs, or the dictionary indexer
                    // throws KeyNotFoundException.
                    foreach (string option in proPromptParameters.options)
                    {
                        var id = proPromptParameters.responseIDs[option];
                        ResponseButtonContext rbc = new ResponseButtonContext(id);

                        SVGImageButton svgButton = new SVGImageButton() { SVGImageName = svg, DynamicImageText = Utilities.GetValue<string, string>(PromptDialog.OptionsMap, option),
                                                                          ButtonBackgroundColor = Color.FromHex("#1e90ff"), BindingContext = rbc, HeightRequest = 1000, WidthRequest = 1000 };
                        svgButton.Clicked += ResponseClicked;

                        StackLayout buttonStack = new StackLayout() { HeightRequest = 1000, WidthRequest = 1000 };

                        buttonStack.Children.Add(svgButton);
                        UserInputStack.Children.Add(buttonStack);
                    }

                    // Reserves 110 per button plus 5 of spacing each, so three options give 330 +
                    // 15 = 345.
                    UserInputStack.WidthRequest = proPromptParameters.options.Count * 110 + (proPromptParameters.options.Count * 5);

                    return;
                }
                else if (proPromptParameters.proPromptType == ProPromptType.IsUserInputPrompt)
                {
                    Entry userInput = new Entry();
                    // The field is copied on every keystroke because EntryClicked reads the field,
                    // not the entry.
                    userInput.TextChanged += (s, a) =>
                    {
                        this.entryText = userInput.Text;
                    };

                    SVGImageButton svgButton = new SVGImageButton()
                    {
                        SVGImageName = svg,
                        DynamicImageText = Languages.OK,
                        ButtonBackgroundColor = Color.FromHex("#1e90ff"),
                        HeightRequest = 100, WidthRequest = 110
                    };
                    svgButton.Clicked += EntryClicked;

                    // Pressing Enter in the entry submits the same way as tapping OK.
                    userInput.Completed += EntryClicked;

                    // Fill-and-expand lets the entry take whatever width the 110-wide button
                    // leaves.
                    this.UserInputStack.HorizontalOptions = userInput.HorizontalOptions = LayoutOptions.FillAndExpand;
                    this.UserInputStack.Children.Add(userInput);
                    this.UserInputStack.Children.Add(svgButton);

                    return;
                }
            }
            else
            {
                SVGImageButton svgButton = new SVGImageButton() { SVGImageName = svg, DynamicImageText = Languages.OK,
                                                                  ButtonBackgroundColor = Color.FromHex("#1e90ff"),
                                                                  HeightRequest = 100, WidthRequest = 100 };

                svgButton.Clicked += ReturnClicked;

                UserInputStack.Children.Add(svgButton);
            }
        }

        private void Sizing(object sender, System.EventArgs e)
        {
            // Uses the shorter page side, so an 800 by 600 page gives a popup width of 600 * 3 / 4
            // = 450.
            double minSide = Math.Min(Application.Current.MainPage.Height, Application.Current.MainPage.Width);

            PopupStack.WidthRequest = minSide * 3 / 4.0;

            // Only messages over 850 characters are capped to half the page height. Shorter
            // messages keep their natural height.
            if (Message.Text.Length > 850)
            {
                this.MessageScroller.HeightRequest = Application.Current.MainPage.Height / 2.0;
            }

        }

        private void ResponseClicked(object sender, EventArgs e)
        {
            // Blocks further taps, so each dialog yields only one answer.
            this.InputTransparent = true;

            // This cast relies on the constructor having bound a ResponseButtonContext to every
            // response button.
            ResponseButtonContext responseButtonContext = (ResponseButtonContext)(((SVGImageButton)sender).BindingContext);
            this.OptionEventHandler?.Invoke(responseButtonContext.ResponseID.ToString(), e);
        }

        private void EntryClicked(object sender, EventArgs e)
        {
            this.InputTransparent = true;
            this.OptionEventHandler?.Invoke(this.entryText, e);
        }

        private void ReturnClicked(object sender, EventArgs e)
        {
            this.InputTransparent = true;

            // An empty string marks a plain acknowledgement with no choice or text.
            this.OptionEventHandler?.Invoke("", e);
        }

        /// <summary>
        /// Maps option keys to upper-cased localized labels for the response buttons. The values
        /// are built once, when the static field is initialized.
        /// </summary>
        public static Dictionary<string, string> OptionsMap = new Dictionary<string, string>() {
            { "OK", Languages.ResponseOptions_OK.ToUpper() },
            { "CANCEL", Languages.ResponseOptions_CANCEL.ToUpper() },
            { "ABORT", Languages.ResponseOptions_ABORT.ToUpper() },
            { "RETRY", Languages.ResponseOptions_RETRY.ToUpper() },
            { "IGNORE", Languages.ResponseOptions_IGNORE.ToUpper() },
            { "YES", Languages.ResponseOptions_YES.ToUpper() },
            { "NO", Languages.ResponseOptions_NO.ToUpper() },
            { "YES_ALL", Languages.ResponseOptions_YES_ALL.ToUpper() },
            { "NO_ALL", Languages.ResponseOptions_NO_ALL.ToUpper() },
            { "MERGE", Languages.ResponseOptions_MERGE.ToUpper() },
            { "REPLACE", Languages.ResponseOptions_REPLACE.ToUpper() },
            { "I_AGREE", Languages.ResponseOptions_I_AGREE.ToUpper() },
            { "DECLINE", Languages.ResponseOptions_DECLINE.ToUpper() }
        };
    }

    /// <summary>
    /// Carries a button's response ID through its BindingContext to ResponseClicked.
    /// </summary>
    public class ResponseButtonContext
    {
        public int ResponseID;
        public ResponseButtonContext(int responseID)
        {
            this.ResponseID = responseID;
        }
    }

    /// <summary>
    /// Options and responseIDs default to null and are read only for response-option prompts.
    /// </summary>
    public class ProPromptValidationParameters
    {
        public ProPromptType proPromptType;
        public List<string> options;
        public Dictionary<string, int> responseIDs;

        public ProPromptValidationParameters(ProPromptType proPromptType, List<string> options = null, Dictionary<string,int> responseIDs = null)
        {
            this.proPromptType = proPromptType;
            this.options = options;
            this.responseIDs = responseIDs;
        }
    }
}
