/*
 * Starts the app on MainPage and, once running, awaits that page's initialization.
 */
using Xamarin.Forms;

namespace BaseAppFrameWorkV2
{
    public class App : Application
    {
        public App() => MainPage = new MainPage();

        protected override async void OnStart() => await ((MainPage)MainPage).InitMainPage();
    }
}
