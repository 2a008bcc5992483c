// Stand-in for Xamarin.Essentials.MainThread: hands the action to the Xamarin.Forms main-thread
// loop that the host (the stand-in phone) runs.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
