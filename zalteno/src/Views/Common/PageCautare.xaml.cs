/*
 * Xamarin.Forms page that binds its compiled XAML to a new PageCautareModel created for each page
 * instance.
 */
using zalteno.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zalteno.Views.Common
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageCautare : ContentPage
	{
		PageCautareModel _vm;
		public PageCautare()
		{
			InitializeComponent();

			// _vm holds a typed reference to the same model that the bindings use.
			BindingContext = _vm = new PageCautareModel();
		}
	}
}
