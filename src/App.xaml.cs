using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IdeasApp
{
	public partial class App : Application
	{
        public static string AppName
        {
            get { return "StoreAccountInfoApp";  }

        }

		public App ()
		{
			InitializeComponent();
            // The login page is wrapped in a NavigationPage so that later pages can be pushed onto
            // its stack.
            MainPage = new NavigationPage(new MainPage());
        }

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
