/*
 * A modal dialog that lists the languages available for an application id, sorted by English name.
 * It preselects the current language and shows its flag. Selecting a row switches the application
 * language at once, as a live preview. HandleShowModal listens for language changes so the "other
 * languages" link is translated again, and restores the language taken at construction unless the
 * dialog is confirmed. The style and brush dependency properties are reached by XAML binding
 * through DataContext set to the dialog itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;

using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Common
{
    public partial class LanguageDialog : AshWindowBase
    {
        private static readonly string DEFAULT_HEADER_BACKGROUND_BRUSH_NAME = "LanguageDialog.HeaderBackgroundBrush";

        /// <summary>
        /// Holds the language active when the dialog was built; HandleShowModal restores it on
        /// cancel.
        /// </summary>
        public LanguageID CurrentLanguage { get; set; }

        string appId;
        string skinpathUri;
        Uri navigationUri;
        EventHandler languageChangedEventHandler;

        public LanguageDialog(string appId, string skinpathUri, string otherLanguagesLinkUrl)
        {           
            InitializeComponent();

            this.appId = appId;
            this.skinpathUri = skinpathUri;
            // skinpathUri must be non-null; a trailing slash is added so that each list item gets
            // a folder-style base.
            if (!this.skinpathUri.EndsWith("/"))
                this.skinpathUri += "/";
                      
            // With no link address the text block is hidden and navigationUri stays null.
            if(otherLanguagesLinkUrl == null || otherLanguagesLinkUrl == "")
                LinkOtherLanguagesTextBlock.Visibility = System.Windows.Visibility.Hidden;
            else
            {
                // The Uri constructor requires an absolute, well-formed address.
                this.navigationUri = new Uri(otherLanguagesLinkUrl);
                updateHyperlinkTranslation();
            }

            CurrentLanguage = AshLangManager.CurrentLanguage;

            this.DataContext = this;
            // The list must be filled before InitCurrentLanguage, which searches its rows for the
            // current language.
            InitLanguageList();
            InitCurrentLanguage();
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(UserControl), typeof(LanguageDialog));

        public UserControl Header
        {
            get { return (UserControl)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty ColumnHeaderStyleProperty = DependencyProperty.Register("ColumnHeaderStyle", typeof(Style), typeof(LanguageDialog));
        public static readonly DependencyProperty ListViewStyleProperty = DependencyProperty.Register("ListViewStyle", typeof(Style), typeof(LanguageDialog));
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(LanguageDialog));
        public static readonly DependencyProperty ButtonGridStyleProperty = DependencyProperty.Register("ButtonGridStyle", typeof(Style), typeof(LanguageDialog));

        public Style ColumnHeaderStyle
        {
            get { return (Style)GetValue(ColumnHeaderStyleProperty); }
            set { SetValue(ColumnHeaderStyleProperty, value); }
        }

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public Style ListViewStyle
        {
            get { return (Style)GetValue(ListViewStyleProperty); }
            set { SetValue(ListViewStyleProperty, value); }
        }

        /// <summary>
        /// Hides the inherited Foreground but reads and writes the same Control.ForegroundProperty
        /// value.
        /// </summary>
        public new Brush Foreground
        {
            get { return (Brush)GetValue(Control.ForegroundProperty); }
            set { SetValue(Control.ForegroundProperty, value); }
        }

        public Style ButtonGridStyle
        {
            get { return (Style)GetValue(ButtonGridStyleProperty); }
            set { SetValue(ButtonGridStyleProperty, value); }
        }

        /// <summary>
        /// Builds a new hyperlink on each call and replaces the old inlines, so retranslation never
        /// leaves two links in the text block.
        /// </summary>
        private void updateHyperlinkTranslation()
        {
            // link to other languages
            string strLinkOtherLanguages = Lang._("Common.LanguageDialog.LanguageNotAvailiableQuestion", "Is your language not available? Click here!");
            var hyperlinkOtherLanguages = new Hyperlink(new Run(strLinkOtherLanguages));
            hyperlinkOtherLanguages.RequestNavigate += new RequestNavigateEventHandler(onHyperlinkNavigate);
            hyperlinkOtherLanguages.NavigateUri = navigationUri;
            LinkOtherLanguagesTextBlock.Inlines.Clear();
            LinkOtherLanguagesTextBlock.Inlines.Add(hyperlinkOtherLanguages);
        }

        /// <summary>
        /// set the current language in the language list to the current application language
        /// </summary>
        private void InitCurrentLanguage()
        {
            LangID2.Interop.LanguageID currentLang = AshLangManager.CurrentLanguage;
            // When the current language is not valid, nothing is selected and no flag is shown.
            if (!currentLang.IsOk) return;

            LanguageDialogListItem currentListItem = null;
            for (int i = 0; i < this.LanguageListView.Items.Count; i++)
            {
                LanguageDialogListItem listItem = (LanguageDialogListItem)this.LanguageListView.Items[i];
                // Rows are matched on FullID; the first match is selected, scrolled into view and
                // its flag shown.
                if (listItem.LanguageID.FullID.Equals(currentLang.FullID))
                {
                    this.LanguageListView.SelectedIndex = i;
                    this.LanguageListView.ScrollIntoView(listItem);
                    currentListItem = listItem;
                    break;
                }
            }

            if(currentListItem != null) setLanguageFlag(currentListItem);
        }


        void onHyperlinkNavigate(object sender, RoutedEventArgs e)
        {
            // The address opens through the shell's default handler; Handled stops the hyperlink's
            // own navigation.
            Process.Start(new ProcessStartInfo(this.navigationUri.ToString()));
            e.Handled = true;
        }

        // sorting method for the language listview
        private static int CompareLanguageListItem(LanguageDialogListItem a, LanguageDialogListItem b)
        {
            // The sort key is the "English language - English country" string from the list item.
            return a.Language.CompareTo(b.Language);
        }

        /// <summary>
        /// initialize the language list control 
        /// </summary>
        private void InitLanguageList()
        {
            List<LanguageDialogListItem> setupUiListItems = new List<LanguageDialogListItem>();
            
            // One row per language file registered for appId; rows are sorted before being added
            // to the view.
            for (Int32 i = 0; i < AshLangManager.GetLanguageCount(this.appId); i++)
            {
                LanguageFile fileItem = AshLangManager.GetLanguageFile(this.appId, i);
                setupUiListItems.Add(new LanguageDialogListItem(fileItem, this.skinpathUri));
            }

            setupUiListItems.Sort(new Comparison<LanguageDialogListItem>(CompareLanguageListItem));
            for (Int32 i = 0; i < setupUiListItems.Count; i++)
            {
                this.LanguageListView.Items.Add(setupUiListItems[i]);
            }
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, and ShowDialog in HandleShowModal returns
            // this value.
            this.DialogResult = true;
        }

        void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        private void LanguageListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected row is used; changes that only remove a selection are
            // ignored.
            if (e.AddedItems.Count > 0)
            {
                LanguageDialogListItem selectedItem = (LanguageDialogListItem)e.AddedItems[0];
                // The language switches before OK is pressed; HandleShowModal undoes it if the
                // dialog is not confirmed.
                AshLangManager.CurrentLanguage = selectedItem.LanguageID;
                setLanguageFlag(selectedItem);
            }
        }

        private void setLanguageFlag(LanguageDialogListItem listItem)
        {
            BitmapImage image = new BitmapImage();
            // UriSource may only be set between BeginInit and EndInit; EndInit starts loading the
            // flag image.
            image.BeginInit();
            image.UriSource = listItem.LanguageFlagSource;
            image.EndInit();

            this.CurrentLanguageImage.Source = image;
        }

		public bool HandleShowModal()
		{
            // The delegate is kept in a field so that the exact instance added is the one removed
            // after the dialog closes.
            languageChangedEventHandler = new EventHandler(AshLangManager_LanguageChanged);
            AshLangManager.LanguageChanged += languageChangedEventHandler;
			// Blocks until the dialog closes; Owner is not set on this path.
			Boolean? result = ShowDialog(); 
            AshLangManager.LanguageChanged -= languageChangedEventHandler;

			// Any result other than true, including closing from the title bar, restores the
			// language taken at construction.
			if(result == false || result == null)
			{
				AshLangManager.CurrentLanguage = CurrentLanguage;
			}

			return result ?? false;
		}

        void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            updateHyperlinkTranslation();
        }

    }
}
