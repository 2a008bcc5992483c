/*
 * Builds the fast-food point-of-sale page, creating in code the item templates for its four lists:
 * product tiles, receipt lines, payment buttons with their summary rows, and alert cards. The
 * constructor assigns every template and only then creates a PosFastFoodModel as the
 * BindingContext, handing it the pickerLiv control. Commands inside item templates bind with a
 * collection view as their source and a path starting with "BindingContext.", so they reach the
 * page's view model rather than the list item. The command parameter is an id from the item
 * itself. Resources are looked up first in the page's dictionary and then in the application's.
 */
using zalteno.Models;
using zalteno.Services;
using zalteno.ViewModels;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosFastFood : ContentPage
    {
        /// <summary>
        /// The view model created in the constructor; it is also the page's BindingContext, which
        /// every template command path resolves through.
        /// </summary>
        PosFastFoodModel _vm;
        public PosFastFood()
        {
            // Must run first: it creates the named controls (cvFastFood, colectionBon,
            // ColectionPlati, listaPlati, ColectionAlerte, pickerLiv) that the lines below assign
            // templates to.
            InitializeComponent();
            // Product tile template: each item becomes a Grid holding a dimmed image in a rounded
            // frame, with a second grid of name, price and stock labels drawn over it.
            cvFastFood.ItemTemplate = new DataTemplate(() =>
            {

                Grid gBtn = new Grid
                {
                    Padding = 3
                };
                // The Selected state sets the tile's background to Transparent, so tapping a tile
                // does not paint the whole cell with a selection color.
                VisualStateManager.GetVisualStateGroups(gBtn).Add(new VisualStateGroup
                {
                    Name = "CommonStates",
                    States = {
                        new VisualState { Name="Normal" },
                        new VisualState { Name="Selected", Setters = { new Setter { Property = Grid.BackgroundColorProperty, Value = Color.Transparent } } }
                    }
                });

                // The image sits under the white labels, and the 0.4 opacity keeps it faint behind
                // them.
                var imgBtn = new Image
                {
                    Opacity = 0.4
                };
                imgBtn.SetBinding(Image.SourceProperty, "Imagine");

                var fBtn = new Frame
                {
                    BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_Dark"],
                    CornerRadius = 10,
                    Content = imgBtn
                };
                RelativeLayout.SetWidthConstraint(fBtn, Constraint.RelativeToParent(parent => parent.Width));
                RelativeLayout.SetHeightConstraint(fBtn, Constraint.RelativeToParent(parent => parent.Height));
                // The frame goes into the tile grid first, so gInfo, added later into the same
                // cell, is drawn on top of it.
                gBtn.Children.Add(fBtn);

                // Layout for the text over the tile: a star row for the name, then two fixed
                // 20-unit rows, the first for the "Pret"/"Stoc" captions and the second for their
                // values, split into two equal columns.
                Grid gInfo = new Grid
                {
                    RowSpacing = 0,
                    Padding = 0,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height= new GridLength(1,GridUnitType.Star) },
                        new RowDefinition{ Height= 20 },
                        new RowDefinition{ Height= 20 }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                         new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star) },
                         new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star) }
                    }
                };
                {
                    var lblDenumire = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(10, 0),
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        TextColor = (Color)App.Current.Resources["White"]
                    };
                    lblDenumire.SetBinding(Label.TextProperty, "Denumire");
                    // This overload takes left, right, top and bottom with right and bottom
                    // exclusive, so (0, 2, 0, 1) puts the name in row 0 spanning both columns.
                    gInfo.Children.Add(lblDenumire, 0, 2, 0, 1);

                    // This overload takes column then row, so the caption lands in column 0 of row
                    // 1, above the price value.
                    gInfo.Children.Add(new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        Padding = new Thickness(10, 0),
                        Text = "Pret",
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        TextColor = (Color)App.Current.Resources["White"]
                    }, 0, 1);

                    gInfo.Children.Add(new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        Padding = new Thickness(10, 0),
                        Text = "Stoc",
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        TextColor = (Color)App.Current.Resources["White"]
                    }, 1, 1);

                    var lblPret = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        Padding = new Thickness(10, 0),
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)App.Current.Resources["White"]
                    };
                    // Price shows with two decimals, e.g. 12.5 becomes "12.50"; the decimal
                    // separator follows the current culture.
                    lblPret.SetBinding(Label.TextProperty, "LeftText", stringFormat: "{0:0.00}");
                    gInfo.Children.Add(lblPret, 0, 2);

                    var lblStoc = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        Padding = new Thickness(10, 0),
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)App.Current.Resources["White"]
                    };
                    // Stock uses three decimals, e.g. 2 becomes "2.000", so fractional quantities
                    // stay visible.
                    lblStoc.SetBinding(Label.TextProperty, "RightText", stringFormat: "{0:0.000}");
                    gInfo.Children.Add(lblStoc, 1, 2);

                };

                gBtn.Children.Add(gInfo);

                return gBtn;
            });
            // Receipt lines come from BonItemTemplate; passing the page lets it read the page's
            // resources and bind swipe commands through colectionBon.
            colectionBon.ItemTemplate = new DataTemplate(new BonItemTemplate(this).LoadDataTemplate);
            // ColectionPlati shows one button per payment method, while listaPlati below shows
            // name and amount rows for the payments.
            ColectionPlati.ItemTemplate = CreatePaymentButtonTemplate();
            listaPlati.ItemTemplate = CreatePaymentSummaryTemplate();
            ColectionAlerte.ItemTemplate = AlertaTemplate();
            // The swipe, payment and alert commands resolve through the collections'
            // BindingContext, the page's PosFastFoodModel.
            this.BindingContext = _vm = new PosFastFoodModel();
            // Gives the view model a direct reference to the picker control, set after the view
            // model exists.
            _vm.Picker = pickerLiv;

        }

        /// <summary>
        /// Builds one receipt line: a SwipeView whose left swipe offers details and modifiers and
        /// whose right swipe offers void, wrapping a framed grid with the article image, name, info
        /// and total, plus a discount row.
        /// </summary>
        private sealed class BonItemTemplate
        {
            private readonly PosFastFood page;

            internal BonItemTemplate(PosFastFood page)
            {
                this.page = page;
            }

            /// <summary>
            /// Checks the page's own resources before the application's; if the key is in neither,
            /// the application dictionary's indexer throws KeyNotFoundException.
            /// </summary>
            private object Resource(string key)
            {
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
                // Using colectionBon as the source makes a path such as
                // "BindingContext.PosBtnVoid" resolve on the page's view model, since a plain path
                // would be looked up on the receipt line item.
                item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath, source: page.colectionBon));
                // The parameter is the swiped line's IdArtBon, so the shared command knows which
                // line to act on.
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
                // Row and column are set as attached properties here, so callers can add the label
                // with a plain Children.Add and it lands in the right cell.
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, new Binding(textPath));
                return label;
            }

            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView();
                // Binding IsEnabled to the line's IsEnabled blocks swiping on a disabled line; the
                // frame gets the same binding so it also shows the Disabled state.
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

                // The frame's background follows its state: dark when Normal, green when Selected
                // or Focused, and a darker color at 0.9 opacity when Disabled.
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

                // A fixed 50-unit column holds the image and two equal star columns hold the text;
                // row 0 takes the remaining height for the name, and rows 1 and 2 size to their
                // content.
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
                // The image spans all three rows in column 0.
                Grid.SetRowSpan(image, 3);
                image.SetBinding(Image.SourceProperty, new Binding("ImgArt"));
                grid.Children.Add(image);

                var nameLabel = CreateLabel(0, 1, TextAlignment.Start, 20, "DenumireArt");
                // The name spans both text columns, across the whole width beside the image.
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(nameLabel);

                // Row 1 pairs the total, right-aligned in column 2, with the info text,
                // left-aligned in column 1.
                var totalLabel = CreateLabel(1, 2, TextAlignment.End, 14, "TotalTxt");
                totalLabel.Margin = new Thickness(5, 0);
                grid.Children.Add(totalLabel);

                var infoLabel = CreateLabel(1, 1, TextAlignment.Start, 14, "InfoTxt");
                infoLabel.Margin = new Thickness(5, 0);
                grid.Children.Add(infoLabel);

                var extraInfoLabel = CreateLabel(2, 1, TextAlignment.Start, 14, "ExtraTxtInf");
                // Both row 2 labels are shown only while the line's IsDisc is true.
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

        /// <summary>
        /// Same lookup order as BonItemTemplate.Resource, page first then application, used by the
        /// payment templates; the null check covers a page without its own dictionary.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Payment summary row: payment name on the left and amount on the right, each in one of
        /// two equal columns, at font size 20.
        /// </summary>
        private DataTemplate CreatePaymentSummaryTemplate()
        {
            return new DataTemplate(() =>
            {
                var outerGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };

                var rowGrid = new Grid
                {
                    Margin = new Thickness(5, 3),
                    Padding = new Thickness(0),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // Rows whose SetIsplata is false are hidden; the TwoWay mode also writes a change
                // to the grid's IsVisible back into SetIsplata.
                rowGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SetIsplata", BindingMode.TwoWay));

                var nameLabel = new Label();
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Den"));
                nameLabel.FontSize = 20;
                nameLabel.HorizontalTextAlignment = TextAlignment.Start;
                nameLabel.TextColor = (Color)GetTemplateResource("White");
                rowGrid.Children.Add(nameLabel);

                var amountLabel = new Label();
                Grid.SetColumn(amountLabel, 1);
                // Amount shows two decimals, e.g. 40 becomes "40.00".
                amountLabel.SetBinding(Label.TextProperty, new Binding("SetPlata", stringFormat: "{0:0.00}"));
                amountLabel.FontSize = 20;
                amountLabel.HorizontalTextAlignment = TextAlignment.End;
                amountLabel.TextColor = (Color)GetTemplateResource("White");
                rowGrid.Children.Add(amountLabel);

                outerGrid.Children.Add(rowGrid);
                return outerGrid;
            });
        }

        /// <summary>
        /// One button per payment method; the item controls whether it is enabled, visible and what
        /// it says.
        /// </summary>
        private DataTemplate CreatePaymentButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var outerGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };

                var paymentButton = new Button();
                // The cast throws if the "BtnTast" resource is missing or is not a Style.
                paymentButton.Style = (Style)GetTemplateResource("BtnTast");
                paymentButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("Enabled"));
                paymentButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vis"));
                paymentButton.SetBinding(Button.TextProperty, new Binding("Den"));
                paymentButton.Margin = new Thickness(2, 0, 0, 6);
                // The command comes from ColectionPlati's BindingContext, the page view model, and
                // the parameter is the payment item's Uid, so one BtnPlataClick command serves
                // every payment button.
                paymentButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.BtnPlataClick", source: ColectionPlati));
                paymentButton.SetBinding(Button.CommandParameterProperty, new Binding("Uid"));

                outerGrid.Children.Add(paymentButton);
                return outerGrid;
            });
        }

        /// <summary>
        /// Alert card: a frame colored per alert, holding an icon, the message and a close icon,
        /// laid out in three columns.
        /// </summary>
        DataTemplate AlertaTemplate()
        {
            return new DataTemplate(() =>
            {
                // The icon glyph is bound from the alert's IconAlerta and drawn with the font
                // registered as "FontAwesome" at size 65, matching the 65-unit first column.
                var iconSource = new FontImageSource
                {
                    FontFamily = "FontAwesome",
                    Color = Color.White,
                    Size = 65
                };
                iconSource.SetBinding(FontImageSource.GlyphProperty, "IconAlerta");
                var icon = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = iconSource
                };
                Grid.SetColumn(icon, 0);

                var mesaj = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 16,
                    Padding = new Thickness(5),
                    TextColor = Color.White
                };
                mesaj.SetBinding(Label.TextProperty, "MesajAlerta");
                Grid.SetColumn(mesaj, 1);

                // The close icon uses a fixed glyph from the same font at size 35, matching the
                // 35-unit third column.
                var inchideSource = new FontImageSource
                {
                    FontFamily = "FontAwesome",
                    Glyph = "\uF00D",
                    Color = Color.White,
                    Size = 35
                };
                var inchide = new Image
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    Source = inchideSource
                };
                Grid.SetColumn(inchide, 2);
                // Tapping the close icon runs DeleteAlerta on ColectionAlerte's BindingContext
                // with the alert's Uid.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteAlerta", source: ColectionAlerte));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Uid");
                inchide.GestureRecognizers.Add(tap);

                // The content grid requests a width of 392 and is pushed to the end side; the 80
                // minimum height keeps short messages from shrinking the card.
                var continut = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 392,
                    MinimumHeightRequest = 80
                };
                continut.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
                continut.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                continut.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                continut.Children.Add(icon);
                continut.Children.Add(mesaj);
                continut.Children.Add(inchide);

                var frame = new Frame
                {
                    CornerRadius = 8,
                    Content = continut
                };
                // Each alert supplies its own background color through BackAlerta.
                frame.SetBinding(VisualElement.BackgroundColorProperty, "BackAlerta");

                var grid = new Grid
                {
                    Padding = new Thickness(3)
                };
                // The outer grid's padding of 3 leaves a gap between stacked alert cards.
                grid.Children.Add(frame);
                return grid;
            });
        }
    }
}
