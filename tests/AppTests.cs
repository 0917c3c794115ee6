/*
 * Runs the app end to end. Each test brings up a service on a free port and points PT_SERVICE_URL
 * at it before a Phone starts the App. Shows polls the printed screen until every expected text
 * appears. Register walks through checkpoint scanning and the pin page, and ScanTicket waits for
 * the result page, so the tests read as user actions followed by what the screen must show.
 */
using Microsoft.AspNetCore.Builder;
using PelriRia;
using TicketingApi;
using Xunit;
using ZXing.Net.Mobile.Forms;

// Drives the app through the phone stand-in against the ticketing service stand-in, each test
// with a service of its own and a fresh settings folder (both are process-wide, so one at a time).
public class AppTests : IAsyncLifetime
{
    /// <summary>
    /// QR texts scanned as codes; the CP:= or PT:= prefix decides which kind the app takes them
    /// for, as the pin page test shows by getting "Geen checkpoint code" for a PT:= code.
    /// </summary>
    const string Hoofdingang = "CP:=6f1d2c9e-3b4a-4f7e-9a51-0c2d8e7b1a01";
    const string Backstage = "CP:=a83e5b70-91c2-4d6f-8e3a-5b7c9d0e1f02";
    const string AnPeeters = "PT:=ZF2026-0001-ANPEETERS";

    WebApplication service;
    Phone.Phone phone;

    public async Task InitializeAsync()
    {
        // On Linux .NET takes LocalApplicationData from XDG_DATA_HOME, so the settings file starts
        // empty in a new temp folder and no registration carries over from another test.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        // Port 0 lets the OS pick a free port; the real address is known only after StartAsync.
        service = Api.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await service.StartAsync();
        // Set after StartAsync, when Urls holds the bound port, and before the Phone creates the
        // App.
        Environment.SetEnvironmentVariable("PT_SERVICE_URL", service.Urls.First() + "/api/");
        phone = new Phone.Phone();
    }

    public async Task DisposeAsync()
    {
        phone.Dispose();
        await service.DisposeAsync();
    }

    /// <summary>Waits until the screen shows all the texts, and returns it.</summary>
    string Shows(params string[] texts)
    {
        var screen = "";
        // Polls every 50 ms for up to 20 s; the last screen is kept for the failure message.
        for (var deadline = DateTime.Now.AddSeconds(20); DateTime.Now < deadline; Thread.Sleep(50))
        {
            screen = phone.Screen();
            // Plain substring checks, so a text ending in a newline, such as "button: Start met
            // scannen\n", rules out the same button marked " (disabled)".
            if (texts.All(screen.Contains))
                return screen;
        }
        throw new Xunit.Sdk.XunitException($"expected {string.Join(", ", texts)} on:\n{screen}");
    }

    void Register(string checkpoint, string pin)
    {
        Shows("[MainPage");
        phone.Tap("Scan Checkpoint code");
        Shows("[ScanCheckpoint");
        phone.Scan(checkpoint);
        Shows("[PinCode");
        phone.Type(pin);
        phone.Tap("Valideer");
        // The trailing newline makes this wait for the scanning button to be enabled, not just
        // shown.
        Shows("[MainPage", "Zomerfeest 2026", "button: Start met scannen\n");
    }

    string ScanTicket(string code)
    {
        phone.Scan(code);
        // Waits for the result page together with its OK button, so the verdict labels are in
        // place.
        return Shows("[ScanResult", "button: OK");
    }

    [Fact]
    public async Task OpenApp_WithNoCheckpointHidesDetails_AfterRegistrationLogsInByItself_AndStopsLoadingWhenTheServiceIsDown()
    {
        // Lets the first load settle before checking that no event details are shown.
        phone.WaitQuiet();
        var screen = Shows("[MainPage", "button: Start met scannen (disabled)");
        Assert.DoesNotContain("Evenement", screen);
        Register(Hoofdingang, "1234");

        phone.Dispose();
        // A new Phone builds a new App over the same settings folder, so the saved registration
        // brings the checkpoint details back without the pin page.
        phone = new Phone.Phone();
        Shows("[MainPage", "label: Zomerfeest 2026", "label: Hoofdingang", "label: Festivalterrein",
            "switch: off\n", "button: Start met scannen\n");

        // With the service stopped, the freshly started app must stop its spinner instead of
        // loading forever.
        await service.StopAsync();
        phone.Dispose();
        phone = new Phone.Phone();
        phone.WaitQuiet();
        Assert.DoesNotContain("spinner", Shows("[MainPage", "label: Evenement"));
    }

    [Fact]
    public void Register_ShowsTheCheckpoint_AndEnablesScanning_ExitOnlyWhereAllowed()
    {
        Register(Backstage, "5678");
        // The exit switch stays disabled for this checkpoint.
        Shows("label: Backstage", "label: Controleer zone \n  label: Ja", "switch: off (disabled)");
    }

    [Fact]
    public void ScanIn_ValidIsGreenWithTheHolder_OkReturnsToScanning_AndTheSameTicketIsAlreadyIn()
    {
        Register(Hoofdingang, "1234");
        phone.Tap("Start met scannen");
        Shows("[ScanCode");
        Assert.Contains("[ScanResult, LightGreen]\n  label: OK\n  label: Welkom\n    An Peeters", ScanTicket(AnPeeters));
        phone.Tap("OK");
        Shows("[ScanCode");
        // In the service, the first valid scan moved the ticket into this checkpoint's zone, so
        // scanning it again is refused as already in.
        Assert.Contains("[ScanResult, Red]\n  label: Reeds binnen", ScanTicket(AnPeeters));

        phone.Tap("OK");
        Shows("[ScanCode");
        // The scanner view is fetched before leaving, since it is no longer on the top page after
        // Up.
        var camera = phone.Find<ZXingScannerView>();
        phone.Up();
        Shows("[MainPage");
        Assert.False(camera.IsScanning);
    }

