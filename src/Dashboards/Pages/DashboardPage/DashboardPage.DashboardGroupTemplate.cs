/*
 * Builds in code the view for one dashboard group: a two-row grid whose first row is a
 * fixed-height clickable header and whose second row holds a collapsible list. Every control reads
 * its data through bindings to the inherited binding context (DashboardTitle, IsExpanded,
 * ListViewHeightReq, List). Header clicks and list selection changes are routed to handlers on
 * root. Converters and item templates are looked up by key through FindResource.
 */
#pragma warning disable 1591

using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Dashboards {

    public partial class DashboardPage : global::Xamarin.Forms.ContentPage {

        private sealed partial class DashboardGroupTemplate {

            /// <summary>
            /// Each call creates a fresh set of controls, so every group that uses this template
            /// gets its own tree.
            /// </summary>
            internal object LoadDataTemplate() {
                var headerRow = new RowDefinition();
                var listRow = new RowDefinition();
                var spacer = new BoxView();
                var titleLabel = new global::IxreVo.CustomLabel();
                var titleStack = new StackLayout();
                var downArrow = new global::IxreVo.SVG();
                var upArrow = new global::IxreVo.SVG();
                var arrowGrid = new Grid();
                var headerStack = new StackLayout();
                var titleButton = new global::IxreVo.ViewButton();
                var listView = new SfListView();
                var listGrid = new Grid();
                var rootGrid = new Grid();

                // Zero row spacing keeps the list directly under the header. The 40 header height
                // matches the title stack height and the 40x40 arrow icons. The Auto list row
                // takes its height from listGrid, which is bound to ListViewHeightReq.
                rootGrid.RowSpacing = 0D;
                headerRow.Height = new GridLength(40);
                rootGrid.RowDefinitions.Add(headerRow);
                listRow.Height = GridLength.Auto;
                rootGrid.RowDefinitions.Add(listRow);

                titleButton.Clicked += root.DashTitle_Clicked;
                titleButton.SetValue(global::IxreVo.ViewButtonBase.SquareCornersProperty, true);

                headerStack.HorizontalOptions = LayoutOptions.FillAndExpand;
                headerStack.Orientation = StackOrientation.Horizontal;
                headerStack.BackgroundColor = Color.LightGray;

                titleStack.Orientation = StackOrientation.Horizontal;
                titleStack.Spacing = 0D;
                titleStack.HeightRequest = 40D;
                titleStack.HorizontalOptions = LayoutOptions.FillAndExpand;

                spacer.Color = Color.Transparent;
                spacer.WidthRequest = 10D;
                titleStack.Children.Add(spacer);

                titleLabel.SetBinding(Label.TextProperty, new Binding("DashboardTitle"));
                titleLabel.FontSize = 20D;
                titleLabel.TextColor = new Color(0D, 0.21568627655506134, 0.40784314274787903, 1D);
                titleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                titleLabel.VerticalOptions = LayoutOptions.Center;
                titleLabel.VerticalTextAlignment = TextAlignment.Center;
                titleLabel.FontName = "Gotham-Bold";
                titleStack.Children.Add(titleLabel);
                headerStack.Children.Add(titleStack);

                downArrow.HeightRequest = 40D;
                downArrow.WidthRequest = 40D;
                // The "." path passes the whole item to the Common converter, with the parameter
                // naming the icon. If the key is found in neither dictionary, the cast yields
                // null.
                downArrow.SetBinding(global::IxreVo.SVG.SVGImageNameProperty,
                    new Binding(".", converter: (IValueConverter)FindResource("Common"), converterParameter: "GoDownCarrot"));
                // The up arrow is visible while IsExpanded is true; the down arrow gets IsExpanded
                // through the Flip converter instead.
                downArrow.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsExpanded", converter: (IValueConverter)FindResource("Flip")));
                arrowGrid.Children.Add(downArrow);

                upArrow.HeightRequest = 40D;
                upArrow.WidthRequest = 40D;
                upArrow.SetBinding(global::IxreVo.SVG.SVGImageNameProperty,
                    new Binding(".", converter: (IValueConverter)FindResource("Common"), converterParameter: "GoUpCarrot"));
                upArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
                arrowGrid.Children.Add(upArrow);

                // Both arrows sit in the same cell of arrowGrid, so they overlap and whichever is
                // visible takes the spot.
                headerStack.Children.Add(arrowGrid);
                // The header is given as the button's InnerView rather than added as a child, so
                // the whole header strip is the click target.
                titleButton.SetValue(global::IxreVo.ViewButton.InnerViewProperty, headerStack);
                rootGrid.Children.Add(titleButton);

                listGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("ListViewHeightReq"));
                listGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
                // titleButton stays in the default row 0, and this places the list in row 1
                // beneath it.
                Grid.SetRow(listGrid, 1);

                listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("List"));
                listView.IsScrollBarVisible = false;
                listView.VerticalOptions = LayoutOptions.FillAndExpand;
                listView.ItemSpacing = new Thickness(0);
                listView.AutoFitMode = AutoFitMode.Height;
                listView.SelectionMode = global::Syncfusion.ListView.XForms.SelectionMode.Single;
                // Single selection means each change reports at most one chosen panel to
                // root.PanelChanged.
                listView.SelectionChanged += root.PanelChanged;
                // A direct cast throws InvalidCastException if the resource is some other type,
                // while SetValue below accepts any object.
                listView.ItemTemplate = (DataTemplate)FindResource("DashItemTemplate");
                listView.SetValue(SfListView.SelectedItemTemplateProperty, FindResource("DashItemSelectedTemplate"));

                listGrid.Children.Add(listView);
                rootGrid.Children.Add(listGrid);
                return rootGrid;
            }

            /// <summary>
            /// The page's dictionary is searched first, so a page key hides an application key of
            /// the same name. The method returns null when the key is in neither dictionary or no
            /// application is current.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
