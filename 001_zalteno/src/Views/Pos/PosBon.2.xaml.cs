using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosBon : ContentPage
    {
        public PosBon()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout can report a width of zero or less before measuring. The check skips those
            // passes, so a tile is never built from a size that is not real yet.
            if (width > 0)
            {
                if (width < 650)
                {
                    // Content is replaced on every size allocation below 650 wide, so each resize
                    // builds a new tile and drops the old one. Widths of 650 or more leave
                    // whatever content the page already has.
                    this.Content = LoadDataTemplate(BindingContext);
                }
            }
            
        }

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
            // The background follows the light or dark theme. The cast throws if either resource
            // is missing or is not a Color.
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
            headLabel.SetBinding(Label.TextProperty, "Denmire");

            var leftLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["White"]
            };
            // The format string shows two decimals, so a value of 12.5 displays as "12.50". It
            // only applies when the bound value is numeric; a string passes through unchanged.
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
            // Three decimals: a value of 4 displays as "4.000".
            rightLabel.SetBinding(Label.TextProperty, new Binding(path: "RightText", stringFormat: "{0:0.000}"));

            // The tile is a two-layer grid: the framed photo first, then the text grid drawn over
            // it. Keep the frame first, because a later child would cover the labels. Setting
            // BindingContext here makes every binding below resolve against the item that was
            // passed in, not against the page.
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
    }
}
