// Split panel of the start page (SplitMaster): shows its content while ShowSplit is set.
using Xamarin.Forms;

namespace zalteno.Resources
{
    public class SplitView : ContentView
    {
        /// <summary>
        /// Defaults to true, so content shows until ShowSplit is cleared; each change reapplies
        /// visibility.
        /// </summary>
        public static readonly BindableProperty ShowSplitProperty = BindableProperty.Create(nameof(ShowSplit), typeof(bool), typeof(SplitView), true,
            propertyChanged: (b, o, n) => ((SplitView)b).OnShowSplit());

        public bool ShowSplit
        {
            get => (bool)GetValue(ShowSplitProperty);
            set => SetValue(ShowSplitProperty, value);
        }

        public void SwitchSplit()
        {
            ShowSplit = !ShowSplit;
        }

        /// <summary>
        /// Applying the flag when a child is added stops content that is set after ShowSplit was
        /// cleared from appearing.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            OnShowSplit();
        }

        private void OnShowSplit()
        {
            // With no content yet, there is nothing to hide.
            if (Content != null)
                Content.IsVisible = ShowSplit;
        }
    }
}
