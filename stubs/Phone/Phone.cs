// Stand-in for the phone the app runs on (no Xamarin.Forms platform backend is served here): it
// starts App, drives the page lifecycle as a phone does, answers alerts, and plays the screen,
// touch, the back key, the navigation bar's back arrow and the camera through the actions below.
// It renders nothing.
using System.Reflection;
using System.Text;
using PelriRia;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public class Phone : IDisposable
    {
        readonly PhonePlatform platform = new PhonePlatform();
        readonly App app;
        Page shown;

        public Phone()
        {
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                alert.SetResult(alert.Accept != null);
            });
            app = platform.Run(() => new App());
            app.ModalPushed += (sender, e) => Refresh();
            app.ModalPopped += (sender, e) => Refresh();
            if (app.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Refresh();
                navigation.Popped += (sender, e) => Refresh();
            }
            platform.Run(Refresh);
        }

        public void Tap(string text) => platform.Run(() =>
        {
            var elements = Visible(TopPage()).ToList();
            var button = elements.OfType<Button>().FirstOrDefault(b => b.IsEnabled && b.Text?.StartsWith(text) == true);
            if (button != null)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            var image = elements.OfType<Image>().FirstOrDefault(i => (i.Source as FileImageSource)?.File == text)
                ?? throw new InvalidOperationException("no visible, enabled button or image: " + text);
            foreach (var tap in image.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(image);
        });

        public void Type(string text) => platform.Run(() => Find<Entry>().Text = text);

        public void Enter() => platform.Run(() => ((IEntryController)Find<Entry>()).SendCompleted());

        public void Switch() => platform.Run(() =>
        {
            var toggle = Find<Switch>();
            if (!toggle.IsEnabled)
                throw new InvalidOperationException("the switch is disabled");
            toggle.IsToggled = !toggle.IsToggled;
        });

        /// <summary>The camera sees a QR code holding the text: the frame goes to the scanner view.</summary>
        public void Scan(string text)
        {
            var frame = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 300, Height = 300 }
            }.Write(text);
            Find<ZXingScannerView>().ProcessFrame(frame.Pixels, frame.Width, frame.Height);
        }

        /// <summary>The back key: the top page handles it, or nothing happens, as on the root page.</summary>
        public void Back() => platform.Run(() =>
        {
            (app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage).SendBackButtonPressed();
        });

        /// <summary>The navigation bar's back arrow: pops the page without asking it; modal pages have none.</summary>
        public void Up() => platform.Run(() =>
        {
            if (app.MainPage.Navigation.ModalStack.Count == 0)
                app.MainPage.Navigation.PopAsync();
        });

        /// <summary>The first visible element of that type on the top page.</summary>
        public T Find<T>() where T : Element => platform.Run(() =>
            Visible(TopPage()).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException("no visible " + typeof(T).Name));

        public void WaitQuiet() => platform.WaitQuiet();

        /// <summary>The top page's name and colour, then what it shows, in order.</summary>
        public string Screen() => platform.Run(() =>
        {
            var page = TopPage();
            var screen = new StringBuilder($"[{page.GetType().Name}, {ColorName(page.BackgroundColor)}]\n");
            foreach (var element in Visible(page))
            {
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        screen.AppendLine("  label: " + label.Text.Replace("\n", "\n    "));
                        break;
                    case Button button:
                        screen.AppendLine("  button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
                        break;
                    case Entry entry:
                        screen.AppendLine("  entry: " + (string.IsNullOrEmpty(entry.Text) ? $"[{entry.Placeholder}]"
                            : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text));
                        break;
                    case Switch toggle:
                        screen.AppendLine("  switch: " + (toggle.IsToggled ? "on" : "off") + (toggle.IsEnabled ? "" : " (disabled)"));
                        break;
                    case ActivityIndicator spinner when spinner.IsRunning:
                        screen.AppendLine("  spinner");
                        break;
                    case Image image:
                        screen.AppendLine("  image: " + (image.Source as FileImageSource)?.File);
                        break;
                }
            }
            return screen.ToString();
        });

        public void Dispose() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);

        Page TopPage()
        {
            var page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page is IPageContainer<Page> container)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>Appearing for the page that has come on top, Disappearing for the one it covers.</summary>
        void Refresh()
        {
            var top = TopPage();
            if (top == shown)
                return;
            shown?.SendDisappearing();
            shown = top;
            top.IsPlatformEnabled = true;
            top.SendAppearing();
        }

        static IEnumerable<Element> Visible(Element element) =>
            element is VisualElement visual && !visual.IsVisible
                ? Enumerable.Empty<Element>()
                : new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Visible));

        static string ColorName(Color color) => color.IsDefault ? "Default" :
            typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(field => field.FieldType == typeof(Color) && color.Equals(field.GetValue(null)))?.Name
            ?? color.ToString();
    }
}
