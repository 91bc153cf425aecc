/*
 * Builds a white stack with an optional bold title and an optional message, followed by one button
 * for each option in list order.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IxreVo
{
    // A menu of options; OptionEventHandler is invoked with sender = the chosen option.
    public class OptionsView : ContentView
    {
        public EventHandler OptionEventHandler { get; set; }

        public OptionsView(List<string> options, string title = null, string message = null)
        {
            var stack = new StackLayout { BackgroundColor = Color.White, Padding = 10, Spacing = 5, VerticalOptions = LayoutOptions.Center };
            if (title != null)
                stack.Children.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold });
            if (message != null)
                stack.Children.Add(new Label { Text = message });
            // Each lambda captures its own option, so the handler gets that button's text as
            // sender. The handler is read at click time, so one set after construction still
            // fires.
            foreach (string option in options)
            {
                var button = new Button { Text = option };
                button.Clicked += (s, e) => OptionEventHandler?.Invoke(option, e);
                stack.Children.Add(button);
            }
            Content = stack;
        }
    }
}
