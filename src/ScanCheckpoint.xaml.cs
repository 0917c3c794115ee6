/*
 * Shows a camera view that reads only QR codes, with a flash overlay stacked on top in the page's
 * grid. The overlay's button flips the torch. The first decoded code stops analysis, opens a PIN
 * page with the code text and the shared controller, then pops this page. Scanning runs only while
 * the page is on screen.
 */
using System;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ZXing;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

using Xamarin.Forms;

namespace PelriRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanCheckpoint : ContentPage
	{
        private StateController controller;
        private ZXingScannerView view;
        private PtOverlay overlay;
        private Guid checkpointCode;

        /// <summary>
        /// Builds the scanner in code; the overlay is added after the view so the grid draws it
        /// above the camera picture.
        /// </summary>
        public ScanCheckpoint (StateController controller)
		{
			InitializeComponent ();
            this.controller = controller;
            view = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                Options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<BarcodeFormat>
                    {
                        BarcodeFormat.QR_CODE
                    },
                    AutoRotate = true,
                    UseNativeScanning = true
                }
            };
            view.OnScanResult += View_OnScanResult;
            overlay = new PtOverlay();
            overlay.FlashButtonClicked += Overlay_FlashButtonClicked;
            // Both flags start from the torch's current state, so the overlay begins in step with
            // it.
            overlay.FlashIsOff = !view.IsTorchOn;
            overlay.FlashIsOn =  view.IsTorchOn;
            this.ScanView.Children.Add(view);
            this.ScanView.Children.Add(overlay);
        }

        private void Overlay_FlashButtonClicked(object sender, EventArgs e)
        {
               // view is null when the page came from the parameterless constructor.
               if ( view == null) 
               {
                   return;
               }
               view.IsTorchOn = !view.IsTorchOn;    // Tells Xamarin to turn the torch on/off when we toggle the state.
        }

        public ScanCheckpoint()
        {
            // For Xamarin's XAML pre-compiler
            InitializeComponent();
        }

        async void View_OnScanResult(Result result)
        {
            // Stopping analysis first keeps later frames from raising more results and opening a
            // second PIN page.
            view.IsAnalyzing = false;
            // Navigation runs on the main thread; the PIN page is pushed before this page is
            // popped.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushModalAsync(new PinCode(controller, result.Text));
                await Navigation.PopAsync();      // Remove the QR Code reader!
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            view.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            view.IsScanning = false; // Turn off the scanner.
            base.OnDisappearing();
        }
    }
}
