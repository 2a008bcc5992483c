using Xamarin.Forms;

namespace zalteno.Views.Pos
{
    public partial class PosFastFood : ContentPage
    {
        /// <summary>
        /// Builds the visual tree for one receipt line in code; LoadDataTemplate has the
        /// object-returning shape a DataTemplate factory expects, so it runs once per realized row.
        /// </summary>
        private sealed class BonItemTemplate
        {
            private readonly PosFastFood page;

            internal BonItemTemplate(PosFastFood page)
            {
                this.page = page;
            }

            private object Resource(string key)
            {
                // Page resources win over application resources; a key missing from both makes the
                // indexer throw KeyNotFoundException.
                if (page.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            private SwipeItem CreateSwipeItem(string text, Color color, string iconKey, string commandPath)
            {
                var item = new SwipeItem
                {
                    BackgroundColor = color,
                    Text = text,
                    IconImageSource = (ImageSource)Resource(iconKey)
                };
                // The command binds to the page's receipt collection view, not the row, so
                // "BindingContext.PosBtn..." resolves on the collection's BindingContext; the
                // row's own context only supplies the parameter below.
                item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath, source: page.colectionBon));
                // IdArtBon comes from the row item, so each swipe action receives the id of the
                // line it was swiped on.
                item.SetBinding(MenuItem.CommandParameterProperty, new Binding("IdArtBon"));
                return item;
            }

            private Label CreateLabel(int row, int column, TextAlignment alignment, double fontSize, string textPath)
            {
                var label = new Label
                {
                    HorizontalTextAlignment = alignment,
                    FontSize = fontSize,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)Resource("White")
                };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, new Binding(textPath));
                return label;
            }

            /// <summary>
            /// Returns a fresh SwipeView each call; views must not be shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView();
                // The SwipeView and the Frame both bind IsEnabled, so a disabled line neither
                // swipes nor looks active.
                swipeView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled"));

                swipeView.LeftItems = new SwipeItems
                {
                    CreateSwipeItem("DETALII", Color.DarkBlue, "IconPosInfo", "BindingContext.PosBtnInfo"),
                    CreateSwipeItem("MODIFICATORI", Color.DarkGreen, "IconPosModif", "BindingContext.PosBtnModif")
                };
                swipeView.RightItems = new SwipeItems
                {
                    CreateSwipeItem("VOID", Color.DarkRed, "IconPosDelete", "BindingContext.PosBtnVoid")
                };

                var outerGrid = new Grid
                {
                    Padding = new Thickness(3),
                    BackgroundColor = (Color)Resource("NeutralDark")
                };

                var frame = new Frame
                {
                    CornerRadius = 8,
                    Padding = new Thickness(0)
                };
                frame.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled"));

                // The group must be named "CommonStates" and its states "Normal", "Selected",
                // "Focused" and "Disabled" for the VisualStateManager to apply them automatically.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                commonStates.States.Add(new VisualState
                {
                    Name = "Normal",
                    Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("BackgroundColor_Dark") } }
                });
                commonStates.States.Add(new VisualState
                {
                    Name = "Selected",
                    Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("HoloGreenDark") } }
                });
                commonStates.States.Add(new VisualState
                {
                    Name = "Focused",
                    Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("HoloGreenDark") } }
                });
                commonStates.States.Add(new VisualState
                {
                    Name = "Disabled",
                    Setters =
                    {
                        new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("ThemeDarker") },
                        new Setter { Property = VisualElement.OpacityProperty, Value = 0.9 }
                    }
                });
                VisualStateManager.GetVisualStateGroups(frame).Add(commonStates);

                // Column 0 is a fixed 50 units for the picture; the two star columns split the
                // rest evenly. Row 0 takes remaining height, rows 1 and 2 size to their text.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(50) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var image = new Image { WidthRequest = 50 };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                // The picture spans all three rows so the text rows stack beside it.
                Grid.SetRowSpan(image, 3);
                image.SetBinding(Image.SourceProperty, new Binding("ImgArt"));
                grid.Children.Add(image);

                var nameLabel = CreateLabel(0, 1, TextAlignment.Start, 20, "DenumireArt");
                // The name spans both text columns because it is the widest field.
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(nameLabel);

                var totalLabel = CreateLabel(1, 2, TextAlignment.End, 14, "TotalTxt");
                totalLabel.Margin = new Thickness(5, 0);
                grid.Children.Add(totalLabel);

                var infoLabel = CreateLabel(1, 1, TextAlignment.Start, 14, "InfoTxt");
                infoLabel.Margin = new Thickness(5, 0);
                grid.Children.Add(infoLabel);

                var extraInfoLabel = CreateLabel(2, 1, TextAlignment.Start, 14, "ExtraTxtInf");
                // Both discount labels in row 2 share the IsDisc binding so they appear and hide
                // together; when hidden, the Auto row collapses.
                extraInfoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDisc"));
                extraInfoLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                extraInfoLabel.Margin = new Thickness(5, 0);
                grid.Children.Add(extraInfoLabel);

                var extraTotalLabel = CreateLabel(2, 2, TextAlignment.End, 14, "ExtraTxtTot");
                extraTotalLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDisc"));
                extraTotalLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                extraTotalLabel.Margin = new Thickness(5, 0);
                grid.Children.Add(extraTotalLabel);

                frame.Content = grid;
                outerGrid.Children.Add(frame);
                swipeView.Content = outerGrid;
                return swipeView;
            }
        }
    }
}
