/*
 * Small static helpers: a case-insensitive regex test, dictionary checks, a prompt popup that
 * waits for an answer, error text capped at a length, and string equality.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace IxreVo
{
    public static class Utilities
    {
        public static bool HasMatch(string text, string pattern)
        {
            // Null text gives false, while a null pattern throws.
            return text != null && Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
        }

        public static bool HasValueFor<T>(Dictionary<string, object> dict, string key)
        {
            // True only if the key exists, its value is a T and its text is non-empty. A null
            // value fails the T test.
            return dict != null && dict.TryGetValue(key, out object value) && value is T && !string.IsNullOrEmpty(value.ToString());
        }

        public static async Task ShowPromptDialog(string title, string message)
        {
            var dialog = new PromptDialog(title, message, null);
            // Background taps cannot close this popup, but the back button still completes the
            // task, with null.
            var popup = new PopupDialog<string>(dialog, false);
            dialog.OptionEventHandler += (str, obj) => popup.PageClosedTaskCompletionSource.TrySetResult((string)str);
            await PopupNavigation.Instance.PushAsync(popup);
            await popup.PageClosedTask;
            // The guard avoids the exception PopAsync gives on an empty stack. The popup that gets
            // popped is whichever is on top.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync();
        }

        public static string GetErrorInfo(Exception ex, string preamble, int maxLength)
        {
            string info = $"{DateTime.Now:u} {preamble} {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}";
            // Cut to maxLength characters; with 10, only part of the timestamp remains. A negative
            // maxLength throws.
            return info.Length > maxLength ? info.Substring(0, maxLength) : info;
        }

        public static bool Matches(string a, string b)
        {
            // Ordinal and case-sensitive, and two nulls match.
            return string.Equals(a, b);
        }

        public static bool DiffersFrom(string a, string b)
        {
            return !Matches(a, b);
        }

        public static TValue GetValue<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key)
        {
            // A missing key gives default(TValue), e.g. null or 0. A null dict throws.
            return dict.TryGetValue(key, out TValue value) ? value : default;
        }
    }
}
