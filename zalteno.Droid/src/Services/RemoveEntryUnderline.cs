/*
 * An Android effect, exported as "ZalteNo.LoginEntry", that makes a native text field's background
 * transparent and so hides its underline.
 */
using Android.Graphics;

using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using zalteno.Droid.Services;

[assembly: ResolutionGroupName("ZalteNo")]
[assembly: ExportEffect(typeof(RemoveEntryUnderline), "LoginEntry")]
namespace zalteno.Droid.Services
{
    public class RemoveEntryUnderline : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Other control types are left unchanged, and OnDetached does not restore the
            // background.
            if (Control is EditText textField)
                textField.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

        protected override void OnDetached()
        {
        }
    }
}
