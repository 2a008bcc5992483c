using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using zalteno.Models;
using System.Runtime.CompilerServices;

namespace zalteno.Views.Pos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosBon : ContentPage
    {
        private sealed class cb
        {
            internal object[] parentValues;
            internal PosBon root;
            public cb() { }
            /// <summary>
            /// Builds one payment row: day in the left half, amount in the right half.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                var __resource__2 = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
                // Each template instance gets its own name scope, so names inside one row never
                // clash with another row or the page.
                var parentScope = new NameScope(){};
                NameScope.SetNameScope(__resource__2, parentScope);
                var __resource__1 = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Padding = new Thickness(0),
                    Margin = new Thickness(5,3)
                }
                ;
                // Row visibility follows SetIsplata; with TwoWay, a change to IsVisible on the
                // grid is also written back to the item.
                __resource__1.SetBinding (Grid.IsVisibleProperty, new Binding ("SetIsplata", BindingMode.TwoWay));
                var __resource__3 = new Label {
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 20
                };
                Grid.SetColumn(__resource__3, 0);
                __resource__3.SetBinding (Label.TextProperty, new Binding ("Den"));
                var __resource__5 = new Label {
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = 20
                };
                Grid.SetColumn(__resource__5, 1);
                // Two fixed decimals, so 12.5 shows as "12.50".
                __resource__5.SetBinding (Label.TextProperty, new Binding ("SetPlata", stringFormat: "{0:0.00}"));
                __resource__1.Children.Add(__resource__3);
                __resource__1.Children.Add(__resource__5);
                __resource__2.Children.Add(__resource__1);

                return __resource__2;
            }
        }
        private sealed class cc
        {
            internal object[] parentValues;
            internal PosBon root;
            public cc() { }
            internal object LoadDataTemplate ()
            {
                var __resource__4 = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
                var parentScope = new NameScope(){};
                NameScope.SetNameScope(__resource__4, parentScope);
                var __resource__7 = new Button ()
                {
                    Style = FindStyle("BtnTast"),
                    FontSize = 14,
                    Margin = new Thickness(2, 0, 0, 6)
                };
                __resource__7.SetBinding(Button.IsEnabledProperty, new Binding ("Enabled"));
                __resource__7.SetBinding(Button.IsVisibleProperty, new Binding ("Vis"));
                __resource__7.SetBinding(Button.TextProperty, new Binding ("Den"));
                // The command is looked up on the element named "ColectionPlati" in the page, not
                // on the row item, so every button reaches the page's BtnPlataClick; if that name
                // is absent from the page, the source is null and the button has no command.
                __resource__7.SetBinding(Button.CommandProperty, new Binding ("BindingContext.BtnPlataClick", source: root.FindByName<Element>("ColectionPlati")));
                // The row's Uid goes along as the command parameter, so the handler learns which
                // payment type was pressed.
                __resource__7.SetBinding(Button.CommandParameterProperty, new Binding ("Uid"));
                __resource__4.Children.Add(__resource__7);

                return __resource__4;
            }

            private Style FindStyle(string key)
            {
                // A key on the page wins over one in the application; if neither holds the key,
                // the application lookup throws.
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return (Style)value;
                return (Style)Application.Current.Resources[key];
            }
        }
        private sealed partial class cd
        {
            internal object[] parentValues;
            internal PosBon root;
            public cd() { }
        }
    }
}
