using zalteno.ViewModels;
using System;
using System.Windows.Input;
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

        /// <summary>
        /// A new DataTemplate is built on every read of this property, and each card binds
        /// BackAlerta, IconAlerta, MesajAlerta and Uid on the alert item.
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
            // Only the glyph is bound; the font, colour and size stay fixed, so the alert supplies
            // a FontAwesome character.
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
            // The command is bound through the collection's BindingContext, because each card's
            // own BindingContext is the alert item, which has no DeleteAlerta.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteAlerta", source: ColectionAlerte));
            // The alert's Uid is passed as the parameter so the command can tell which card was
            // closed.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Uid");
            inchide.GestureRecognizers.Add(tap);
            content.Children.Add(inchide);

            frame.Content = content;
            grid.Children.Add(frame);
            return grid;
        });
    }

    
    public class PosBonModel: PosViewModel
    {
        public ICommand ShowPage { get; set; }
        public ICommand BonCmd { get; set; }

        public PosBonModel()
        {
            

            ShowPage = new Command<string>(TogelPage);
            BonCmd = new Command<string>(ExecBonCmd);
            IsBon = true; 
        }
        
        /// <summary>
        /// InchideBon is called with 2 to cancel and 1 to close; only on success is the view reset
        /// to the receipt and the data reloaded. Any other command text is ignored, and a null text
        /// throws.
        /// </summary>
        async void ExecBonCmd(string obj)
        {
            if (obj.Equals("AnulezBon"))
            {
                if (await DS.InchideBon(2))
                {
                    IsBon = true;
                    await GetFromDS();
                }
            }
            else
            if (obj.Equals("InchidBon"))
            {
                if (await DS.InchideBon(1))
                {
                    IsBon = true;
                    await GetFromDS();
                }
            }
        }

        void TogelPage(string show)
        {
            // The checks are independent, so one call sets at most one flag; unknown names change
            // nothing.
            if (show.Equals("IsVanzare"))
            {
                IsVanzare = true;
            }
            if (show.Equals("IsPlata"))
            {
                IsPlata = true;
                // Payment keys are set up each time the payment view is shown.
                SetTastPlati();
            }
            if (show.Equals("IsBon"))
            {
                IsBon = true;
            }
            if (show.Equals("IsMasa"))
            {
                IsMasa = true;
            }
            
        }
        public async void OnAppearing()
        {
            // Loading runs only while Depart is empty, so later appearances do not reload; if
            // GetDepart yields no departments, both loads repeat on every appearance.
            if (Depart.Count==0)
            {

                await GetDepart();
                await GetFromDS();
            }
        }
    }
}
