// Stand-in for the Prism library (not served by the package registry here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RequestNavigate(string regionName, string viewName, Action<NavigationResult> navigationCallback);
    }

    public class NavigationResult
    {
        public NavigationResult(bool? result, Exception error = null)
        {
            Result = result;
            Error = error;
        }

        public bool? Result { get; }
        public Exception Error { get; }
    }

    /// <summary>
    /// A region is a ContentControl marked with RegionManager.RegionName; navigating puts the named view (created
    /// once, then reused) into its Content.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly Dictionary<string, ContentControl> Regions = new Dictionary<string, ContentControl>();
        private readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();
        private readonly Dictionary<string, object> _views = new Dictionary<string, object>();

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Prism can also host a region in an ItemsControl or Selector. This stub accepts only
            // a ContentControl and throws for anything else.
            if (!(d is ContentControl control))
            {
                throw new InvalidOperationException("RegionManager.RegionName can only be set on a ContentControl.");
            }
            lock (Regions)
            {
                if (e.OldValue is string oldName)
                {
                    Regions.Remove(oldName);
                }
                if (e.NewValue is string newName)
                {
                    Regions[newName] = control;
                }
            }
        }

        public void RegisterForNavigation(string viewName, Func<object> createView)
        {
            _factories[viewName] = createView ?? throw new ArgumentNullException(nameof(createView));
        }

        public IRegionManager RequestNavigate(string regionName, string viewName, Action<NavigationResult> navigationCallback)
        {
            NavigationResult result;
            try
            {
                ContentControl region;
                lock (Regions)
                {
                    Regions.TryGetValue(regionName ?? "", out region);
                }
                if (region == null)
                {
                    throw new ArgumentException($"Region \"{regionName}\" is unknown.", nameof(regionName));
                }
                if (!_views.TryGetValue(viewName ?? "", out var view))
                {
                    if (!_factories.TryGetValue(viewName ?? "", out var createView))
                    {
                        throw new ArgumentException($"View \"{viewName}\" is not registered for navigation.", nameof(viewName));
                    }
                    _views[viewName] = view = createView();
                }
                region.Content = view;
                result = new NavigationResult(true);
            }
            catch (Exception e)
            {
                result = new NavigationResult(false, e);
            }
            navigationCallback?.Invoke(result);
            return this;
        }
    }
}
