/*
 * Scans for Bluetooth LE devices, lists them, and connects to the one the user picks. Scanning
 * starts each time the page appears and lasts until the adapter's scan timeout, after which the
 * collected list is bound and shown. Picking a device runs a blocking connect, service lookup and
 * characteristic lookup on a worker thread and then reports to ConnectCallback, which opens the
 * input dialog or shows the error. AuthInput ties the dialog to the next OnAppearing, and the
 * current cancellation source is shared with the Cancel button.
 */
using System.Collections.ObjectModel;
using Lang = DalriRio.Resources.Lang;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;

namespace DalriRio;
public partial class MainPage : ContentPage
{
	public ObservableCollection<BTDevice> btList { get; set; }
	private bool AuthInput = false; //wait input from inputDialog
	private CancellationTokenSource cancellationTokenSource;
	public MainPage()
	{
		try
		{
			InitializeComponent();
			btList = new ObservableCollection<BTDevice>();

			bluetooth_devices._BluetoothLe = CrossBluetoothLE.Current;
			bluetooth_devices._adapter = bluetooth_devices._BluetoothLe.Adapter;
			// Scan length is in milliseconds, so ScanTimeoutElapsed fires five seconds after a
			// scan starts and ends the waiting state.
			bluetooth_devices._adapter.ScanTimeout = 5000;

			bluetooth_devices._adapter.DeviceDiscovered += BLE_DeviceDiscovered;
			bluetooth_devices._adapter.ScanTimeoutElapsed += BLE_ScanTimeoutElapsed;
		}
		catch (Exception ex)
		{
			DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
		}
	}
	protected async override void OnAppearing()
	{
        try
        {
            base.OnAppearing();
            // ConnectCallback sets this flag just before opening the input dialog, so the next
            // appearance is the return from that dialog. The flag is cleared so this branch runs
            // once, and Settings opens only if bluetooth_devices.Auth is true by then.
            if (AuthInput)
            {
                AuthInput = false;
                if (bluetooth_devices.Auth)
                {
                    await Navigation.PushModalAsync(new SettingsPage());
                    return;
                }
            }
            try
            {
                vsList.IsVisible = false;
                btnRefresh.IsVisible = false;
                grid_ai.IsVisible = true;
                btnCancel.IsVisible = false;
                aiWait.IsRunning = true;
                // A device held from an earlier connection is disconnected and forgotten before a
                // new scan.
                if (bluetooth_devices.device != null)
                {
                    await bluetooth_devices._adapter.DisconnectDeviceAsync(bluetooth_devices.device);
                    bluetooth_devices.device = null;
                }
                btnRefresh_Clicked(null, null);
            }
            catch (Exception ex)
            {
                BLE_ScanTimeoutElapsed(null, null);
                await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
            }
        }
        catch (Exception ex)
        {
			await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
        }
    }

	private void BLE_DeviceDiscovered(object sender, DeviceEventArgs e)
	{

		try
		{
			btList.Add(new BTDevice(e.Device));
		}
		catch (Exception ex)
		{
			Console.WriteLine("DeviceDiscovered = " + ex.Message);
		}
	}
	private void BLE_ScanTimeoutElapsed(object sender, EventArgs e)
	{
		try
		{
			vsList.IsVisible = true;
			// Binding to this page only when the scan ends makes the list pick up the btList
			// collection that btnRefresh_Clicked replaced.
			BindingContext = this;
			btnRefresh.IsVisible = true;
			grid_ai.IsVisible = false;
			aiWait.IsRunning = false;
		}
		catch (Exception ex)
		{
			DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
		}

	}

	private async void btnRefresh_Clicked(object sender, EventArgs e)
	{
        try
        {
			// A new collection is made for each scan and the binding is cleared, so nothing shows
			// until the timeout rebinds the page.
			btList = new ObservableCollection<BTDevice>();
			BindingContext = null;
			btnRefresh.IsVisible = false;
			grid_ai.IsVisible = true;
			btnCancel.IsVisible = false;
			aiWait.IsRunning = true;
			await bluetooth_devices._adapter.StartScanningForDevicesAsync();
		}
        catch (Exception ex)
        {
			// A scan that fails never times out, so the list and Refresh are shown here.
			BLE_ScanTimeoutElapsed(null, null);
			await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
        }
    }

