/*
 * Drives the app through one shared headless phone, checking what each job's user sees. No test
 * relies on the order the tests run in: each one starts with Home or OpenSettings, which bring the
 * app back from wherever the last test left it. WaitFor moves time forward by pumping the phone's
 * main loop until the screen shows the state a step needs. CameraHolds asks the connected camera
 * directly, so a test can check what a Save really stored.
 */
using System.Text.Json;
using DalriRio;
using Host;
using Plugin.BLE.Abstractions;
using Xunit;
using Lang = DalriRio.Resources.Lang.AppResource;

// The app's state is static, as on a phone: one app for the run, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Each job driven as its user does, through the headless phone, on devices.json.</summary>
public class AppTests
{
    /// <summary>
    /// Started once, from the static initializer, and shared by every test.
    /// </summary>
    static readonly Phone phone = Start();

    static Phone Start()
    {
        var started = new Phone();
        started.Start();
        return started;
    }

    static string Screen => phone.Screen();
    static bool Listed() => phone.TopPage is MainPage && phone.Alert == null && Screen.Contains($"[{Lang.Refresh}]");

    static bool WaitFor(Func<bool> done, double seconds = 10)
    {
        // Checks first and pumps afterwards, so a condition that already holds costs no time; it
        // returns false only once the deadline has passed and the check still fails.
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !done(); phone.RunFor(0.1))
            if (DateTime.UtcNow > end) return false;
        return true;
    }

    /// <summary>Back to the scanned list, from wherever the last test left the app.</summary>
    static void Home()
    {
        // Answer comes first because the phone ignores every tap while an alert is open. The loop
        // stops once no alert, Back button or open pin dialog is left.
        while (phone.Answer() || phone.Tap(Lang.Back) || phone.TopPage is InputDialogPage && phone.Tap(Lang.Cancel)) { }
        Assert.True(WaitFor(Listed, 15), Screen);
    }

    static void OpenSettings(string pin = "1234")
    {
        Home();
        // Picks the first listed camera and types the pin into the dialog's only entry.
        Assert.True(phone.Pick(1));
        Assert.True(WaitFor(() => phone.TopPage is InputDialogPage), Screen);
        phone.Type(1, pin);
        phone.Tap("OK");
        // Either the settings are shown with the camera size field, or a wrong pin has raised an
        // alert.
        Assert.True(WaitFor(() => phone.TopPage is SettingsPage && Screen.Contains(bd_const.KEY_CAM_SZ) || phone.Alert != null), Screen);
    }

    static JsonElement CameraHolds(string key) =>
        (JsonElement)Task.Run(() => bluetooth_devices.Query(new() { { bd_const.KEY_METHOD, bd_const.MT_GET } })).Result![key];

    [Fact]
    public void ScanListsEachCameraAndRefreshScansAgain()
    {
        Home();
        var listed = Screen;
        Assert.EndsWith($"[{Lang.Refresh}]\n1. EMCam-Entrance\n2. EMCam-Garage\n3. EMCam-Yard\n", listed);
        Assert.True(phone.Tap(Lang.Refresh));
        // Refresh empties the list and shows the searching text at once, before any scan result
        // arrives.
        Assert.Contains(Lang.Searching, Screen);
        Assert.DoesNotContain("EMCam-", Screen);
        Assert.True(WaitFor(Listed), Screen);
        Assert.Equal(listed, Screen);

        // A scan that fails to start shows why, and Refresh scans again.
        Environment.SetEnvironmentVariable("BLE_OFF", "1");
        try
        {
            phone.Tap(Lang.Refresh);
            Assert.True(WaitFor(() => phone.Alert != null), Screen);
            Assert.Equal((Lang.Error, "Bluetooth is off."), (phone.Alert!.Title, phone.Alert.Message));
        }
        finally { Environment.SetEnvironmentVariable("BLE_OFF", null); }
        // The alert stays open after the finally block, so it has to be answered before Refresh
        // can be tapped.
        phone.Answer();
        Assert.True(phone.Tap(Lang.Refresh), Screen);
        Assert.True(WaitFor(Listed), Screen);
        Assert.Equal(listed, Screen);
    }

    [Fact]
    public void ConnectOpensThePinDialogOrAlertsWhyNot()
    {
        Home();
        phone.Pick(3);
        Assert.True(WaitFor(() => phone.Alert != null), Screen);
        Assert.Equal((Lang.Error, Lang.ConnectErr), (phone.Alert!.Title, phone.Alert.Message));
        phone.Answer();
        Assert.True(Listed(), Screen);

        phone.Pick(2);
        // After half a second the second camera is still connecting, so Cancel arrives during the
        // connect and raises an alert with an empty title.
        phone.RunFor(0.5);
        Assert.True(phone.Tap(Lang.Cancel));
        Assert.True(WaitFor(() => phone.Alert != null), Screen);
        Assert.Equal(("", Lang.Cancel), (phone.Alert!.Title, phone.Alert.Message));
        phone.Answer();

        phone.Pick(1);
        Assert.True(WaitFor(() => phone.TopPage is InputDialogPage), Screen);
        Assert.Equal("EMCam-Entrance", phone.TopPage.Title);
        // Only a connect that succeeded opens the pin dialog.
        Assert.Equal(DeviceState.Connected, bluetooth_devices.device!.State);
    }

    [Fact]
    public void OnlyTheRightPinOpensTheSettings()
    {
        OpenSettings();
        Assert.IsType<SettingsPage>(phone.TopPage);

        // A success before must not carry over into the next attempt.
        OpenSettings("9999");
        Assert.Equal((Lang.Error, Lang.AuthErr), (phone.Alert!.Title, phone.Alert.Message));
        phone.Answer();
        Assert.IsType<MainPage>(phone.TopPage);
        Assert.Contains(Lang.Searching, Screen);

        Home();
        phone.Pick(1);
        Assert.True(WaitFor(() => phone.TopPage is InputDialogPage), Screen);
        phone.Tap(Lang.Cancel);
        Assert.True(WaitFor(Listed), Screen);
    }

    [Fact]
    public void SavedSettingsAreWhatTheCameraHoldsAfterwards()
    {
        OpenSettings();
        // Entries are counted in tree order, so the camera size value is the seventh entry.
        Assert.Contains($"{bd_const.KEY_CAM_SZ}\n<7: ", Screen);
        phone.Type(5, "home");
        phone.Type(7, "8");
        Assert.True(phone.Tap(Lang.Save));
        phone.RunFor(0.5);
        Assert.Null(phone.Alert);
        // The camera gave a number, so the typed text is parsed as JSON and stays a number.
        Assert.Equal(JsonValueKind.Number, CameraHolds(bd_const.KEY_CAM_SZ).ValueKind);
        Assert.Equal("8", CameraHolds(bd_const.KEY_CAM_SZ).GetRawText());
        Assert.Equal("home", CameraHolds(bd_const.KEY_WI_SSID).GetString());

        // Kept before Back, since a connect hands back a new device for each link.
        var camera = bluetooth_devices.device!;
        phone.Tap(Lang.Back);
        Assert.True(WaitFor(Listed), Screen);
        Assert.Equal(DeviceState.Disconnected, camera.State);
    }

    [Fact]
    public void ValueThatIsNotJsonAlertsAndIsNotSent()
    {
        OpenSettings();
        var before = CameraHolds(bd_const.KEY_CAM_SZ).GetRawText();
        // The text is not JSON, so Save throws before any query is sent.
        phone.Type(7, "eight");
        phone.Tap(Lang.Save);
        Assert.Equal(Lang.Error, phone.Alert?.Title);
        phone.Answer();
        Assert.Equal(before, CameraHolds(bd_const.KEY_CAM_SZ).GetRawText());
    }

    [Fact]
    public void LiveShowsTheCamerasAddress()
    {
        OpenSettings();
        Assert.True(phone.Tap(Lang.Live));
        Assert.IsType<ImagePage>(phone.TopPage);
        Assert.Contains("web: http://127.0.0.1\n", Screen);
        phone.Tap(Lang.Back);
        Assert.IsType<SettingsPage>(phone.TopPage);
    }
}
