/*
 * Ties a view model to a model resolved from the container. The model's property changes are
 * re-raised on the view model, and the model is paused and resumed as the page navigates and as
 * the app sleeps and resumes. The model is resumed and the lifecycle subscription made in the
 * constructor. Navigating away pauses the model and unsubscribes, and only back navigation resumes
 * it and subscribes again.
 */
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Navigation;
using Lantedor.Mobile.Core.Services.Commands;
using System.ComponentModel;
using System.Diagnostics;

namespace Lantedor.Mobile.Core.Mvvm;

public abstract class ViewModelBase<TModel> : ViewModelBase
    where TModel : IModel
{
    private AppLifeCycleEvent? _appLifeCycleEvent;

    protected TModel Model { get; private set; }

    public ViewModelBase(AppLifeCycleEvent appLifeCycleEvent, ICommandBuilder commandBuilder)
        : base(commandBuilder)
    {
        _appLifeCycleEvent = appLifeCycleEvent;
        // Resolved during construction, so InstanceResolver must already be set up when a derived
        // view model is created.
        Model = this.GetModel<TModel>();

        if (Model is not null)
            Model.PropertyChanged += OnModelPropertyChanged;
        Model?.Resume();

        // This is the only subscription made for the first visit, because OnNavigatedTo
        // resubscribes only on back navigation.
        _appLifeCycleEvent.Subscribe(OnAppLifeCycleEvent);
    }

    public override async Task OnNavigatedFrom()
    {
        // The model is paused before the base navigation logic runs.
        Model?.Pause();
        _appLifeCycleEvent?.Unsubscribe();

        await base.OnNavigatedFrom();
    }

    public override async Task OnNavigatedTo(NavigationParameters parameters)
    {
        // Forward navigation to an already-built view model is left paused; only back navigation
        // restores it.
        if (parameters.IsNavigatingBack)
        {
            Model?.Resume();
            _appLifeCycleEvent?.Subscribe(OnAppLifeCycleEvent);
        }

        await base.OnNavigatedTo(parameters);
    }

    /// <summary>
    /// The handler is removed before the model is disposed. The field is nulled, so later
    /// navigation calls skip the model through the null-conditional operators.
    /// </summary>
    protected override void Destroy(bool destroying)
    {
        if(destroying)
        {
            if (Model is not null)
                Model.PropertyChanged -= OnModelPropertyChanged;
            Model?.Dispose();
            Model = default!;

            _appLifeCycleEvent?.Unsubscribe();
            _appLifeCycleEvent = null;
        }

        base.Destroy(destroying);
    }

    protected virtual void OnModelPropertyChanged(string propertyName)
    {
    }

    protected virtual void OnSleep()
    {
        Model?.Pause();
    }

    protected virtual void OnResume()
    {
        Model?.Resume();
    }

    /// <summary>
    /// The model's property name is raised unchanged on the view model, so view bindings to a
    /// view-model property with the same name refresh. The virtual hook then runs.
    /// </summary>
    private void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        RaisePropertyChanged(args.PropertyName);
        OnModelPropertyChanged(args.PropertyName);
    }

    private void OnAppLifeCycleEvent(AppLifeCycleStep appLifeCycleStep)
    {
        // Lifecycle steps other than sleep and resume are ignored.
        switch (appLifeCycleStep)
        {
            case AppLifeCycleStep.OnResume:
                OnResume();
                break;
            case AppLifeCycleStep.OnSleep:
                OnSleep();
                break;
        }
    }

    private T GetModel<T>()
    {
        // The assertion only runs in debug builds.
        Debug.Assert(InstanceResolver.Current is not null, $"{nameof(InstanceResolver)} is not available");
        return InstanceResolver.Resolve<T>();
    }
}
