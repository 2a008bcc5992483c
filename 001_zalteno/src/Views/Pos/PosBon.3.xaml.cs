using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PosBon : ContentPage
	{
		public PosBon()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Looks in the page's own resources first, then falls back to the application's; the
		/// missing-key and wrong-type cases throw rather than return a default.
		/// </summary>
		private Color ResourceColor(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Color)value;
			return (Color)Application.Current.Resources[key];
		}

		/// <summary>
		/// Each item is a root grid holding a card, a round image frame and a name label bound to
		/// "Imagine" and "Denmire".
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

				// The 45 corner radius is half of the 90 by 90 size, which makes the clipped
				// picture a circle.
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
				nameLabel.SetBinding(Label.TextProperty, "Denmire");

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

				// The 5-unit side margin keeps neighbouring cards apart.
				var root = new Grid
				{
					Margin = new Thickness(5, 0)
				};
				// Only the "Selected" state changes anything: the card fades to 0.2 opacity and
				// the background clears. "Normal" has no setters, so deselecting falls back to the
				// element's own values.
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
	}
}
