// Stand-in for the Prism library (not served by the package registry here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);
        T GetValue<T>(string key);
    }

    /// <summary>
    /// For a stored value of another type, Prism tries a conversion instead of giving default(T) as
    /// this stub does.
    /// </summary>
    public class DialogParameters : IDialogParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value) => _values[key] = value;

        /// <summary>
        /// Returns default(T) when the key is missing or holds another type.
        /// </summary>
        public T GetValue<T>(string key) => _values.TryGetValue(key, out var value) && value is T t ? t : default(T);
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result, IDialogParameters parameters = null)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public ButtonResult Result { get; }
        public IDialogParameters Parameters { get; }
    }

    /// <summary>
    /// Prism's IDialogAware also has CanCloseDialog and OnDialogClosed, which its dialog service
    /// calls around closing. This stub has neither, so a window here closes without asking or
    /// informing the view model.
    /// </summary>
    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    /// <summary>
    /// Holds the Style of the Window a dialog view is shown in: &lt;prism:Dialog.WindowStyle&gt; on the view.
    /// </summary>
    public static class Dialog
    {
        public static readonly DependencyProperty WindowStyleProperty =
            DependencyProperty.RegisterAttached("WindowStyle", typeof(Style), typeof(Dialog), new PropertyMetadata(null));

        public static Style GetWindowStyle(DependencyObject element) => (Style)element.GetValue(WindowStyleProperty);

        public static void SetWindowStyle(DependencyObject element, Style value) => element.SetValue(WindowStyleProperty, value);
    }

    /// <summary>
    /// Shows registered dialogs modally in a new Window whose DataContext is the dialog's view model.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly Dictionary<string, (Func<FrameworkElement> View, Func<IDialogAware> ViewModel)> _dialogs =
            new Dictionary<string, (Func<FrameworkElement>, Func<IDialogAware>)>();

        public void RegisterDialog(string name, Func<FrameworkElement> createView, Func<IDialogAware> createViewModel)
        {
            _dialogs[name] = (createView ?? throw new ArgumentNullException(nameof(createView)),
                createViewModel ?? throw new ArgumentNullException(nameof(createViewModel)));
        }

        /// <summary>
        /// Blocks until the dialog closes, then passes the view model's result (ButtonResult.None when the window
        /// was closed another way) to the callback.
        /// </summary>
        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            if (!_dialogs.TryGetValue(name ?? "", out var dialog))
            {
                throw new ArgumentException($"Dialog \"{name}\" is not registered.", nameof(name));
            }
            var view = dialog.View();
            var viewModel = dialog.ViewModel();
            view.DataContext = viewModel;
            var window = new Window
            {
                Content = view,
                DataContext = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var style = Dialog.GetWindowStyle(view);
            if (style != null)
            {
                window.Style = style;
            }
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
            }

            IDialogResult result = null;
            Action<IDialogResult> close = null;
            close = r =>
            {
                viewModel.RequestClose -= close;
                result = r;
                window.Close();
            };
            viewModel.RequestClose += close;
            window.Closed += (s, e) => viewModel.RequestClose -= close;
            viewModel.OnDialogOpened(parameters ?? new DialogParameters());
            window.ShowDialog();
            callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
        }
    }
}
