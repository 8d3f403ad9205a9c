/*
 * Wraps a media format, optionally paired with one profile, as a list entry that bindings can
 * observe. Text, icon and favourite key come from the profile when one is given and from the
 * format otherwise. UpdateIcon switches between a normal and a dark icon name. The favourite flag
 * is read from and written to the running App. Icon and favourite changes raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using MovieStudio.Interop.Profile;

namespace VideoConverter.Classes
{    
    public class MediaFormat : INotifyPropertyChanged
    {        
        /// <summary>
        /// Both icon names are computed up front: the dark one inserts '_dark' before the last dot,
        /// e.g. 'mp4.png' becomes 'mp4_dark.png'. A name without a dot makes LastIndexOf return -1
        /// and Insert throw.
        /// </summary>
        public MediaFormat(MovieStudio.Interop.Profile.MediaFormat format)
        {            
            Format = format;
            IconName = format.IconName;

            m_iconNameOriginal = format.IconName;
            int insert = this.IconName.LastIndexOf('.');
            m_iconNameDark = this.IconName.Insert(insert, "_dark");

            // The favourite key is the hash code of the format's text id, written as decimal text.
            m_sFavoriteKey = format.TextId.GetHashCode().ToString();
        }

        public MediaFormat(MovieStudio.Interop.Profile.MediaFormat format, Profile profile)
        {            
            Format = format;            
            Profile = profile;
            IconName = profile.IconName;

            m_iconNameOriginal = profile.IconName;
            int insert = this.IconName.LastIndexOf('.');
            m_iconNameDark = this.IconName.Insert(insert, "_dark");

            // Joining the format and profile ids with '-' before hashing gives each format/profile
            // pair its own key, distinct from the key built from the format alone.
            m_sFavoriteKey = (Format.TextId + "-" + Profile.TextId).GetHashCode().ToString();
        }

        public Profile Profile
        {
            get; 
            set;
        }
        
        public MovieStudio.Interop.Profile.MediaFormat Format
        {
            get; 
            set;
        }

        public String TranslatedText
        {
            get
            {
                // Profile text wins over format text; with neither set the result is an empty
                // string.
                if (this.Profile != null)
                {
                    return this.Profile.TranslatedText;
                }
                else if (this.Format != null)
                {
                    return this.Format.TranslatedText;
                }
                return "";
            }
        }

        private String m_sFavoriteKey;

        /// <summary>
        /// Not stored here: every read asks the App, so the value follows changes made through any
        /// other entry with the same key.
        /// </summary>
        public bool Favorite
        {
            get
            {                
                App app = (App)App.Current;
                return app.IsFavoriteProfile(m_sFavoriteKey);
            }
            set
            {                
                App app = (App)App.Current;
                if (value)
                {
                    app.SetFavoriteProfile(m_sFavoriteKey);
                }
                else
                {
                    app.RemoveFavoriteProfile(m_sFavoriteKey);
                }
                OnPropertyChanged("Favorite");
            }
        }                       

        private readonly String m_iconNameOriginal;
        private readonly String m_iconNameDark;

        public String IconName
        {
            get;
            private set;
        }

        /// <summary>
        /// Swaps between the two names computed at construction and raises the change every time,
        /// even when the name stays the same.
        /// </summary>
        public void UpdateIcon(bool isSelected)
        {
            if (isSelected)
            {
                this.IconName = m_iconNameDark;
            }
            else
            {
                this.IconName = m_iconNameOriginal;
            }
            OnPropertyChanged("IconName");
        }        

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means a subscriber leaving between the null check and the
            // call cannot lead to a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion INotifyPropertyChanged implementation
    }
}
