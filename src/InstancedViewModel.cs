/*
 * A view model that is not a component, exposing one bindable loading flag and raising
 * property-change notifications so bound interface elements refresh.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using UnityEngine;
using UnityWeld.Binding;

public class InstancedViewModel : INotifyPropertyChanged
{
    private bool m_isLoading = false;

    /// <summary>
    /// The setter notifies on every assignment, even when the value is unchanged.
    /// </summary>
    [Binding]
    public bool isLoading
        { get { return m_isLoading; } set { m_isLoading = value; OnPropertyChanged(nameof(isLoading)); } }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string _propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_propertyName));
    }
}
