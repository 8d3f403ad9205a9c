using System.ComponentModel;
using System.Windows;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// Keeps Visual Studio opening this file in code view rather than a designer surface.
    /// </summary>
    [DesignerCategory("Code")]
    public class BaseBindingItem : INotifyPropertyChanged
    {
        /// <summary>
        /// <c>true</c> if Wizard window running in Visual Studio design mode.
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// Property mapping event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends information about property changes to subscribers.
        /// </summary>
        /// <param name="info">Property name</param>
        public void notifyPropertyChanged(string info)
        {
            // The event is null while nothing is subscribed, so it is raised only when a handler
            // exists, avoiding a NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
}
