/*
 * Code-behind for a confirmation control whose handlers take the hosting Window as sender. One
 * handler lets the left mouse button drag that window. The other binds Ctrl+C on the window to the
 * copy command of an ErrorDialogViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RendaTor.Support.BeamConfiguration.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog : UserControl
    {
        public ConfirmationDialog()
        {
            InitializeComponent();
        }
        
        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Window window))
                return;

            // Any exception from the drag or the re-raise is discarded.
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    // DragMove returns once the button is released, so the re-raised
                    // left-button-up follows the completed drag.
                    window.DragMove();
                    RaiseEvent( new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) {RoutedEvent = MouseLeftButtonUpEvent});
                }
            }
            catch
            {
            }
        }

        private void Loaded_OnHandler(object sender, RoutedEventArgs e)
        {
            if (!(sender is Window window))
                return;

            // Windows with any other data context get no Ctrl+C binding.
            if (!(window.DataContext is ErrorDialogViewModel viewModel))
                return;

            window.InputBindings.Add(new InputBinding(viewModel.CopyContentCommand, new KeyGesture(Key.C, ModifierKeys.Control)));
        }
    }
}
