using zalteno.Models;
using zalteno.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Pos
{
    public partial class PosFastFood : ContentPage
    {
        /// <summary>
        /// Page-level resources win over application-wide ones with the same key; a key found in
        /// neither makes the application lookup throw.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreatePaymentSummaryTemplate()
        {
            // The factory runs once per displayed item, so every row gets its own labels and
            // resource lookups.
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
                // Hiding the inner grid leaves the outer grid in place, so a row whose SetIsplata
                // is false still occupies an empty cell.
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
                // Amounts always show two decimals, for example 12.5 as "12.50" and 3 as "3.00".
                amountLabel.SetBinding(Label.TextProperty, new Binding("SetPlata", stringFormat: "{0:0.00}"));
                amountLabel.FontSize = 20;
                amountLabel.HorizontalTextAlignment = TextAlignment.End;
                amountLabel.TextColor = (Color)GetTemplateResource("White");
                rowGrid.Children.Add(amountLabel);

                outerGrid.Children.Add(rowGrid);
                return outerGrid;
            });
        }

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
                // The cast fails if "BtnTast" resolves to something other than a Style.
                paymentButton.Style = (Style)GetTemplateResource("BtnTast");
                paymentButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("Enabled"));
                paymentButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Vis"));
                paymentButton.SetBinding(Button.TextProperty, new Binding("Den"));
                paymentButton.Margin = new Thickness(2, 0, 0, 6);
                // The command lives on the page's view model, not on the row item, so the binding
                // reads it through the collection's BindingContext; each button then passes its
                // own Uid as the parameter.
                paymentButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.BtnPlataClick", source: ColectionPlati));
                paymentButton.SetBinding(Button.CommandParameterProperty, new Binding("Uid"));

                outerGrid.Children.Add(paymentButton);
                return outerGrid;
            });
        }
    }
}
