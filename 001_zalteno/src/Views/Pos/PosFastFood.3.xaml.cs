using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using zalteno.Models;
using zalteno.Services;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosFastFood : ContentPage
    {
        public PosFastFood()
        {
            InitializeComponent();
            // The template builds a new tile per item; all values come from bindings to the item's
            // properties.
            cvFastFood.ItemTemplate = new DataTemplate(() =>
            {

                Grid gBtn = new Grid
                {
                    Padding = 3
                };
                // Only "Selected" carries a setter: it turns the tile background transparent, and
                // on leaving that state the background reverts to its unset value. The group must
                // be named "CommonStates" for the collection view to drive these states.
                VisualStateManager.GetVisualStateGroups(gBtn).Add(new VisualStateGroup
                {
                    Name = "CommonStates",
                    States = {
                        new VisualState { Name="Normal" },
                        new VisualState { Name="Selected", Setters = { new Setter { Property = Grid.BackgroundColorProperty, Value = Color.Transparent } } }
                    }
                });

                // Opacity 0.4 fades the picture so the white text laid over it stays readable.
                var imgBtn = new Image
                {
                    Opacity = 0.4
                };
                imgBtn.SetBinding(Image.SourceProperty, "Imagine");

                // The resource lookups throw if "BackgroundColor_Dark" or "White" is missing from
                // the application resources, and they run each time a tile is built.
                var fBtn = new Frame
                {
                    BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_Dark"],
                    CornerRadius = 10,
                    Content = imgBtn
                };
                // These constraints take effect only inside a RelativeLayout; here the frame is a
                // grid child and fills the padded grid cell.
                RelativeLayout.SetWidthConstraint(fBtn, Constraint.RelativeToParent(parent => parent.Width));
                RelativeLayout.SetHeightConstraint(fBtn, Constraint.RelativeToParent(parent => parent.Height));
                gBtn.Children.Add(fBtn);

                // The info grid is added after the frame, so it draws on top of the picture in the
                // same cell.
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
                    lblDenumire.SetBinding(Label.TextProperty, "Denmire");
                    // The name spans both columns in the star row and sits at its top, so the
                    // caption and value rows stay pinned to the bottom 40 units.
                    gInfo.Children.Add(lblDenumire, 0, 2, 0, 1);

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
                    // The price shows with exactly two decimals, so 12.5 becomes "12.50". The
                    // format applies only if "LeftText" is numeric; a string value is shown as is.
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
                    // The stock shows with three decimals, so 2 becomes "2.000". As with the
                    // price, the format applies only to a numeric "RightText".
                    lblStoc.SetBinding(Label.TextProperty, "RightText", stringFormat: "{0:0.000}");
                    gInfo.Children.Add(lblStoc, 1, 2);

                };

                gBtn.Children.Add(gInfo);

                return gBtn;
            });

        }
    }
}
