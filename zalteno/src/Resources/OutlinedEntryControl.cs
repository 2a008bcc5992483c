// Outlined entry control used by the settings, setup and licence pages.
using Xamarin.Forms;

namespace zalteno.Resources
{
    /// <summary>
    /// An Entry inside a rounded border, with a small caption above it that repeats the
    /// placeholder once the field holds text. The inner Entry shows PlaceholderText as its own
    /// placeholder and is bound two-way to Text.
    /// </summary>
    public class OutlinedEntryControl : ContentView
    {
        /// <summary>
        /// Two-way by default, so a page binding Text gets the typed text back without naming a
        /// mode; every change, from the page or from typing, reruns UpdateCaption.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(OutlinedEntryControl), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((OutlinedEntryControl)bindable).UpdateCaption());

        /// <summary>
        /// Shown twice: as the inner Entry's placeholder while the field is empty, and as the
        /// caption once it holds text.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(
            nameof(PlaceholderText), typeof(string), typeof(OutlinedEntryControl), null);

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(
            nameof(Keyboard), typeof(Keyboard), typeof(OutlinedEntryControl), Keyboard.Default);

        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(
            nameof(ReturnType), typeof(ReturnType), typeof(OutlinedEntryControl), ReturnType.Default);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            nameof(IsPassword), typeof(bool), typeof(OutlinedEntryControl), false);

        /// <summary>
        /// int.MaxValue as the default leaves the length unlimited until a page sets it.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(
            nameof(MaxLength), typeof(int), typeof(OutlinedEntryControl), int.MaxValue);

        /// <summary>
        /// Both children are created once in the constructor and never replaced, so the bindings
        /// set there last for the life of the control.
        /// </summary>
        private readonly Label caption;
        private readonly Entry entry;

        public OutlinedEntryControl()
        {
            // Hidden at first, and only UpdateCaption changes that; it runs when Text changes, so
            // a control whose Text stays empty never shows a caption.
            caption = new Label
            {
                FontSize = 12,
                IsVisible = false
            };
            // The caption follows PlaceholderText through a binding whose source is the control
            // itself, not its BindingContext.
            caption.SetBinding(Label.TextProperty, new Binding(nameof(PlaceholderText), source: this));

            entry = new Entry();
            // Typing writes back to Text through this two-way binding, which fires TextProperty's
            // change callback and refreshes the caption.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(PlaceholderText), source: this));
            entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            entry.SetBinding(Entry.ReturnTypeProperty, new Binding(nameof(ReturnType), source: this));
            entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            entry.SetBinding(InputView.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));
            // Disabling the control also disables the inner Entry, through a binding to this
            // view's own IsEnabled.
            entry.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));

            // The outer padding keeps the border off neighbouring controls; the Frame draws the
            // rounded gray border and stacks the caption above the entry with no gap.
            Padding = new Thickness(10, 5);
            Content = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 6,
                HasShadow = false,
                Padding = new Thickness(8, 2),
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children = { caption, entry }
                }
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        /// <summary>
        /// Called only from the Text property's change callback; null and empty both hide the
        /// caption.
        /// </summary>
        private void UpdateCaption()
        {
            // The caption only appears once there is text, when the Entry's placeholder is hidden.
            caption.IsVisible = !string.IsNullOrEmpty(Text);
        }
    }
}
