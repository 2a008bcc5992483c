/*
 * Code-behind for a page whose LvUtilizatori list uses an item template built in code, with a
 * StartPageModel as its binding context. The constructor builds the template, sets the title from
 * preferences and subscribes to a "UserLogout" message that clears the list selection and closes
 * the split view if it is shown. Each appearance hides the navigation bar and passes the call on
 * to the model's OnAppearing. The back button is swallowed.
 */
using zalteno.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and kept so that OnAppearing reaches the same instance
        /// that is set as BindingContext.
        /// </summary>
        private readonly StartPageModel _startPageModel;

        public StartPage()
        {
            InitializeComponent();
            LvUtilizatori.ItemTemplate = CreateItemTemplate();
            // Falls back to "POS" when nothing is stored under App.Prefs.MyApp.
            this.Title = Preferences.Get(App.Prefs.MyApp, "POS");
            _startPageModel = new StartPageModel();
            BindingContext = _startPageModel;

            // The int payload and sender are ignored; clearing SelectedItem lets the same row fire
            // a selection again after logout.
            MessagingCenter.Subscribe<object, int>(this, "UserLogout", (s, val) =>
            {
                LvUtilizatori.SelectedItem = null;
                if(SplitMaster.ShowSplit)
                    SplitMaster.SwitchSplit();
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }

        protected override void OnAppearing()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            if (NavigationPage.GetHasNavigationBar(this))
                NavigationPage.SetHasNavigationBar(this, !NavigationPage.GetHasNavigationBar(this));
            // Runs on every appearance, not just the first.
            _startPageModel.OnAppearing();
        }

        private DataTemplate CreateItemTemplate()
        {
            // The factory runs once per created cell, so each row gets its own grid, image and
            // labels.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(12, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // Row 0 is fixed at 100 to match the frame height; rows 1 and 2 size to their
                // labels.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Only Selected has a setter, making the selected row's background transparent so
                // no highlight shows.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                commonStates.States.Add(new VisualState { Name = "Normal" });
                var selectedState = new VisualState { Name = "Selected" };
                selectedState.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.Transparent
                });
                commonStates.States.Add(selectedState);
                VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

                var image = new Image
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, "Imagine");

                // With height 100, CornerRadius 50 and clipping, the image is drawn inside a
                // circle.
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    IsClippedToBounds = true,
                    HeightRequest = 100,
                    HorizontalOptions = LayoutOptions.Center,
                    CornerRadius = 50,
                    Content = image
                };
                // Uses ThemePrimaryColor in the light theme and ThemeDarkColor in the dark theme.
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    FindColor("ThemePrimaryColor"),
                    FindColor("ThemeDarkColor"));
                Grid.SetRow(frame, 0);
                grid.Children.Add(frame);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Denumire");
                Grid.SetRow(nameLabel, 1);
                grid.Children.Add(nameLabel);

                var descriptionLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                Grid.SetRow(descriptionLabel, 2);
                grid.Children.Add(descriptionLabel);

                return grid;
            });
        }

        /// <summary>
        /// Looks in page resources first, then application resources; a missing key or a non-Color
        /// value falls through to Color.Default.
        /// </summary>
        private Color FindColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color pageColor)
                return pageColor;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color appColor)
                return appColor;
            return Color.Default;
        }
    }
}
