/*
 * Shows a camera page that reads only QR codes, with a torch-toggle overlay stacked on the scanner
 * inside the ScanView grid. The constructor wires up the scan and flash events, and the lifecycle
 * overrides switch the camera and analysis on when the page appears and off when it leaves. A read
 * stops analysis, then opens a result page with the shared controller and the decoded text.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using ZXing.Net.Mobile.Forms;

namespace PelriRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanCode : ContentPage
    {
        private ZXingScannerView view;
        private PtOverlay overlay;
        private StateController controller;
        private bool flashWasOn;

        public ScanCode(StateController controller)
        {
            InitializeComponent();

            this.controller = controller;

            // The outgoing-scan label shows only when the controller's ExitScan is true.
            ExitScanLabel.IsVisible = controller.ExitScan;

            view = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                Options = new ZXing.Mobile.MobileBarcodeScanningOptions
                {
                    PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>()
                    {
                        ZXing.BarcodeFormat.QR_CODE
                    },
                    AutoRotate = true,
                }
            };

            view.OnScanResult += View_OnScanResult;
            overlay = new PtOverlay();
            overlay.FlashButtonClicked += Overlay_FlashButtonClicked;
            // Both overlay flags are set only here, from the torch state at construction.
            overlay.FlashIsOff = !view.IsTorchOn;
            overlay.FlashIsOn = view.IsTorchOn;
            
            ScanView.Children.Add(view);
            // The overlay is added after the scanner so it draws on top of it in the grid.
            ScanView.Children.Add(overlay);

            Console.WriteLine(string.Format("Analyzing: {0}", view.IsAnalyzing));
        }

        private void Overlay_FlashButtonClicked(object sender, EventArgs e)
        {
            if(view == null)
            {
                return;
            }

            view.IsTorchOn = !view.IsTorchOn;
        }

        private async void View_OnScanResult(ZXing.Result result)
        {
            // Analysis stops first so later frames can't raise more results and push duplicate
            // pages.
            view.IsAnalyzing = false;

            // Navigation runs on the main thread because the scan callback may not.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushModalAsync(new ScanResult(this.controller, result.Text), false);
            });
        }

        public ScanCode()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Both flags are set on every appearance, so coming back from the result page resumes
            // reading.
            view.IsScanning = true;
            view.IsAnalyzing = true;
        }

        protected override void OnDisappearing()
        {
            view.IsAnalyzing = false;            
            view.IsScanning = false;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back stops the camera itself, as OnDisappearing does.
            view.IsScanning = false;

            return base.OnBackButtonPressed();
        }
    }
}
