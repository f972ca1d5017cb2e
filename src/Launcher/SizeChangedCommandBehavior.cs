/*
 * Lets XAML bind an ICommand to a FrameworkElement so it runs, without a parameter, on each size
 * change. Setting the attached property fires the change callback, which wires SizeChanged. The
 * event handler then reads the command back from the element and runs it only if CanExecute
 * allows.
 */
using System.Windows;
using System.Windows.Input;

namespace Launcher
{
    #pragma warning disable IDE0060
    internal sealed class SizeChangedCommandBehavior
    {
        public static readonly DependencyProperty SizeChangedCommandProperty =
            DependencyProperty.RegisterAttached("SizeChangedCommand", typeof(ICommand), typeof(SizeChangedCommandBehavior), new PropertyMetadata(null, OnSizeChangedCommandChanged));

        public static void SetSizeChangedCommand(UIElement element, ICommand value)
        {
            element.SetValue(SizeChangedCommandProperty, value);
        }

        public static ICommand GetSizeChangedCommand(UIElement element)
        {
            return (ICommand)element.GetValue(SizeChangedCommandProperty);
        }

        private static void OnSizeChangedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Detaching first keeps one handler when the command is replaced, and setting null
                // leaves the event unhooked.
                element.SizeChanged -= OnSizeChanged;
                if (e.NewValue is ICommand)
                {
                    element.SizeChanged += OnSizeChanged;
                }
            }
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The command is looked up at event time, so replacing it needs no rewiring.
            if (sender is UIElement element && GetSizeChangedCommand(element) is ICommand command)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }
    }
    #pragma warning restore IDE0060
}
