/*
 * Shows the address held in bluetooth_devices.CamIP in a web view and closes itself as a modal
 * page on Back, reporting any error in an alert.
 */
using Lang = DalriRio.Resources.Lang;

namespace DalriRio;

public partial class ImagePage : ContentPage
{
    public ImagePage()
	{
		InitializeComponent();
	}
    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            // Read on every appearance, so the view follows CamIP's current value.
            wvCamera.Source = bluetooth_devices.CamIP;
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }

    private async void btnBack_Clicked(object sender, EventArgs e)
    {
        try
        {            
            await Navigation.PopModalAsync();
        }
        catch (Exception ex) { await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK"); }
    }
}
