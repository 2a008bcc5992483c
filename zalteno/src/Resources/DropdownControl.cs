// Outlined drop-down (Picker) control used by the settings and article edit pages.
using System.Collections;
using Xamarin.Forms;

namespace zalteno.Resources
{
    /// <summary>
    /// A Picker inside a rounded border. PlaceholderText becomes the Picker's Title and
    /// SelectedIndex is two-way, so the view model sees the user's choice.
    /// </summary>
    public class DropdownControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IList), typeof(DropdownControl), null);

        /// <summary>
        /// Defaults to -1, the Picker's value for no selection, and binds two-way by default so a
        /// plain binding from the page already writes the choice back.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(DropdownControl), -1, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(
            nameof(PlaceholderText), typeof(string), typeof(DropdownControl), null);

        private readonly Picker picker;

        public DropdownControl()
        {
            picker = new Picker();
            // Each binding names source: this, so the inner Picker follows the control's own
            // properties while the control's BindingContext stays free for the page's view model.
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
            // Two-way here as well, so a pick in the Picker flows up to SelectedIndex and from
            // there to the outer binding.
            picker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(SelectedIndex), BindingMode.TwoWay, source: this));
            picker.SetBinding(Picker.TitleProperty, new Binding(nameof(PlaceholderText), source: this));
            // Forwards IsEnabled so disabling the control also disables the Picker inside the
            // frame.
            picker.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));

            // The outer padding spaces the bordered frame from its neighbours; the frame's own
            // padding sits between the border and the Picker.
            Padding = new Thickness(10, 5);
            Content = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 6,
                HasShadow = false,
                Padding = new Thickness(8, 2),
                Content = picker
            };
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }
    }
}
