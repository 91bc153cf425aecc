/*
 * Runs three IxreVo dialogs one after another on the console head and prints what each one
 * answered: a PromptDialog with one button per OPTION, a PromptDialog that takes typed text, and a
 * FullScreenImageView of IMAGEFILE. Main checks the arguments, starts the head with an empty
 * navigation page and then awaits Show for each view in turn. Show builds the view on the UI
 * thread, pushes it as a popup and feeds console commands to the head until the view answers. The
 * exit code is 2 for bad arguments, 1 when a dialog ends without an answer, and 0 after the image
 * is tapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dashboards.Host;
using IxreVo;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace IxreVoExample
{
    /// <summary>
    /// IxreVo pieces the app does not reach, on the console head: PromptDialog with response buttons and with a
    /// typed answer, then FullScreenImageView. Usage: IxreVoExample IMAGEFILE OPTION... [head options]
    /// (OPTION: a PromptDialog.OptionsMap key such as YES, NO, CANCEL). The user's input is the head's commands.
    /// </summary>
    static class Program
    {
        static async Task<int> Main(string[] args)
        {
            var words = new List<string>();
            HeadOptions options;
            try
            {
                // Parse is handed words, and the image path and the responses are then read from
                // it.
                options = HeadOptions.Parse(args, words);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                // Bad arguments and a short argument list both exit with 2, before the head is
                // started.
                return 2;
            }
            if (words.Count < 2)
            {
                Console.Error.WriteLine("usage: IxreVoExample IMAGEFILE OPTION [OPTION...] [head options]");
                return 2;
            }
            byte[] image = File.ReadAllBytes(words[0]);
            List<string> responses = words.Skip(1).ToList();

            Head head = Head.Start(options, () => new Application { MainPage = new NavigationPage(new ContentPage()) });
            try
            {
                // Response ids count from 1 in argument order: for YES NO the map is YES=1, NO=2.
                var ids = Enumerable.Range(0, responses.Count).ToDictionary(i => responses[i], i => i + 1);
                var choice = new ProPromptValidationParameters(ProPromptType.HasResponseOptionsPrompt, responses, ids);
                string id = await Show(head, () => new PromptDialog("Choose", "Tap one of the answers.", choice));
                // A null answer means the command loop ended before the dialog answered, and the
                // program exits with 1.
                if (id == null)
                    return 1;
                Console.WriteLine($"picked response id: {id}");

                var input = new ProPromptValidationParameters(ProPromptType.IsUserInputPrompt);
                string typed = await Show(head, () => new PromptDialog("Your answer", "Type an answer and tap OK.", input));
                if (typed == null)
                    return 1;
                Console.WriteLine($"typed answer: {typed}");

                string tapped = await Show(head, () =>
                {
                    var view = new FullScreenImageView(image);
                    // The image is held by the first child of the view's Grid content, and that
                    // child is cast to AspectRatioContainer.
                    var container = (AspectRatioContainer)((Grid)view.Content).Children[0];
                    // OnMeasure is non-public, so reflection calls it with the main page's width
                    // and unbounded height to print the size the container requests for the
                    // image's aspect ratio.
                    MethodInfo measure = typeof(AspectRatioContainer).GetMethod("OnMeasure", BindingFlags.Instance | BindingFlags.NonPublic);
                    var size = (SizeRequest)measure.Invoke(container, new object[] { Application.Current.MainPage.Width, double.PositiveInfinity });
                    Console.WriteLine($"image {container.AspectRatio:0.###}:1, AspectRatioContainer asks for {size.Request.Width:0.#} x {size.Request.Height:0.#}");
                    return view;
                });
                if (tapped == null)
                    return 1;
                Console.WriteLine("image tapped");
                return 0;
            }
            finally
            {
                // Stop sits in finally, so the head is stopped on every return path, including the
                // early returns with 1.
                head.Stop();
            }
        }

        /// <summary>Shows a view in a PopupDialog, runs the head's command loop until the view answers, pops it.</summary>
        static async Task<string> Show(Head head, Func<View> createView)
        {
            // The view and the popup are created inside head.OnUi, so all Forms objects are built
            // on the head's UI thread; the popup is handed back so that its PageClosedTask can end
            // the loop.
            PopupDialog<string> popup = await head.OnUi(() =>
            {
                View view = createView();
                var dialog = new PopupDialog<string>(view, false, false);
                // TrySetResult keeps the first answer and ignores later ones; the sender is cast
                // to string, so both views report their answer through the sender.
                EventHandler answered = (sender, e) => dialog.PageClosedTaskCompletionSource.TrySetResult((string)sender ?? ""); // nothing typed is an answer too
                if (view is PromptDialog prompt)
                    prompt.OptionEventHandler += answered;
                else if (view is FullScreenImageView image)
                    image.PageTappedHandler += answered;
                PopupNavigation.Instance.PushAsync(dialog);
                return dialog;
            });
            // RunLoop processes console commands until PageClosedTask completes; when it returns
            // false, Show returns null without popping the dialog.
            if (!await head.RunLoop(Console.In, Console.Out, popup.PageClosedTask))
                return null;
            // The popup is removed on the UI thread before the answer is returned, so the next
            // dialog opens on a clean popup stack.
            await head.OnUi(() => PopupNavigation.Instance.PopAsync());
            return popup.PageClosedTask.Result;
        }
    }
}
