/*
 * Renders the live Xamarin.Forms tree as numbered text and records a Target for every numbered
 * line, so that the head's commands can refer to a line by its number. Page writes a heading and
 * starts one more layer, then Walk descends depth-first through the logical children. Walk keeps
 * the current root-to-element path in a shared list and skips invisible subtrees, the contents of
 * a closed drawer, and grid children hidden under an opaque later sibling. Describe decides
 * whether an element gets a line and what text it shows. AddNames labels elements with the names
 * of the app-assembly fields that hold them, so a line can show the field name next to the type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using IxreVo;
using Xamarin.Forms;
using SfCheckBox = Syncfusion.XForms.Buttons.SfCheckBox;
using SfListView = Syncfusion.ListView.XForms.SfListView;
using SfNavigationDrawer = Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer;
using SfPdfViewer = Syncfusion.SfPdfViewer.XForms.SfPdfViewer;
using SfRangeSlider = Syncfusion.SfRangeSlider.XForms.SfRangeSlider;

namespace Dashboards.Host
{
    /// <summary>A numbered line of the screen: the element, the way down to it, and the list item it sits in.</summary>
    sealed class Target
    {
        public Element Element;
        /// <summary>
        /// A copy of the walk's path at the time the line was printed.
        /// </summary>
        public Element[] Path;      // root .. element
        public SfListView List;
        public int ItemIndex = -1;
        /// <summary>
        /// When a line is not inside a list item, ItemIndex and ItemDepth stay at -1 and List stays
        /// null.
        /// </summary>
        public int ItemDepth = -1;  // index in Path of the item's root view
        public int Layer;           // 1 = the page, 2.. = the popups above it
    }

    /// <summary>Prints pages as text: one numbered line per visible element that has something to show.</summary>
    sealed class ScreenText
    {
        static readonly Assembly AppAssembly = typeof(NavigationScreen).Assembly;

        readonly StringBuilder text = new StringBuilder();
        /// <summary>
        /// Keys are compared by reference, so two elements that compare equal still keep separate
        /// names; the map is cleared at the start of each page.
        /// </summary>
        readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        readonly List<Element> path = new List<Element>();
        public readonly List<Target> Targets = new List<Target>();
        public int Layers { get; private set; }

        public override string ToString() => text.ToString();

        public void Heading(string heading) => text.AppendLine($"== {heading} ==");

        public void Line(string line) => text.AppendLine("    " + line);

        public void Page(string kind, Page page)
        {
            Heading($"{kind} {TypeName(page)}");
            // Layers is not reset here, so each Page call on the same instance gets the next layer
            // number, and Targets keep numbering on from earlier pages.
            Layers++;
            names.Clear();
            Walk(page, null, -1, -1, "");
        }

        void Walk(Element e, SfListView list, int index, int itemDepth, string prefix)
        {
            // A hidden element ends the walk there, so nothing under it is listed.
            if (!Shown(e))
                return;
            // Names are added before the element's own lookup, but AddNames never maps an element
            // to itself, so an element is named only by a field of an ancestor.
            AddNames(e);
            path.Add(e);
            string shown = Describe(e);
            if (shown != null)
            {
                Targets.Add(new Target { Element = e, Path = path.ToArray(), List = list, ItemIndex = index, ItemDepth = itemDepth, Layer = Layers });
                names.TryGetValue(e, out string name);
                string disabled = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
                // Line numbers are 1-based and padded to width 3: the 12th target prints as " 12".
                text.AppendLine($"{Targets.Count,3} {prefix}{TypeName(e)}{(name != null ? " " + name : "")}: {shown}{disabled}");
            }
            IEnumerable<Element> children = e.LogicalChildren ?? Enumerable.Empty<Element>();
            if (e is SfNavigationDrawer drawer && !drawer.IsOpen)
            {
                object header = drawer.GetValue(SfNavigationDrawer.DrawerHeaderViewProperty);
                object content = drawer.GetValue(SfNavigationDrawer.DrawerContentViewProperty);
                // A closed drawer still holds its header and content as logical children; removing
                // them keeps hidden drawer items off the screen.
                children = children.Where(c => c != header && c != content);
            }
            if (e is SfListView listView)
            {
                int i = 0;
                foreach (Element item in children.ToList())
                {
                    bool selected = listView.SelectedItem != null && item.BindingContext == listView.SelectedItem;
                    // Each item's root goes into the path at index path.Count, which is stored as
                    // ItemDepth; a selected item gets a star, for example "#2* ".
                    Walk(item, listView, i, path.Count, $"#{i}{(selected ? "*" : "")} ");
                    i++;
                }
            }
            else
            {
                List<Element> siblings = children.ToList();
                for (int i = 0; i < siblings.Count; i++)
                    if (!(e is Grid) || !siblings.Skip(i + 1).Any(over => Covers(over, siblings[i])))
                        Walk(siblings[i], list, index, itemDepth, prefix);
            }
            path.RemoveAt(path.Count - 1);
        }

        /// <summary>
        /// Elements that are not VisualElements always count as shown.
        /// </summary>
        static bool Shown(Element e) => !(e is VisualElement v) || (v.IsVisible && v.Opacity > 0);

        /// <summary>A visible view with a background colour, filling its grid cell, hides what lies under it in that cell.</summary>
        static bool Covers(Element over, Element under) =>
            over is View v && Shown(v) && v.BackgroundColor.A > 0 && Fills(v.HorizontalOptions) && Fills(v.VerticalOptions) && Cell(over).Equals(Cell(under));

        /// <summary>
        /// Only Fill and FillAndExpand count, so a view with any other layout options never covers
        /// a cell, even when it is opaque.
        /// </summary>
        static bool Fills(LayoutOptions options) => options.Equals(LayoutOptions.Fill) || options.Equals(LayoutOptions.FillAndExpand);

        /// <summary>
        /// Boxed values in a tuple compare with Equals, so the same row, column and spans match
        /// even though each GetValue call returns a new box.
        /// </summary>
        static (object, object, object, object) Cell(Element e) =>
            (e.GetValue(Grid.RowProperty), e.GetValue(Grid.ColumnProperty), e.GetValue(Grid.RowSpanProperty), e.GetValue(Grid.ColumnSpanProperty));

        static string Describe(Element e)
        {
            // Cases are tried in order, so a tap recognizer only gets "(tap)" when none of the
            // specific types matched; returning null gives no line, but the children are still
            // walked.
            switch (e)
            {
                case Entry entry:
                    // Password text is masked to its length: "abc" shows as [***].
                    string typed = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    return $"[{typed}]" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : $" ({entry.Placeholder})");
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case Button button:
                    return string.IsNullOrEmpty(button.Text) ? "(button)" : button.Text;
                case SVGImageButton svgButton:
                    return !string.IsNullOrEmpty(svgButton.DynamicImageText) ? svgButton.DynamicImageText : ImageName(svgButton.SVGImageName) ?? "(button)";
                case SVG svg:
                    return ImageName(svg.SVGImageName);
                case SfListView listView:
                    return $"list, {listView.LogicalChildren.Count()} items";
                case SfCheckBox checkBox:
                    return checkBox.IsChecked == true ? "[x]" : "[ ]";
                case SfRangeSlider slider:
                    return $"{slider.Value} ({slider.Minimum}..{slider.Maximum})";
                case SfPdfViewer pdf:
                    return pdf.InputFileStream == null ? null : $"pdf, {pdf.InputFileStream.Length} bytes";
                case WebView web:
                    return "web: " + WebTitle(web);
                case ActivityIndicator busy:
                    return busy.IsRunning ? "busy" : null;
                case Image _:
                    return "image";
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    return "(tap)";
                default:
                    return null;
            }
        }

        static string ImageName(string resource)
        {
            if (string.IsNullOrEmpty(resource))
                return null;
            string[] parts = resource.Split('.');
            // Keeps the last two dot-separated parts: "App.Images.home.svg" gives "home.svg", and
            // a name without a dot is returned unchanged.
            return parts.Length < 2 ? resource : parts[parts.Length - 2] + "." + parts[parts.Length - 1];
        }

        static string WebTitle(WebView web)
        {
            // Only HtmlWebViewSource has text here; any other source gives "web: " followed by
            // nothing.
            string html = (web.Source as HtmlWebViewSource)?.Html ?? "";
            Match title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (title.Success && title.Groups[1].Value.Trim() != "")
                return title.Groups[1].Value.Trim();
            // When the title is missing or blank, script, style and head blocks are removed, then
            // every tag; whitespace is collapsed and the result is cut to 60 characters.
            string body = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(Regex.Replace(body, "<[^>]*>", " "), @"\s+", " ").Trim();
            return body.Length > 60 ? body.Substring(0, 60) : body;
        }

        /// <summary>Field names: the fields of the app's own objects (pages, popups, views) that hold an element.</summary>
        void AddNames(Element e)
        {
            // The walk climbs the base types while they come from the app assembly, and stops at
            // the first framework type.
            for (var type = e.GetType(); type != null && type.Assembly == AppAssembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(e) is Element value && value != e)
                        names.TryAdd(value, CleanName(field.Name));
                }
            }
        }

        static string CleanName(string field)
        {
            Match backing = Regex.Match(field, "^<(.+)>k__BackingField$");
            // Auto-property backing fields such as "<Title>k__BackingField" become "Title".
            return backing.Success ? backing.Groups[1].Value : field;
        }

        public static string TypeName(object o)
        {
            string name = o.GetType().Name;
            int tick = name.IndexOf('`');
            // Drops the generic arity suffix: "PopupDialog`1" becomes "PopupDialog".
            return tick < 0 ? name : name.Substring(0, tick);
        }
    }
}
