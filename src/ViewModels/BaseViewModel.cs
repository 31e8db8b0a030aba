/*
 * Provides change notification for view models. SetProperty stores a value and raises
 * PropertyChanged only when it differs under the default equality comparer, taking the property
 * name from the caller's member name.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace zendavio.time.ViewModels;

public class BaseViewModel : INotifyPropertyChanged
{
	bool isBusy;
    public bool IsBusy
	{
		get { return isBusy; }
		set { SetProperty(ref isBusy, value); }
	}


    string title = string.Empty;
    public string Title
	{
		get { return title; }
		set { SetProperty(ref title, value); }
	}

    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
    {
        // Equal values return false without raising an event; otherwise onChanged runs before
        // PropertyChanged.
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new(propertyName));
    #endregion
}
