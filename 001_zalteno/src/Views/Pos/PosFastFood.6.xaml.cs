using zalteno.Models;
using zalteno.Services;
using zalteno.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosFastFood : ContentPage
    {
        public PosFastFood()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one alert card: icon, message and close button on a background coloured by the
        /// alert's BackAlerta.
        /// </summary>
        DataTemplate AlertaTemplate()
        {
            return new DataTemplate(() =>
            {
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
                var tap = new TapGestureRecognizer();
                // The command comes from the collection's BindingContext, not the card's, because
                // each card's BindingContext is a single alert item; the card's Uid is passed so
                // the handler knows which alert to remove.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteAlerta", source: ColectionAlerte));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Uid");
                inchide.GestureRecognizers.Add(tap);

                var continut = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 392,
                    MinimumHeightRequest = 80
                };
                // The fixed outer widths match the icon size (65) and the close glyph size (35);
                // the message takes the remaining width of the 392-wide card.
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
                frame.SetBinding(VisualElement.BackgroundColorProperty, "BackAlerta");

                var grid = new Grid
                {
                    Padding = new Thickness(3)
                };
                grid.Children.Add(frame);
                return grid;
            });
        }
    }

    public class PosFastFoodModel: PosViewModel
    {
        public System.Windows.Input.ICommand BonCmd { get; set; }
        public PosFastFoodModel()
        {
            BonCmd = new Command<string>(ExecBonCmd);
        }
        async void ExecBonCmd(string obj)
        {
            // Equals is called on the parameter itself, so a null parameter throws here.
            if (obj.Equals("AnulezBon"))
            {
                // While on payment entry, this button goes back to the sale view instead of
                // cancelling, and its caption is reset to the cancel text.
                if (IsPlata)
                {
                    IsVanzare = true;
                    TxtBntAnul = "ANULEAZA BON";
                    return;
                }
                else
                {
                    // Without cancel permission the receipt is not touched here; the flow moves to
                    // the supervisor PIN page and returns.
                    if (!IsAnulBon)
                    {
                        // -2 is stored before navigating so the supervisor PIN page can tell that
                        // it was opened for cancelling the receipt.
                        CurentVoid = -2;
                        GoToPage("PinSuper");
                        return;
                    }
                    AnulareBon(await App.AlertMsg("", "Stergeti Bonul ?", "DA", "NU"));
                }
            }
            else if (obj.Equals("InchidBon"))
            {
                if (IsPlata)
                {
                    // Sale state is refreshed and the view switched back only when closing
                    // succeeds; on failure the payment view stays as it is.
                    if (await DS.InchideBon(1))
                    {
                        await GetFromDS();
                        IsVanzare = true;
                        TxtBntAnul = "ANULEAZA BON";
                    }

                    return;
                }
                else
                {
                    // Outside payment mode, closing the receipt first switches to payment entry.
                    SetTastPlati();
                }
            }
        }
    }
}