	private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		try
		{
            lblWait.Text = Lang.AppResource.Connecting;
            vsList.IsVisible = false;
			grid_ai.IsVisible = true;
			btnCancel.IsVisible = true;
			aiWait.IsRunning = true;
			// The connection is not awaited and runs on a worker thread, because bluetoothConnect
			// blocks on each Bluetooth call with Result.
			Task.Run(() => bluetoothConnect(e.SelectedItemIndex));
        }
		catch (Exception ex)
		{
			await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
		}
	}
	private async void ConnectCallback(Exception exception = null)
	{
		try
		{
            // Rethrowing sends a passed-in failure through the same error handling and finally
            // block as a failure raised here.
            if (exception != null) throw exception;
			
            InputDialogPage inputDialog = new InputDialogPage();
            // The flag is set before the dialog opens so that OnAppearing can recognise the return
            // from it.
            AuthInput = true;
            bluetooth_devices.Auth = false;
            // This method is called from the worker thread, so page changes are posted to the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushModalAsync(inputDialog);
            });
            return;

        }
        catch (Exception ex)
        {
            //error 
            try
            {
				// Failures while disconnecting are swallowed so that the alert below is still
				// shown.
				if(bluetooth_devices.device.State == DeviceState.Connected || bluetooth_devices.device.State == DeviceState.Connecting)
                    await bluetooth_devices._adapter.DisconnectDeviceAsync(bluetooth_devices.device);
            }
            catch { }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A user cancel arrives with the Cancel text as its message and is shown without
                // the Error title.
                string title = (ex.Message == Lang.AppResource.Cancel) ? "" : Lang.AppResource.Error;
                DisplayAlert(title, ex.Message, "OK");
            });
        }
        finally
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                lblWait.Text = Lang.AppResource.Searching;
                vsList.IsVisible = true;
                grid_ai.IsVisible = false;
                btnCancel.IsVisible = false;
                aiWait.IsRunning = false;
            });
        }
    }
	private void bluetoothConnect(int idx)
	{
		try
		{
			// The selection index points into btList, which holds the devices from the last
			// completed scan.
			bluetooth_devices.device = btList[idx].Device;

			cancellationTokenSource = new CancellationTokenSource();
			bluetooth_devices.device = bluetooth_devices._adapter.ConnectToKnownDeviceAsync(bluetooth_devices.device.Id, default(ConnectParameters), cancellationTokenSource.Token).Result;
			// The connect call can return without a connection, so the state of the device it
			// returns is checked after it.
			if (bluetooth_devices.device.State == DeviceState.Disconnected) throw new Exception(Lang.AppResource.ConnectErr);

			cancellationTokenSource.Token.ThrowIfCancellationRequested();

			// A fresh source covers the service lookup; the Cancel button cancels whichever source
			// is current.
			cancellationTokenSource = new CancellationTokenSource();
			//get service
            bluetooth_devices.service = bluetooth_devices.device.GetServiceAsync(Guid.Parse(bluetooth_devices.guid_service), cancellationTokenSource.Token).Result;
		    cancellationTokenSource.Token.ThrowIfCancellationRequested();

			//get characteristic 
			Task.Run(() =>
			{
				// Both characteristic lookups run in another task that is waited on, so they
				// finish before ConnectCallback runs.
				bluetooth_devices.BTreader = bluetooth_devices.service.GetCharacteristicAsync(Guid.Parse(bluetooth_devices.guid_reader)).Result;
                bluetooth_devices.BTwriter = bluetooth_devices.service.GetCharacteristicAsync(Guid.Parse(bluetooth_devices.guid_writer)).Result;
            }).Wait();

            ConnectCallback();
        }
        catch (Exception ex)
        {
            // Cancellation surfaces as some other exception from Wait, so it is turned into the
            // Cancel message that ConnectCallback recognises.
            if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested) ex = new Exception(Lang.AppResource.Cancel);
			ConnectCallback(ex);
        }
    }

  
    private async void btnCancel_Clicked(object sender, EventArgs e)
    {
        try
        {
            // With no connection started yet the source is null and the click does nothing.
            if (cancellationTokenSource != null) cancellationTokenSource.Cancel();
		}
        catch (Exception ex)
        {
          await DisplayAlert(Lang.AppResource.Error, ex.Message, "OK");
        }
    }
}
