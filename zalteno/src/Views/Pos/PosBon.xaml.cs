/*
 * Code-behind for a point-of-sale page: it creates a PosBonModel, makes it the page's
 * BindingContext, hands it the pickerLiv control and forwards OnAppearing to it. Every collection
 * on the page gets an item template built in code: round department cards, article tiles with
 * price and stock, payment buttons, a payment summary list and alert cards that can be closed.
 * Item views bind to properties of their own item. Commands (DeleteAlerta, BtnPlataClick) are
 * bound through the owning collection's BindingContext, so they reach the page model with the
 * item's Uid as parameter. Department cards and payment buttons look up colors and styles in page
 * resources first and fall back to the application's resources.
 */
using zalteno.Models;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosBon : ContentPage
    {
        /// <summary>
        /// The page's view model, kept so OnAppearing can forward to it; it is the same object as
        /// the page's BindingContext.
        /// </summary>
        PosBonModel _vm;
        public PosBon()
        {
            // Swipe commands resolve through colectionBon's BindingContext, which is the page's
            // PosBonModel.
            InitializeComponent();
            // This runs after InitializeComponent, because the named controls used below
            // (pickerLiv, departments, articles and the other collections) are only assigned
            // there. Assigning _vm and BindingContext in one statement keeps them the same
            // instance.
            this.BindingContext = _vm = new PosBonModel();
            // The model receives the picker control itself rather than a bound value.
            _vm.Picker = pickerLiv;
            departments.ItemTemplate = CreateItemTemplate();
            // Articles use the tile builder with a null item; each created grid then gets its
            // article as BindingContext from the collection, so the bindings inside resolve per
            // article.
            articles.ItemTemplate = new DataTemplate(() => LoadDataTemplate(null));
            // Both payment templates receive the page as root; the button template uses it to find
            // ColectionPlati by name and to read page resources while each item view is built.
            ColectionPlati.ItemTemplate = new DataTemplate(() => new PaymentButtonTemplate { root = this }.LoadDataTemplate());
            listaPlati.ItemTemplate = new DataTemplate(() => new PaymentSummaryTemplate { root = this }.LoadDataTemplate());
            // AlerteTemplate is a computed property, so this read builds the single DataTemplate
            // instance the alert collection keeps.
            ColectionAlerte.ItemTemplate = AlerteTemplate;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The base call runs first, then the model's own appearing logic runs each time the
            // page becomes visible.
            _vm.OnAppearing();
        }

        /// <summary>
        /// Each alert is a rounded frame tinted by BackAlerta and split into three columns: a
        /// 65-wide icon whose glyph comes from IconAlerta, the MesajAlerta text filling the middle,
        /// and a 35-wide close icon that deletes the alert.
        /// </summary>
        DataTemplate AlerteTemplate => new DataTemplate(() =>
        {
            var grid = new Grid { Padding = new Thickness(3) };

            var frame = new Frame { CornerRadius = 8 };
            frame.SetBinding(VisualElement.BackgroundColorProperty, "BackAlerta");

            var content = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(65) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(35) }
                },
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                MinimumHeightRequest = 80
            };

            var icon = new FontImageSource
            {
                FontFamily = "FontAwesome",
                Color = Color.White,
                Size = 65
            };
            // Only the glyph is bound; the font family, white color and size are fixed, so the
            // IconAlerta value is drawn with the FontAwesome font.
            icon.SetBinding(FontImageSource.GlyphProperty, "IconAlerta");
            var iconImage = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = icon
            };
            Grid.SetColumn(iconImage, 0);
            content.Children.Add(iconImage);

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
            content.Children.Add(mesaj);

            var inchide = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30,
                Source = new FontImageSource
                {
                    FontFamily = "FontAwesome",
                    Glyph = "\uF00D",
                    Color = Color.White,
                    Size = 35
                }
            };
            Grid.SetColumn(inchide, 2);
            var tap = new TapGestureRecognizer();
            // The item's BindingContext is the alert, not the model, so the command is bound
            // through ColectionAlerte's BindingContext. The alert's Uid is passed as the parameter
            // so the command knows which alert to delete.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteAlerta", source: ColectionAlerte));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Uid");
            inchide.GestureRecognizers.Add(tap);
            content.Children.Add(inchide);

            frame.Content = content;
            grid.Children.Add(frame);
            return grid;
        });

        /// <summary>
        /// Builds one article tile. A dimmed image fills the cell, and a second grid is layered on
        /// top with the name in row 0, the fixed captions Pret and Stoc in row 1 and their values
        /// in row 2. The item argument becomes the root grid's BindingContext.
        /// </summary>
        private Grid LoadDataTemplate(object item)
        {
            var image = new Image
            {
                Aspect = Aspect.AspectFill,
                Opacity = 0.6
            };
            image.SetBinding(Image.SourceProperty, "Imagine");

            var frame = new Frame
            {
                Padding = 0,
                CornerRadius = 8,
                Content = image
            };
            // The light theme uses NeutralLighter and the dark theme NeutralDark; the resource
            // indexer throws if either key is missing from the application resources.
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Application.Current.Resources["NeutralLighter"],
                (Color)Application.Current.Resources["NeutralDark"]);

            var headLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["ColectionLabelHead"]
            };
            headLabel.SetBinding(Label.TextProperty, "Denumire");

            var leftLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["White"]
            };
            // A numeric LeftText of 12.5 shows as 12.50. RightText below uses three decimals, so a
            // stock of 3 shows as 3.000.
            leftLabel.SetBinding(Label.TextProperty, new Binding(path: "LeftText", stringFormat: "{0:0.00}"));

            var rightLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["White"]
            };
            rightLabel.SetBinding(Label.TextProperty, new Binding(path: "RightText", stringFormat: "{0:0.000}"));

            // The frame and the inner grid share the root grid's single cell, so the labels are
            // drawn over the image. headLabel is added with left 0, right 2, top 0 and bottom 1,
            // so it spans both columns of the star-height first row. The other children use the
            // column, row form.
            return new Grid
            {
                BindingContext = item,
                Style = (Style)Application.Current.Resources["ColectinonWraper"],
                Children =
                    {
                        frame,
                        new Grid
                        {
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Star },
                                new RowDefinition { Height = 20 },
                                new RowDefinition { Height = 20 }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = GridLength.Star },
                                new ColumnDefinition { Width = GridLength.Star }
                            },
                            Padding = 0,
                            RowSpacing = 0,
                            Children =
                            {
                                { headLabel, 0, 2, 0, 1 },
                                {
                                    new Label
                                    {
                                        // The Pret caption sits in column 0, row 1, above the
                                        // price value; the Stoc caption mirrors it in column 1.
                                        HorizontalOptions  = LayoutOptions.StartAndExpand,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        Padding = new Thickness(10,0),
                                        Text= "Pret",
                                        FontSize= 14,
                                        FontAttributes= FontAttributes.Bold,
                                        TextColor = (Color) Application.Current.Resources["White"],
                                    },
                                    0, 1
                                },
                                {
                                    new Label
                                    {
                                        HorizontalOptions  = LayoutOptions.EndAndExpand,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        Padding = new Thickness(10,0),
                                        Text= "Stoc",
                                        FontSize= 14,
                                        FontAttributes= FontAttributes.Bold,
                                        TextColor = (Color) Application.Current.Resources["White"],
                                    },
                                    1, 1
                                },
                                { leftLabel, 0, 2 },
                                { rightLabel, 1, 2 }
                            }
                        }
                    }
            };
        }

		/// <summary>
		/// Looks the key up in the page's own resources first, so a page-level entry overrides the
		/// application one. If neither dictionary holds the key, the application indexer throws,
		/// and a value that is not a Color fails the cast.
		/// </summary>
		private Color ResourceColor(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Color)value;
			return (Color)Application.Current.Resources[key];
		}

		/// <summary>
		/// Each item is a root grid holding a card, a round image frame and a name label bound to
		/// "Imagine" and "Denumire".
		/// </summary>
		private DataTemplate CreateItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var image = new Image
				{
					BackgroundColor = Color.Transparent
				};
				image.SetBinding(Image.SourceProperty, "Imagine");

				// A 90 by 90 frame with corner radius 45 forms a circle, and IsClippedToBounds
				// trims the image to that circle.
				var imageFrame = new Frame
				{
					Padding = new Thickness(0),
					IsClippedToBounds = true,
					HorizontalOptions = LayoutOptions.Center,
					HeightRequest = 90,
					WidthRequest = 90,
					CornerRadius = 45,
					Content = image
				};
				Grid.SetRow(imageFrame, 0);
				// The circle uses ThemePrimaryColor in the light theme and ThemeDarkColor in the
				// dark theme; both colors are resolved once, when each item view is built.
				imageFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
					ResourceColor("ThemePrimaryColor"),
					ResourceColor("ThemeDarkColor"));

				var nameLabel = new Label
				{
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center,
					FontAttributes = FontAttributes.Bold,
					TextColor = ResourceColor("White")
				};
				Grid.SetRow(nameLabel, 1);
				nameLabel.SetBinding(Label.TextProperty, "Denumire");

				// Row 0 sizes itself to the 90-high image frame. Row 1 is a fixed 20 units for the
				// name, which sits at the bottom of that row.
				var contentGrid = new Grid
				{
					Padding = new Thickness(0),
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = 20 }
					}
				};
				contentGrid.Children.Add(imageFrame);
				contentGrid.Children.Add(nameLabel);

				var card = new Frame
				{
					Padding = new Thickness(10),
					HasShadow = true,
					CornerRadius = 20,
					WidthRequest = 90,
					HorizontalOptions = LayoutOptions.Center,
					Content = contentGrid
				};
				Grid.SetRow(card, 0);
				card.SetAppThemeColor(VisualElement.BackgroundColorProperty,
					ResourceColor("ThemePrimary"),
					ResourceColor("BackgroundColor_Dark"));

				var root = new Grid
				{
					Margin = new Thickness(5, 0)
				};
				// The group and state names match those the collection applies on selection. A
				// selected department fades to 0.2 opacity with a transparent background, and the
				// empty Normal state drops those setters when the department is deselected.
				VisualStateManager.GetVisualStateGroups(root).Add(new VisualStateGroup
				{
					Name = "CommonStates",
					States =
					{
						new VisualState { Name = "Normal" },
						new VisualState
						{
							Name = "Selected",
							Setters =
							{
								new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
								new Setter { Property = VisualElement.OpacityProperty, Value = 0.2 }
							}
						}
					}
				});
				root.Children.Add(card);

				return root;
			});
		}

        /// <summary>
        /// Row template for listaPlati, showing one payment's name and amount.
        /// </summary>
        private sealed class PaymentSummaryTemplate
        {
            internal PosBon root;
            /// <summary>
            /// Builds one payment row: name in the left half, amount in the right half.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                var outerGrid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
                // Each item view gets its own name scope, separate from the page's.
                NameScope.SetNameScope(outerGrid, new NameScope());
                var rowGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Padding = new Thickness(0),
                    Margin = new Thickness(5,3)
                }
                ;
                // The row is visible only while the item's SetIsplata is true.
                rowGrid.SetBinding (Grid.IsVisibleProperty, new Binding ("SetIsplata", BindingMode.TwoWay));
                var nameLabel = new Label {
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 20
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding (Label.TextProperty, new Binding ("Den"));
                var amountLabel = new Label {
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = 20
                };
                Grid.SetColumn(amountLabel, 1);
                // The amount is shown with two decimals, so a SetPlata of 7 reads 7.00.
                amountLabel.SetBinding (Label.TextProperty, new Binding ("SetPlata", stringFormat: "{0:0.00}"));
                rowGrid.Children.Add(nameLabel);
                rowGrid.Children.Add(amountLabel);
                outerGrid.Children.Add(rowGrid);

                return outerGrid;
            }
        }
        private sealed class PaymentButtonTemplate
        {
            internal PosBon root;
            /// <summary>
            /// Builds one payment-method button. Its text, enabled state and visibility come from
            /// the item's Den, Enabled and Vis, and a click runs the model's BtnPlataClick with the
            /// item's Uid.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                var outerGrid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
                NameScope.SetNameScope(outerGrid, new NameScope());
                var paymentButton = new Button ()
                {
                    Style = FindStyle("BtnTast"),
                    FontSize = 14,
                    Margin = new Thickness(2, 0, 0, 6)
                };
                paymentButton.SetBinding(Button.IsEnabledProperty, new Binding ("Enabled"));
                paymentButton.SetBinding(Button.IsVisibleProperty, new Binding ("Vis"));
                paymentButton.SetBinding(Button.TextProperty, new Binding ("Den"));
                // FindByName searches the page's name scope each time an item view is built.
                // ColectionPlati is already assigned by then because the constructor ran
                // InitializeComponent, and its BindingContext carries BtnPlataClick.
                paymentButton.SetBinding(Button.CommandProperty, new Binding ("BindingContext.BtnPlataClick", source: root.FindByName<Element>("ColectionPlati")));
                paymentButton.SetBinding(Button.CommandParameterProperty, new Binding ("Uid"));
                outerGrid.Children.Add(paymentButton);

                return outerGrid;
            }

            /// <summary>
            /// Uses the same lookup order as ResourceColor: page resources first, then application
            /// resources, with the value cast to Style.
            /// </summary>
            private Style FindStyle(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return (Style)value;
                return (Style)Application.Current.Resources[key];
            }
        }
    }
}
