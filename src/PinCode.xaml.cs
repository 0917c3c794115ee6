/*
 * Runs a modal page that checks a scanned checkpoint code and then registers that checkpoint with
 * a pincode through the StateController. The constructor parses the code with AnalyzeCode; if
 * parsing fails, it hides the entry, the validate button and the loading indicator, leaving only
 * cancel and an error text. Each text change stores the pincode, which ValidateCode sends with the
 * parsed checkpoint id. On success the modal closes; otherwise an error is shown and the form
 * resets for another try.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCode : ContentPage
    {
        private StateController controller;
        private string checkpointId;
        private string pincode;

        public PinCode(StateController controller, string checkpoint)
        {
            InitializeComponent();
            this.controller = controller;
            // AnalyzeCode contains no await, so its task is already complete and reading Result
            // does not block.
            var success = AnalyzeCode(checkpoint);
            if (!success.Result)
            {
                btnCancel.IsVisible = true;
                LoadingIndicator.IsVisible = false;
                btnValidate.IsVisible = false;
                codeEntry.IsVisible = false;
            }
        }

        private async System.Threading.Tasks.Task<bool> AnalyzeCode(string code)
        {
            // Codes shorter than 24 characters are rejected before the prefix check, so
            // Substring(0, 4) never runs past the end.
            if (code.Length >= 24)
            {
                if (code.Substring(0, 4) != "CP:=")
                {
                    //no right barcode
                    ErrorText.Text = "Geen checkpoint code";
                    ErrorText.IsVisible = true;
                    return false;

                }
                // The id is everything after the four-character prefix, so a 24-character code
                // yields a 20-character id.
                checkpointId = code.Substring(4, code.Length - 4);
                return true;
            } else
            {
                ErrorText.Text = "Foute barcode";
                ErrorText.IsVisible = true;
                return false;

            }
        }




        private async void PinCodeChanged(object sender, EventArgs e)
        {
            var text = ((Entry)sender).Text;
            if (!string.IsNullOrEmpty(text))
            {
                btnValidate.IsEnabled = true;
            }
            else
            {
                btnValidate.IsEnabled = false;
            }
            // Stores the latest text even when it is empty; the validate button is enabled only
            // for non-empty text.
            pincode = text;
        }

        private async void PinCodeInserted(object sender, EventArgs e)
        {
            // Inserting a pincode goes through the same validation as the validate button.
            ValidateCode(sender, e);
        }

        private async void cancelValidation(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void ValidateCode(object sender, EventArgs e)
        {
            // Hides both buttons while the service call runs, so no second validation or cancel
            // can start.
            LoadingIndicator.IsVisible = true;
            btnValidate.IsVisible = false;
            btnCancel.IsVisible = false;
            try
            {
                // A false result means the checkpoint refused the registration, which is different
                // from a connection failure.
                var isNewCheckpoint = await controller.SetCheckPoint(checkpointId, pincode);
                if (isNewCheckpoint)
                {
                    await Navigation.PopModalAsync();
                } else
                {
                    ErrorText.Text = "Aanmelden bij het checkpoint is niet gelukt. Controleer de pincode of probeer een ander checkpoint.";
                    ErrorText.IsVisible = true;
                }
            }
            catch (ServiceException ex)
            {
                ErrorText.Text = "Probleem bij het verbinden met de service. \n"+ ex.Message + "\nCode: "+ex.Code;
                ErrorText.IsVisible = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("PelriRia", "Er heeft zich een onverwachte fout voorgedaan. Gelieve opnieuw te proberen.", "OK");
            }
            // Runs after every outcome and clears the entry, so the validate button stays disabled
            // until a new pincode is typed.
            btnCancel.IsVisible = true;
            LoadingIndicator.IsVisible = false;
            btnValidate.IsVisible = true;
            codeEntry.Text = "";
            btnValidate.IsEnabled = false;

        }
    }
}
