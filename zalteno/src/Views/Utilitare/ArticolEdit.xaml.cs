/*
 * A page that binds to an edit view model and uses a bottom toolbar as a slide-up drawer for
 * choosing an image source. A drag moves the toolbar with the finger, and on release it snaps open
 * or closed. A tap to show options opens it. Choosing camera or pick closes it, then passes the
 * choice to the view model. The isDrawerOpen flag is set only by OpenDrawer and CloseDrawer.
 */
using zalteno.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Utilitare
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticolEdit : ContentPage
    {
        private ArticolEditModel _vm;
        private uint _duration = 100;
        /// <summary>
        /// TranslationY of the toolbar when open: 20 on Android, 60 elsewhere. CloseDrawer moves it
        /// to 210.
        /// </summary>
        private double OpenY = Device.RuntimePlatform == Device.Android ? (20):(60);
        /// <summary>
        /// Latest total drag from Running events, read when the gesture completes.
        /// </summary>
        private double lastPanY;
        private Boolean isDrawerOpen = false;

        public ArticolEdit()
        {
            InitializeComponent();
            this.BindingContext = _vm = new ArticolEditModel();
        }

        private async void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    {
                        lastPanY = e.TotalY;
                        // Only downward drags move the toolbar, offset from the open position. For
                        // example, OpenY 60 plus a drag of 50 gives 110. Upward drags leave it in
                        // place.
                        if (e.TotalY > 0)
                        {
                            BottomToolbar.TranslationY = OpenY + e.TotalY;
                        }

                        break;
                    }
                case GestureStatus.Completed:
                    {
                        // A release with a total drag under 110, upward drags included, snaps the
                        // panel back open; a longer downward drag closes it.
                        if (lastPanY < 110)
                        {
                            await OpenDrawer();
                        }
                        else
                            await CloseDrawer();

                        break;
                    }
            }
        }

        private async Task OpenDrawer()
        {
            isDrawerOpen = true;

            // WhenAll wraps a single animation, so this just awaits the 100 ms move to OpenY.
            await Task.WhenAll(
                BottomToolbar.TranslateTo(0, OpenY, _duration, Easing.SinIn));
        }

        private async Task CloseDrawer()
        {
            isDrawerOpen = false;

            await Task.WhenAll(
                BottomToolbar.TranslateTo(0, 210, _duration, Easing.SinIn));
        }

        private async void ShowOptiuniImagine(object sender, EventArgs e)
        {
            // Skips the animation when the drawer is already open.
            if (!isDrawerOpen)
            {
                await OpenDrawer();
            }
        }

        private async void ImageFromCamera(object sender, EventArgs e)
        {
            // The drawer closes before the view model gets the source: true for camera, false for
            // pick.
            await CloseDrawer();

            _vm.ShowOptImg(true);
        }

        private async void ImageFromPick(object sender, EventArgs e)
        {
            await CloseDrawer();

            _vm.ShowOptImg(false);
        }
    }
}
