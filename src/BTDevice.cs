/*
 * Wraps a Plugin.BLE device so it can be shown in a bound list, taking its name from the device
 * and raising PropertyChanged for bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace DalriRio;
public class BTDevice : INotifyPropertyChanged
{
    IDevice device;
    /// <summary>
    /// Reading Name always goes to the wrapped device; assigning it stores nothing and only raises
    /// PropertyChanged for Name.
    /// </summary>
    public string Name { get => device.Name; set => OnPropertyChanged("Name"); }

    public IDevice Device { get => device; set => device = value; }
    public BTDevice(IDevice _device)
    {
        device = _device;
    }

    #region PropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

}
