/*
 * Declares one shared RoutedUICommand whose name and text are the same string, owned by
 * CustomCommands, with an empty gesture collection, so no key gesture triggers it.
 */
using System.Windows.Input;

namespace AbpiMdApp
{
    public static class CustomCommands
    {
        public static readonly RoutedUICommand RecalculateAllPWVValues = new RoutedUICommand
        (
            "RecalculateAllPWVValues",
            "RecalculateAllPWVValues",
            typeof(CustomCommands),
            new InputGestureCollection()
        );
    }
}
