/*
 * Shows one page at a time inside ContenteNavigation and tracks it as CurrentView, raising
 * PropertyChanged and ViewChanged when it changes. Every NavigateTo overload, and ReloadCurrent,
 * ends in NavigateTo(UserControl), which notifies an outgoing INavigationAware page, detaches it,
 * then installs the new one. The generic factory overload can keep one instance per page type so
 * that revisiting it reuses that instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Integrador.View.Control
{
    public partial class NavigationUserControl : UserControl, INotifyPropertyChanged
    {
        private UserControl _currentView;
        /// <summary>
        /// One page per generic type argument; entries are added only by the caching NavigateTo,
        /// and Clear does not empty it.
        /// </summary>
        private readonly Dictionary<Type, UserControl> _cache = new Dictionary<Type, UserControl>();

        public UserControl CurrentView
        {
            get => _currentView;
            private set
            {
                // Re-navigating to the same instance raises no PropertyChanged, though NavigateTo
                // still fires ViewChanged.
                if (ReferenceEquals(_currentView, value)) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        public event EventHandler<UserControl> ViewChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public NavigationUserControl()
        {
            InitializeComponent();
        }

        public void NavigateTo(UserControl page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));

            // Runs before the page is detached; it also runs when the same page is navigated to
            // again.
            if (CurrentView is INavigationAware aware)
                aware.OnNavigatedFrom();

            ClearCurrentView();

            CurrentView = page;
            ContenteNavigation.Content = CurrentView;

            ViewChanged?.Invoke(this, CurrentView);
        }

        public void NavigateTo<T>() where T : UserControl, new()
        {
            var page = new T();
            NavigateTo(page);
        }

        public void NavigateTo(Func<UserControl> factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            var page = factory();
            if (page == null) throw new InvalidOperationException("A factory de navegação retornou null.");

            NavigateTo(page);
        }

        public void NavigateTo<T>(
            Func<T> factory,
            bool cache = false,
            Action<T> onNavigated = null)
            where T : UserControl
        {
            UserControl page;

            // On a cache hit the factory is not called; with cache false a fresh page is built
            // every time and the cache is left alone.
            if (cache && _cache.TryGetValue(typeof(T), out var cached))
            {
                page = cached;
            }
            else
            {
                page = factory();
                if (cache)
                    _cache[typeof(T)] = page;
            }

            NavigateTo(page);
            // The cast holds because entries under typeof(T) come only from a Func<T>.
            onNavigated?.Invoke((T)page);
        }

        public void ReloadCurrent()
        {
            var current = CurrentView;
            if (current == null) return;

            var type = current.GetType();
            if (!typeof(UserControl).IsAssignableFrom(type)) return;

            // Rebuilds a new instance rather than reusing the cached one, so the page's state is
            // lost.
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
                throw new InvalidOperationException(
                    $"A tela {type.Name} não possui construtor sem parâmetros para recarregar.");

            var recreated = (UserControl)Activator.CreateInstance(type);
            NavigateTo(recreated);
        }

        public bool IsCurrentView<T>() where T : UserControl
        {
            return CurrentView is T;
        }

        public T GetCurrentView<T>() where T : UserControl
        {
            return CurrentView as T;
        }

        public void Clear()
        {
            ClearCurrentView();
            CurrentView = null;
            ContenteNavigation.Content = null;
        }

        private void ClearCurrentView()
        {
            if (CurrentView == null) return;

            // Only detaches when the host still shows this view, leaving content set elsewhere
            // untouched.
            if (ContenteNavigation.Content == CurrentView)
                ContenteNavigation.Content = null;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsCurrentViewIn(params Type[] types)
        {
            if (CurrentView == null) return false;
            var currentType = CurrentView.GetType();
            // Matches the exact type only, so subclasses do not count; with no types given the
            // result is false.
            return types.Any(t => t == currentType);
        }
    }
}
