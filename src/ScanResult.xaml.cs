/*
 * Shows the outcome of one scanned code and closes itself after a countdown. When the page
 * appears, the scanned text is checked locally, and only a code that passes is sent to the shared
 * controller for validation. Either way, SetResult fills the bound view model with a status,
 * colour and message, then starts a timer that counts down and pops the modal page. The timer
 * field is shared by the countdown callback and both exit paths, so each one disposes and nulls it
 * before leaving.
 */
using PelriRia.Models;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriRia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanResult : ContentPage
	{
		private StateController Controller;
		public ScanResultViewModel ViewModel;
		private Timer timeout;
		private string codeToSend;
		public ScanResult(StateController controller, string code)
		{
			ViewModel = new ScanResultViewModel();
			Controller = controller;
			InitializeComponent();
			BindingContext = ViewModel;
			ViewModel.Code = code;
			ViewModel.StatusColor = Color.Black;
		}

		/// <summary>
		/// Rejects codes shorter than 24 characters or not starting with "PT:=", and otherwise
		/// stores the text after that prefix in codeToSend; a 24-character code leaves 20
		/// characters to send.
		/// </summary>
		bool AnalyzeCode(string code)
		{
			if (code.Length < 24)
			{
				SetResult(new ScanResultMessage { result = EAccessResult.InvalidIdentification });
				return false;
			}
			var prefix = code.Substring(0, 4);
			if (prefix != "PT:=")
			{
				SetResult(new ScanResultMessage { result = EAccessResult.InvalidIdentification });
				return false;
			}
			try
			{
				codeToSend = code.Substring(4, code.Length - 4);
				return true;
			}
			catch (Exception)
			{
				SetResult(new ScanResultMessage { result = EAccessResult.InvalidIdentification });
				return false;
			}
		}

		/// <summary>
		/// The colour is green only for Valid and red for every other result, including Unset.
		/// </summary>
		void SetResult(ScanResultMessage result) {
			ViewModel.CheckInProgress = false;
			if (result.result == EAccessResult.Valid)
				ViewModel.StatusColor = Color.LightGreen;
			else
				ViewModel.StatusColor = Color.Red;

			switch (result.result)
			{
				case EAccessResult.AlreadyIn:
					ViewModel.State = "Reeds binnen";
					ViewModel.Message = "Dit ticket is reeds op het evenement";
					break;
				case EAccessResult.Error:
					ViewModel.State = "Fout";
					ViewModel.Message = "Er heeft zich een onbekende fout voorgedaan.\n" + result.message;
					break;
				case EAccessResult.InvalidIdentification:
					ViewModel.State = "Ongeldig";
					ViewModel.Message = "Dit is geen geldig ticket";
					break;
				case EAccessResult.Locked:
					ViewModel.State = "Geblokkeerd";
					ViewModel.Message = "Dit ticket is geblokkeerd.\n" + result.message;
					break;
				case EAccessResult.NoAccess:
					ViewModel.State = "Geen toegang";
					ViewModel.Message = "Geen toegang op deze locatie";
					break;
				case EAccessResult.ServiceError:
					ViewModel.State = "Fout";
					ViewModel.Message = "Er gebeurde een fout bij valideren\n" + result.message;
					break;
				case EAccessResult.Unset:
					ViewModel.State = "???";
					ViewModel.Message = "Geen resultaat";
					break;
				case EAccessResult.WongEvent:
					ViewModel.State = "Niet hier";
					ViewModel.Message = "Dit ticket is voor een ander evenement";
					break;
				case EAccessResult.WrongZone:
					ViewModel.State = "Zonevreemd";
					ViewModel.Message = "Persoon zit niet in de juiste zone.";
					break;
				case EAccessResult.Valid:
					ViewModel.State = "OK";
					// The conditional operator binds before the concatenation, so result.message
					// is appended only on entry scans; exit scans show the fixed text alone.
					ViewModel.Message = Controller.ExitScan ? "Tot later" : "Welkom\n" + result.message;
					break;
			}
			ViewModel.ResultSet = true;
			// The timer's first tick comes after one second and then repeats every second, so
			// Seconds goes from 5 to 0 in about five seconds before the page is popped.
			ViewModel.Seconds = 5;
			timeout = new Timer((args) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// A tick already queued before another path disposed the timer returns here,
					// so it cannot decrement or pop a second time.
					if (timeout == null)
						return;
					ViewModel.Seconds--;
					if (ViewModel.Seconds <= 0)
					{
						timeout?.Dispose();
						timeout = null;
						Navigation.PopModalAsync();
					}
				});
			}, new object(), 1000, 1000);
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				ViewModel.CheckInProgress = true;
				// When AnalyzeCode fails, it has already called SetResult, so no service call is
				// made.
				if (AnalyzeCode(ViewModel.Code))
					SetResult(await Controller.ScanCode(codeToSend, Controller.ExitScan));
			}
			catch (Exception ex)
			{
				// Exceptions, including a null code reaching AnalyzeCode, land here. No countdown
				// is started, so the page stays until the user leaves it.
				ViewModel.Message = "Er heeft zich een fout voorgedaan. " + ex.Message;
				ViewModel.CheckInProgress = false;
				Device.BeginInvokeOnMainThread(() =>
				{ 
					MessageLabel.TextColor = Color.Red;
					ScanKnop.Text = "Terug";
				});
				ViewModel.ResultSet = true;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Stops the countdown so it cannot pop another page after this one is gone.
			timeout?.Dispose();
			timeout = null;
			return base.OnBackButtonPressed();
		}

		async void ReturnToScanning(object sender, EventArgs e)
		{
			// Stops the countdown before closing, so a pending tick cannot pop the page a second
			// time.
			timeout?.Dispose();
			timeout = null;
			await Navigation.PopModalAsync(false);
		}
	}
}
