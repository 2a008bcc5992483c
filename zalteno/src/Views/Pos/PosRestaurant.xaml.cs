/*
 * Builds a point-of-sale page whose product items are built in code instead of markup. The
 * constructor loads the XAML, gives the articles control an item template, then sets a new
 * PosFastFoodModel as the binding context. Each item is a grid that layers a black rounded frame
 * holding a half-transparent image under a three-row grid of name, price and stock labels, all
 * bound to properties of the item. Label colours come from resources, looking in the page first
 * and then in the application.
 */
using zalteno.Models;
using zalteno.Views.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosRestaurant : ContentPage
    {
        PosFastFoodModel _vm;
        public PosRestaurant()
        {
            InitializeComponent();
            articles.ItemTemplate = CreateProductTemplate();
            // _vm and the binding context point to the same model instance.
            this.BindingContext = _vm = new PosFastFoodModel();
        }

        private DataTemplate CreateProductTemplate()
        {
            // A DataTemplate built from a factory calls CreateProductView for each item view it
            // creates, so no two items share controls.
            return new DataTemplate(CreateProductView);
        }

        private View CreateProductView()
        {
            var root = new Grid
            {
                Padding = new Thickness(3)
            };

            // VisualStateManager only uses these states if the group is named "CommonStates" and
            // the states "Normal" and "Selected". A transparent Selected background replaces the
            // control's default selection highlight.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.Transparent
            });
            commonStates.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(root).Add(commonStates);

            var image = new Image
            {
                Opacity = 0.5
            };
            image.SetBinding(Image.SourceProperty, "Imagine");
            RelativeLayout.SetWidthConstraint(image, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(image, Constraint.RelativeToParent(parent => parent.Height));

            var card = new Frame
            {
                BackgroundColor = Color.Black,
                CornerRadius = 10f,
                Content = image
            };
            // The card and details grids share the root's single cell, and details is added later,
            // so the labels are drawn over the image.
            root.Children.Add(card);

            // The star row takes whatever height is left for the name, while the two fixed 20-unit
            // rows at the bottom hold price and stock.
            var details = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(20) }
                }
            };

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = FindColor("White")
            };
            nameLabel.SetBinding(Label.TextProperty, "Denumire");
            Grid.SetRow(nameLabel, 0);
            details.Children.Add(nameLabel);

            var priceLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = FindColor("White")
            };
            // For example, a LeftText of 12.5 is shown as "Pret:12.50".
            priceLabel.SetBinding(Label.TextProperty, "LeftText", stringFormat: "Pret:{0:0.00}");
            Grid.SetRow(priceLabel, 1);
            details.Children.Add(priceLabel);

            var stockLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = FindColor("White")
            };
            // Three decimals are used here, so a RightText of 3 is shown as "Stoc:3.000".
            stockLabel.SetBinding(Label.TextProperty, "RightText", stringFormat: "Stoc:{0:0.000}");
            Grid.SetRow(stockLabel, 2);
            details.Children.Add(stockLabel);

            root.Children.Add(details);
            return root;
        }

        private Color FindColor(string key)
        {
            // Page resources are checked first, so a key defined on the page overrides the
            // application one. In the fallback, a missing key makes the indexer throw, and a value
            // that is not a Color makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
