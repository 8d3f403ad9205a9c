using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace VideoConverter.Classes
{
    /// <summary>
    /// Klasse zur Verwaltung der zu verwendenden Items
    /// </summary>
    public class BaseBindingItem : INotifyPropertyChanged
    {
        #region Fields (1) 

        /// <summary>
        /// INotifyPropertyChangedEventHandler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Fields 

        #region Constructors (2) 
        /// <summary>
        /// konstruiert ein BaseBindingItem
        /// </summary>
        public BaseBindingItem()
        {
            // New items start dirty.
            Dirty = true;
        }

        #endregion Constructors 

        #region Properties (2) 
        /// <summary>
        /// Dirty-Flag
        /// </summary>
        public bool Dirty { get; set; }

        #endregion Properties 

        // Private Methods (1) 

        /// <summary>
        /// OnPropertyChanged
        /// </summary>
        /// <param name="name">  </param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers nothing is raised and Dirty is left unchanged.
            if (handler == null || _propertyChangedArgsCache == null) 
                return;

            // One event-args object per property name is created once and reused for every later
            // change.
            if( ! _propertyChangedArgsCache.ContainsKey(name) )
                _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);

            handler(this, _propertyChangedArgsCache[name]);
            Dirty = true;
        }

        #region Fields (2) 

        /// <summary>
        /// gibt an, ob wir uns im Designmodus befinden
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        #endregion Fields 
    }
}
