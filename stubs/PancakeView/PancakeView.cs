// Stand-in for Xamarin.Forms.PancakeView (not served): a ContentView with the properties that
// HomePage.xaml and LicentaPage.xaml set; the stand-in phone draws no gradients or corners.
using System.Collections.ObjectModel;

namespace Xamarin.Forms.PancakeView
{
    public class GradientStop : BindableObject
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop), Color.Default);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(float), typeof(GradientStop), 0f);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public float Offset { get => (float)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    public class GradientStopCollection : ObservableCollection<GradientStop>
    {
    }

    /// <summary>
    /// The properties only hold values; layout and drawing are a plain ContentView's, so
    /// CornerRadius does not clip the content.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));
        public static readonly BindableProperty BackgroundGradientStartPointProperty = BindableProperty.Create(nameof(BackgroundGradientStartPoint), typeof(Point), typeof(PancakeView), new Point(0, 0));
        public static readonly BindableProperty BackgroundGradientEndPointProperty = BindableProperty.Create(nameof(BackgroundGradientEndPoint), typeof(Point), typeof(PancakeView), new Point(1, 0));
        public static readonly BindableProperty BackgroundGradientStopsProperty = BindableProperty.Create(nameof(BackgroundGradientStops), typeof(GradientStopCollection), typeof(PancakeView), null, defaultValueCreator: b => new GradientStopCollection());

        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Point BackgroundGradientStartPoint { get => (Point)GetValue(BackgroundGradientStartPointProperty); set => SetValue(BackgroundGradientStartPointProperty, value); }
        public Point BackgroundGradientEndPoint { get => (Point)GetValue(BackgroundGradientEndPointProperty); set => SetValue(BackgroundGradientEndPointProperty, value); }
        public GradientStopCollection BackgroundGradientStops { get => (GradientStopCollection)GetValue(BackgroundGradientStopsProperty); set => SetValue(BackgroundGradientStopsProperty, value); }
    }
}
