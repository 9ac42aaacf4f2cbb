/*
 * Reusable INotifyPropertyChanged base. It offers three ways to raise PropertyChanged: by one
 * name, by forwarding another sender's event, or by a list of names.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AbpiMdApp;

public class PropertyChangedTemplate : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// Keeps the original sender, so a view model can relay a child object's notifications
    /// unchanged.
    /// </summary>
    public void NotifyPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        PropertyChanged?.Invoke(sender, args);
    }

    public void NotifyPropertyChanged(IEnumerable<string> properties)
    {
        // Raises one event per name, in the order given.
        foreach (var property in properties) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
