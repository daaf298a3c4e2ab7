using System;
using System.ComponentModel;

namespace Lantedor.Mobile.Core.Mvvm;

/// <summary>
/// Represents minimum set of property common to ViewModels.
/// </summary>
public interface IModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Raises the PropertyChanged event for all properties.
    /// </summary>
    void RaiseAllProperties();

	/// <summary>
	/// Pauses this instance.
	/// </summary>
	void Pause();

	/// <summary>
	/// Resumes this instance.
	/// </summary>
	void Resume();

}
