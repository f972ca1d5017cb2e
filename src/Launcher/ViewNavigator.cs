using System;

namespace Launcher
{
    /// <summary>
    /// Switches the page that ContentPanelView shows.
    /// </summary>
    public interface IViewNavigator
    {
        ViewModelBase CurrentView { get; }

        void NavigateTo<T>() where T : ViewModelBase;
    }

    /// <summary>
    /// Resolves each page view model through the Func registered in LauncherApplication, so a
    /// singleton page keeps its state between visits.
    /// </summary>
    public sealed class ViewNavigator : NotifyingObject, IViewNavigator
    {
        private readonly Func<Type, ViewModelBase> viewModelFactory;

        private ViewModelBase currentView;

        public ViewNavigator(Func<Type, ViewModelBase> viewModelFactory)
        {
            this.viewModelFactory = viewModelFactory;
        }

        public ViewModelBase CurrentView
        {
            get => currentView;
            private set
            {
                currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        public void NavigateTo<T>() where T : ViewModelBase
        {
            CurrentView = viewModelFactory(typeof(T));
        }
    }
}