    [Fact]
    public void ScanOut_TheSwitchScansExits_AndAValidExitSaysTotLater()
    {
        Register(Hoofdingang, "1234");
        phone.Tap("Start met scannen");
        Shows("[ScanCode");
        ScanTicket(AnPeeters);
        phone.Tap("OK");
        Shows("[ScanCode");
        // Back returns to MainPage, where the switch is flipped to scan exits.
        phone.Back();
        Shows("[MainPage");
        phone.Switch();
        phone.Tap("Start met scannen");
        Shows("[ScanCode", "UITGAAND SCANNEN");
        // The exit is valid because the earlier scan left the ticket in this checkpoint's entry
        // zone, which Decide requires before an exit.
        Assert.Contains("[ScanResult, LightGreen]\n  label: OK\n  label: Tot later", ScanTicket(AnPeeters));
    }

    [Fact]
    public void Torch_TheBulbSwitchesTheTorch()
    {
        phone.Tap("Scan Checkpoint code");
        Shows("[ScanCheckpoint", "image: off.png");
        // Tapping by image file name fires the bulb image's tap gesture.
        phone.Tap("off.png");
        Shows("image: on.png");
        Assert.True(phone.Find<ZXingScannerView>().IsTorchOn);
        phone.Tap("on.png");
        Shows("image: off.png");
        Assert.False(phone.Find<ZXingScannerView>().IsTorchOn);
    }

    [Fact]
    public async Task PinPage_RefusesBadCodes_EmptyAndWrongPins_AndTellsWhenTheServiceIsDown()
    {
        // A too-short checkpoint code and a ticket code each land on the pin page with an error
        // and no Valideer button.
        foreach (var (code, error) in new[] { ("CP:=short", "Foute barcode"), (AnPeeters, "Geen checkpoint code") })
        {
            phone.Tap("Scan Checkpoint code");
            Shows("[ScanCheckpoint");
            phone.Scan(code);
            var screen = Shows("[PinCode", "label: " + error);
            Assert.DoesNotContain("Valideer", screen);
            phone.Tap("Annuleren");
            Shows("[MainPage");
        }
        phone.Tap("Scan Checkpoint code");
        Shows("[ScanCheckpoint");
        phone.Scan(Hoofdingang);
        Shows("[PinCode", "button: Valideer (disabled)");
        phone.Type("9999");
        // Enter submits the pin through the entry's Completed event instead of the button.
        phone.Enter();
        Shows("Aanmelden bij het checkpoint is niet gelukt", "button: Valideer (disabled)");

        // With the service stopped, validating shows the connection error with code -5.
        await service.StopAsync();
        phone.Type("1234");
        phone.Tap("Valideer");
        Shows("[PinCode", "Probleem bij het verbinden met de service", "Code: -5");
    }

    [Fact]
    public async Task MalformedTicketCodes_AreInvalid_WithoutAskingTheService()
    {
        Register(Hoofdingang, "1234");
        phone.Tap("Start met scannen");
        // The service is stopped so that these verdicts can only come from the app's own check of
        // the code format.
        await service.StopAsync();
        foreach (var code in new[] { "PT:=short", "XX:=ZF2026-0001-ANPEETERS" })
        {
            Shows("[ScanCode");
            Assert.Contains("[ScanResult, Red]\n  label: Ongeldig\n  label: Dit is geen geldig ticket", ScanTicket(code));
            phone.Tap("OK");
        }
    }

    [Fact]
    public void Verdicts_ShowTheirStateAndMessage()
    {
        Register(Backstage, "5678");
        phone.Tap("Start met scannen");
        foreach (var (code, verdict) in new[]
        {
            (AnPeeters, "Zonevreemd"),
            ("PT:=ZF2026-0002-BRAMJANSSENS", "Geen toegang"),
            ("PT:=ZF2026-0004-DIRKCLAES", "Geblokkeerd\n  label: Dit ticket is geblokkeerd.\n    Gemeld als verloren"),
            ("PT:=WB2026-0001-ELSWOUTERS", "Niet hier"),
            ("PT:=ZF2026-9999-NIEMANDHIER", "Ongeldig"),
        })
        {
            Shows("[ScanCode");
            // Every refused verdict shows on a red result page whose first label names it.
            Assert.Contains("[ScanResult, Red]\n  label: " + verdict, ScanTicket(code));
            phone.Tap("OK");
        }
    }

    [Fact]
    public void AnotherLoginOfTheDevice_EndsTheSession_ShowsFout_AndTheNextScanLogsInAgain()
    {
        Register(Hoofdingang, "1234");
        phone.Tap("Start met scannen");
        Shows("[ScanCode");
        // A second StateController in this process reads the same settings; when its call logs the
        // device in again, the service drops the device's older token, so the phone's next scan is
        // refused.
        Assert.True(new StateController().GetData().Result);

        Assert.Contains("[ScanResult, Red]\n  label: Fout", ScanTicket(AnPeeters));
        phone.Tap("OK");
        Shows("[ScanCode");
        // The scan after the Fout page succeeds, since the app has logged in again.
        Assert.Contains("label: Welkom\n    An Peeters", ScanTicket(AnPeeters));
    }
}
