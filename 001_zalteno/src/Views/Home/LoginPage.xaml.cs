namespace zalteno.Views.Home
{
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using Xamarin.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\Home\\LoginPage.xaml")]
    public partial class LoginPage : ContentPage
    {
        LoginPageModel _vm;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private CollectionView PhotosCV;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Image BtnBack;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Resources.OutlinedEntryControl txtLice;

        public LoginPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_vm == null)
            {
                BindingContext = _vm = new LoginPageModel();
            }
        }
    }
}
