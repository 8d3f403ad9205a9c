using System.Windows;
using System.Windows.Input;

namespace VideoConverter.Classes
{
    /// <summary>
    /// Klasse zur Verwaltung spezieller Commands
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// ContentPage_DeleteItemClicked
        /// </summary>
        public static readonly RoutedUICommand ContentPage_DeleteItemClicked = new RoutedUICommand("ContentPage_DeleteItemClicked", "ContentPage_DeleteItemClicked", typeof(CustomCommands));

       /// <summary>
       /// ContentPage_SettingsItemClicked
       /// </summary>
        public static readonly RoutedUICommand ContentPage_SettingsItemClicked = new RoutedUICommand("ContentPage_SettingsItemClicked", "ContentPage_SettingsItemClicked", typeof(CustomCommands));

       /// <summary>
       /// ContentPage_PlayMovieClicked
       /// </summary>
        public static readonly RoutedUICommand ContentPage_PlayMovieClicked = new RoutedUICommand("ContentPage_PlayMovieClicked", "ContentPage_PlayMovieClicked", typeof(CustomCommands));

       /// <summary>
       /// DriveSelectionPage_OpenTrayClicked
       /// </summary>
        public static readonly RoutedUICommand DriveSelectionPage_OpenTrayClicked = new RoutedUICommand("DriveSelectionPage_OpenTrayClicked", "DriveSelectionPage_OpenTrayClicked", typeof(CustomCommands));
    }
}
