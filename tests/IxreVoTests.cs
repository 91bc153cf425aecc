/*
 * Runs a head on a bare application, a navigation page around an empty content page, so IxreVo
 * views can be shown directly without the app. xUnit builds a new instance for each test, so every
 * test gets its own storage file and head, and Dispose removes both. Show subscribes a handler
 * that stores the sender, cast to string, in answer, then pushes the view inside a PopupDialog.
 * LineOf turns the first screen line containing some text into its line number for tap, type and
 * enter commands.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Dashboards.Host;
using IxreVo;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Dashboards.Tests
{
    /// <summary>IxreVo pieces the app itself does not reach (job 13), on the head with a plain application.</summary>
    public class IxreVoTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which the head uses as its storage.
        /// </summary>
        readonly string storage = Path.GetTempFileName();
        readonly Head head;
        string answer;

        public IxreVoTests()
        {
            // The factory replaces the app's own Application, so only what a test pushes appears
            // on screen.
            head = Head.Start(HeadOptions.Parse(new[] { "--storage", storage }), () => new Application { MainPage = new NavigationPage(new ContentPage()) });
        }

        public void Dispose()
        {
            head.Stop();
            File.Delete(storage);
        }

        Task Show(View view, Action<EventHandler> listen) => head.OnUi(() =>
        {
            // Dialogs report their result as the sender, so answer holds whatever the last one
            // sent.
            listen((sender, e) => answer = (string)sender);
            PopupNavigation.Instance.PushAsync(new PopupDialog<string>(view, false, false));
        });

        /// <summary>
        /// The first token of the trimmed line is the line number, for example "  7 Button: NO"
        /// gives 7; if no line contains the text, the index is -1 and the lookup throws.
        /// </summary>
        int LineOf(string text) => int.Parse(head.Screen().Split('\n')[Array.FindIndex(head.Screen().Split('\n'), l => l.Contains(text))].Trim().Split(' ')[0]);

        [Fact]
        public async Task PromptDialog_AnswersWithTheTappedResponseIdOrTheTypedText()
        {
            // Response ids are 7 for YES and 9 for NO; tapping NO must answer "9", the id rather
            // than the label.
            var options = new ProPromptValidationParameters(ProPromptType.HasResponseOptionsPrompt,
                new System.Collections.Generic.List<string> { "YES", "NO" }, new System.Collections.Generic.Dictionary<string, int> { ["YES"] = 7, ["NO"] = 9 });
            PromptDialog choice = null;
            await head.OnUi(() => choice = new PromptDialog("Choose", "Pick one", options));
            await Show(choice, h => choice.OptionEventHandler += h);
            await head.Run("tap " + LineOf(": " + PromptDialog.OptionsMap["NO"]));
            Assert.Equal("9", answer);

            // Clears the first dialog so that only the input dialog is on screen.
            await head.OnUi(() => PopupNavigation.Instance.PopAllAsync());
            PromptDialog input = null;
            await head.OnUi(() => input = new PromptDialog("Answer", "Type it", new ProPromptValidationParameters(ProPromptType.IsUserInputPrompt)));
            await Show(input, h => input.OptionEventHandler += h);
            int entry = LineOf("Entry");
            // The typed text keeps its space, and enter submits it as the answer.
            await head.Run($"type {entry} forty two");
            await head.Run("enter " + entry);
            Assert.Equal("forty two", answer);
        }

        /// <summary>
        /// The screen is 411 by 731 in portrait. A 300x100 image is capped at width 411, so its
        /// height is 411/3 = 137; 100x300 is capped at height 731, giving width 243.67; 400x500
        /// gives 411 by 513.75. In landscape, 731 by 411, a 900x600 image is capped at height 411,
        /// giving width 616.5.
        /// </summary>
        [Theory]
        [InlineData(300, 100, 411, 137)]
        [InlineData(100, 300, 243.67, 731)]
        [InlineData(200, 200, 411, 411)]
        [InlineData(400, 500, 411, 513.75)]
        [InlineData(900, 600, 616.5, 411, true)]
        public async Task FullScreenImageView_KeepsTheImageAspectRatioWithinThePhoneScreen(int width, int height, double expectedWidth, double expectedHeight, bool landscape = false)
        {
            if (landscape)
                await head.OnUi(() => Application.Current.MainPage.Layout(new Rectangle(0, 0, 731, 411)));
            // Only the size of the blank bitmap matters.
            using var bitmap = new SKBitmap(width, height);
            byte[] png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
            FullScreenImageView view = null;
            await head.OnUi(() => view = new FullScreenImageView(png));
            var container = (AspectRatioContainer)((Grid)view.Content).Children[0];
            // OnMeasure is not public, so it is called through reflection with infinite
            // constraints, which leaves only the container's own limits in play; the results are
            // compared to 2 decimal places.
            MethodInfo measure = typeof(AspectRatioContainer).GetMethod("OnMeasure", BindingFlags.Instance | BindingFlags.NonPublic);
            var size = (SizeRequest)measure.Invoke(container, new object[] { double.PositiveInfinity, double.PositiveInfinity });
            Assert.Equal(expectedWidth, size.Request.Width, 2);
            Assert.Equal(expectedHeight, size.Request.Height, 2);

            await Show(view, h => view.PageTappedHandler += h);
            // Tapping the full-screen image closes it with an empty string as its answer.
            await head.Run("tap " + LineOf("FullScreenImageView"));
            Assert.Equal("", answer);
        }
    }
}
