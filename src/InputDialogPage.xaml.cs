/*
 * Asks for a PIN and checks it with the connected camera. OK sends an auth request through
 * bluetooth_devices.Query, and only an "ok" reply stores the PIN and sets the shared Auth flag.
 * The dialog then closes whether or not the check passed, after an alert on failure. While the
 * request runs, a busy grid replaces the form.
 */
using Lang = DalriRio.Resources.Lang;

namespace DalriRio;

public partial class InputDialogPage : ContentPage
{
    public InputDialogPage()
    {
        try
        {
            InitializeComponent();
            // Throws if no device is selected; the catch reports it instead of failing
            // construction.
            Title = bluetooth_devices.device.Name;
        }
        catch (Exception ex) { DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    /// <summary>
    /// OKボタン処理
    /// </summary>
    private async void btnOKClicked(object sender, EventArgs e)
    {
        try
        {
            grid_ai.IsVisible = true;
            slMain.IsVisible = false;
            var dict = await bluetooth_devices.Query(new Dictionary<string, object>
            {{ bd_const.KEY_METHOD,bd_const.MT_AUTH},{bd_const.KEY_PIN,InputEntry.Text} });
            // A null reply means the read failed or returned no JSON, and is treated as a rejected
            // PIN.
            if (dict != null && dict.ContainsKey(bd_const.KEY_RESULT) &&
                dict[bd_const.KEY_RESULT].ToString() == bd_const.RSP_OK)
            {
                bluetooth_devices.blePin= InputEntry.Text;
                bluetooth_devices.Auth = true;
            }
            if (!bluetooth_devices.Auth)
                await DisplayAlert(Lang.AppResource.Error, Lang.AppResource.AuthErr, "OK");
            await Navigation.PopModalAsync();
        }
        catch (Exception ex) {
            await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
        }
        finally
        {
            // Restores the form even when the query or closing throws.
            grid_ai.IsVisible = false;
            slMain.IsVisible = true;
        }
    }

    private async void btnCancelClicked(object? sender, EventArgs e)
    {
        try
        {
            await this.Navigation.PopModalAsync();
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }
}
