/*
 * Starts the app on a navigation stack rooted at MainPage, sharing one new StateController.
 */
using Xamarin.Forms;

namespace PelriRia
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new MainPage(new StateController()));
        }
    }
}
