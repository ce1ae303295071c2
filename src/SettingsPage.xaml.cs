using System.Text.Json;
using Lang = DalriRio.Resources.Lang;

namespace DalriRio;

public partial class SettingsPage : ContentPage
{
    /// <summary>
    /// Each setting's entry with the value the camera last gave, so Save sends only the fields
    /// whose text was changed, in the JSON kind the camera gave them.
    /// </summary>
    private readonly Dictionary<string, (Entry entry, JsonElement value)> rows = new();

    public SettingsPage()
    {
        try
        {
            InitializeComponent();
            Title = bluetooth_devices.device.Name;
        }
        catch (Exception ex) { DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            await LoadSettings();
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    /// <summary>
    /// Asks the camera for its settings and shows each field but the result as a key and its value.
    /// </summary>
    private async Task LoadSettings()
    {
        var dict = await bluetooth_devices.Query(new Dictionary<string, object> { { bd_const.KEY_METHOD, bd_const.MT_GET } });
        if (!IsOk(dict)) throw new Exception(Lang.AppResource.QueryErr);
        rows.Clear();
        vsSettings.Children.Clear();
        foreach (var (key, value) in dict!)
        {
            if (key == bd_const.KEY_RESULT) continue;
            var element = (JsonElement)value;
            var entry = new Entry { Text = ShowText(element) };
            rows[key] = (entry, element);
            vsSettings.Children.Add(new Label { Text = key });
            vsSettings.Children.Add(entry);
        }
    }

    private async void btnSave_Clicked(object sender, EventArgs e)
    {
        try
        {
            var dict = new Dictionary<string, object> { { bd_const.KEY_METHOD, bd_const.MT_SET } };
            foreach (var (key, row) in rows)
            {
                if (row.entry.Text == ShowText(row.value)) continue;
                // A string stays a string; any other value is read back from its JSON text.
                dict[key] = row.value.ValueKind == JsonValueKind.String ? row.entry.Text : JsonSerializer.Deserialize<JsonElement>(row.entry.Text);
            }
            var res = await bluetooth_devices.Query(dict);
            if (!IsOk(res)) throw new Exception(Lang.AppResource.QueryErr);
            await LoadSettings();
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    private async void btnLive_Clicked(object sender, EventArgs e)
    {
        try
        {
            bluetooth_devices.CamIP = "http://" + ShowText(rows[bd_const.KEY_IP].value);
            await Navigation.PushModalAsync(new ImagePage());
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    private async void btnBack_Clicked(object sender, EventArgs e)
    {
        try
        {
            // MainPage appears again, drops the connection and rescans.
            await Navigation.PopModalAsync();
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    /// <summary>A JSON string shows its text, any other value its JSON text.</summary>
    private static string ShowText(JsonElement value) =>
        value.ValueKind == JsonValueKind.String ? value.GetString()! : value.GetRawText();

    private static bool IsOk(Dictionary<string, object>? dict) =>
        dict != null && dict.ContainsKey(bd_const.KEY_RESULT) && dict[bd_const.KEY_RESULT].ToString() == bd_const.RSP_OK;
}
