/*
 * Shows the checkpoint that the shared StateController holds. The checkpoint is loaded on a
 * background task, first from the constructor and then on each appearance until one is found. A
 * spinner stands in for the checkpoint grid while loading. Labels are filled from
 * controller.CheckpointData on the UI thread, and they are refreshed whenever the controller
 * raises CheckpointChanged. The buttons push scan pages that share the same controller, and the
 * exit switch writes straight into controller.ExitScan.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using PelriRia.Models;

namespace PelriRia
{
    public partial class MainPage : ContentPage
    {
        private StateController controller;
        /// <summary>
        /// Holds the last load so that a call made while it is still running does not start a
        /// second one.
        /// </summary>
        private Task getTask;
        /// <summary>
        /// Set from the background task; OnAppearing reads it to decide whether to try loading
        /// again.
        /// </summary>
        public bool HasCheckpoint = false;

        public MainPage(StateController controller)
        {
            InitializeComponent();

            this.controller = controller;

            InitializeCheckpoint();
        }

        private void InitializeCheckpoint()
        {
            
            if (getTask != null && !getTask.IsCompleted)
            {
                return;
            }

            getTask = Task.Run(() =>
            {
                try
                {
                    SetCheckpointSpinner();
                    // Blocks the pool thread on the async GetData; a true result means a
                    // checkpoint exists, so scanning is enabled.
                    if (controller.GetData().GetAwaiter().GetResult())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ScanButton.IsEnabled = true;
                        });
                        HasCheckpoint = true;
                    }
                    else
                    {
                        HasCheckpoint = false;
                    }



                    // Runs for both results, so a false result still renders the empty state.
                    SetCheckpointData();
                    // Removing the handler before adding it keeps a single subscription, even
                    // though every retry reaches this point again.
                    controller.CheckpointChanged -= Controller_CheckpointChanged;
                    controller.CheckpointChanged += Controller_CheckpointChanged;

                }
                catch (ServiceException)
                {
                    // A ServiceException only hides the spinner and skips the event subscription;
                    // any other exception shows an alert on the UI thread instead.
                    HideCheckpointSpinner();
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("PelriRia", "Er heeft zich een onverwachte fout voorgedaan. Gelieve opnieuw te proberen.", "OK");
                    });
                }
            });
            
        }

        /// <summary>
        /// May run on whichever thread raises the event; SetCheckpointData posts its own UI work to
        /// the main thread.
        /// </summary>
        private void Controller_CheckpointChanged()
        {
            SetCheckpointData();
        }



        private void SetCheckpointSpinner()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingIndicator.IsVisible = true;
                CheckpointGrid.IsVisible = false;
            });
        }
        private void HideCheckpointSpinner()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingIndicator.IsVisible = false;
                CheckpointGrid.IsVisible = true;
            });
        }

        /// <summary>
        /// Posted actions run in order, so when data is null the grid that HideCheckpointSpinner
        /// showed is hidden again by the later action.
        /// </summary>
        private async void SetCheckpointData()
        {
            HideCheckpointSpinner();
            var data = controller.CheckpointData;
            if(data == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CheckpointGrid.IsVisible = false;
                    CheckpointName.Text = "";
                    EventName.Text = "";
                    CheckZone.Text = "";
                    CheckFirstUse.Text = "";
                    ZoneIn.Text = "";
                    ZoneOut.Text = "";
                    ExitScan.IsToggled = false;
                    ExitScan.IsEnabled = false;
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CheckpointName.Text = data.Name;
                    EventName.Text = data.EventData.EventName;
                    CheckpointGrid.IsVisible = true;
                    CheckZone.Text = data.CheckZone?"Ja":"Nee";
                    CheckFirstUse.Text = data.OnlyFirstUse ? "Ja" : "Nee";
                    ZoneIn.Text = data.ZoneIn;
                    ZoneOut.Text = data.ZoneOut;
                    // Only enables or disables the switch; its toggled state is cleared only in
                    // the null branch.
                    ExitScan.IsEnabled = data.AllowExit;
                });
            }

        }

        private async void ScanCheckpointCode(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ScanCheckpoint(controller));
            // PushAsync completes once the scan page is shown, so this refresh runs then; later
            // changes arrive through CheckpointChanged.
            SetCheckpointData();
        }

        private async Task FadeImage()
        {
      
            await logo.FadeTo(1, 4000);
        }

        private async void StartScanning(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ScanCode(controller));
        }
        private async void SwitchExit(object sender, EventArgs e)
        {
            controller.ExitScan = ExitScan.IsToggled;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Loading is retried on each appearance until a load has reported a checkpoint.
            if (!HasCheckpoint)
            {
                InitializeCheckpoint();
            }

            // Resetting opacity makes the logo fade in over four seconds on every appearance.
            logo.Opacity = 0;
        
            await FadeImage();
        }
    }
}
