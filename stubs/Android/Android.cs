// Stand-in for the Android API that zalteno.Droid calls: external storage is the profile
// folder (.NET's ApplicationData folder) of the stand-in phone; views take what is set on them and draw nothing.
using System;

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>The resource ids are compiled in; there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent => default;
    }
}

namespace Android.Views
{
    public class View
    {
        public void SetBackgroundColor(Android.Graphics.Color color) { }
    }

    public class ViewGroup : View
    {
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : Xamarin.Forms.PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }
}
