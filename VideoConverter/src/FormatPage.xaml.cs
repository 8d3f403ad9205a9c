/*
 * Lets the user pick a target category in ProfileTypeListBox and then a format or profile in
 * FormatListView, and mirrors both choices into the shared AppInfo.Instance.MsbObject. The
 * constructor builds the category headers, picks the header that fits the current format, and then
 * fills the format list. UpdateFormatList and the mouse handler set m_bInUpdate while they change
 * selections, so the SelectionChanged handlers ignore those changes. UpdateGlobalSelection writes
 * the chosen format and profile back. OnFormatSelected is raised only when the format selection
 * changes while no update is running.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop;
using Peru;
using Portal;
using Portal.Types;
using VideoConverter.Classes;
using VideoConverter.Enumerations;
using static VideoConverter.Enumerations.Categories;
using VideoConverter.Interfaces;
using Control = System.Windows.Controls.Control;
using GridView = System.Windows.Controls.GridView;
using ListView = System.Windows.Controls.ListView;
using UserControl = System.Windows.Controls.UserControl;
using Image = System.Windows.Controls.Image;
using Portal.Dailymotion;
using Portal.Youtube;
#endregion

namespace VideoConverter
{
  /// <summary>
  /// Interaktionslogik für FormatPage.xaml
  /// </summary>
  public partial class FormatPage
  {
    #region Constants and Statics

    private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

    #endregion

    #region Instance Methods

    public FormatPage()
    {
      InitializeComponent();

      m_bInUpdate = false;

      m_profileFactory = new FormatFactory();

      // Headers are added in enum declaration order, so that order is the list order, and
      // m_profileTypeList[0] is the fallback used by SelectCurrentProfile.
      foreach (Category category in System.Enum.GetValues(typeof (Category)))
      {
        // DVD/Blu-ray gets no header, so its switch case below is never reached from this loop.
        if (category == Category.msb_DVD_BluRay)
          continue;
        
        // Devices get one header per device format, titled with that format's translated text,
        // instead of one shared header. UpdateFormatList and SelectCurrentProfile later use that
        // title to tell the device headers apart.
        if (category == Category.msb_Devices)
        {
          ObservableCollection<MediaFormat> deviceFormats = m_profileFactory.GetFormatList(category);
          foreach (MediaFormat deviceFormat in deviceFormats)
            m_profileTypeList.Add(new ProfileListHeaderItem(deviceFormat.Format.TranslatedText, category));
          continue;
        }

        string typeTitle;
        switch (category)
        {
          case Category.msb_None:
            typeTitle = Lang._("VideoConverter.FormatPage.Favorites", "Favorites");
            break;
            
          case Category.msb_DVD_BluRay:
            typeTitle = Lang._("VideoConverter.FormatPage.DVDBluray", "DVD/Blu-ray");
            break;
            
          case Category.msb_Upload:
            typeTitle = Lang._("VideoConverter.FormatPage.Upload", "Upload");
            break;
            
          case Category.msb_Convert:
            typeTitle = Lang._("VideoConverter.FormatPage.fileformats", "File formats");
            break;
            
          case Category.msb_AudioConvert:
            typeTitle = Lang._("VideoConverter.FormatPage.audioformats", "Audio formats");
            break;
            
          case Category.msb_Gaming:
            typeTitle = Lang._("VideoConverter.FormatPage.gaming", "Gaming");
            break;
            
          case Category.msb_Devices:
            // Devices are handled by the branch above, so reaching this case means that branch was
            // skipped.
            throw new Exception("devices should be handled above!");
            
          default:
            // Any Category value not listed here throws, so a new enum value needs its own case.
            throw new ArgumentOutOfRangeException();
        }

        m_profileTypeList.Add(new ProfileListHeaderItem(typeTitle, category));
      }

      // The headers must be bound before SelectCurrentProfile sets SelectedItem. UpdateFormatList
      // then casts that selection and needs it to be non-null.
      ProfileTypeListBox.ItemsSource = m_profileTypeList;

      SelectCurrentProfile();
      
      UpdateFormatList();
    }

    /// <summary>
    /// Maps a format's subtype to a page category. The DVD/Blu-ray category accepts both the DVD
    /// and the BluRay subtype, and every other pairing, including msb_None, returns false.
    /// </summary>
    private bool IsSameCategory(Category category, MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum subType)
    {
      if (category == Category.msb_Convert && subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Convert)
        return true;
      if (category == Category.msb_DVD_BluRay &&
          (subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_DVD ||
           subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_BluRay))
        return true;
      if (category == Category.msb_Devices && subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Device)
        return true;
      if (category == Category.msb_Upload && subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Upload)
        return true;
      if (category == Category.msb_Gaming && subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Gaming)
        return true;
      if (category == Category.msb_AudioConvert && subType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)
        return true;
      return false;
    }

    private void SelectCurrentProfile()
    {
      MovieStudio.Interop.Profile.MediaFormat currentFormat = AppInfo.Instance.MsbObject.Format;
      if (currentFormat == null)
      {
        ProfileTypeListBox.SelectedItem = m_profileTypeList[0];
        return;
      }

      // Wraps the current format, together with the profile at the stored index when one is set,
      // so its Favorite flag can be read.
      MediaFormat mediaFormat = AppInfo.Instance.MsbObject.Profile != null
                                  ? new MediaFormat(currentFormat,
                                                    currentFormat.GetProfile(
                                                      AppInfo.Instance.MsbObject.Profile.ProfileIndex))
                                  : new MediaFormat(currentFormat);

      if (mediaFormat.Favorite)
      {
        ProfileTypeListBox.SelectedItem = m_profileTypeList[0];
        return;
      }
      
      // Cleared first so the check after the loop can tell whether any header matched.
      ProfileTypeListBox.SelectedItem = null;
      foreach (ProfileListHeaderItem cat in m_profileTypeList)
      {
        if (IsSameCategory(cat.Category, currentFormat.MediaFormatSubType))
        {
          // Several headers share msb_Devices, so the title must also equal the format's
          // translated text. With two device headers, only the one titled like the current format
          // is chosen.
          if (cat.Category == Category.msb_Devices)
          {
            if (!Equals(cat.Title, currentFormat.TranslatedText))
              continue;
          }

          ProfileTypeListBox.SelectedItem = cat;
          break;
        }
      }

      // When no header matches the current format's subtype, the first header is used.
      if (ProfileTypeListBox.SelectedItem == null)
        ProfileTypeListBox.SelectedItem = m_profileTypeList[0];
    }

    public void UpdateFormatList()
    {
      // Set so that selection changes made below do not re-enter this method through the
      // SelectionChanged handlers.
      m_bInUpdate = true;

      ProfileListHeaderItem category = (ProfileListHeaderItem) ProfileTypeListBox.SelectedItem;
      AppInfo.Instance.MsbObject.Category = category.Category;

      ObservableCollection<MediaFormat> profileList;
      ObservableCollection<MediaFormat> categoryFormats;
      if (category.Category == Category.msb_Devices)
      {
        // For a device header, only the format whose translated text equals the header title is
        // expanded, giving one list entry per profile of that device.
        categoryFormats = m_profileFactory.GetFormatList(category.Category);

        profileList = new ObservableCollection<MediaFormat>();
        foreach (MediaFormat categoryFormat in categoryFormats)
        {
          if (categoryFormat.Format.TranslatedText != category.Title)
            continue;
          
          foreach (MovieStudio.Interop.Profile.Profile profile in categoryFormat.Format)
          {
            profile.IgnoreDefaultDestructorWarnings = true;
            profileList.Add(new MediaFormat(categoryFormat.Format, profile));
          }
        }
      }
      else if (category.Category == Category.msb_Gaming)
      {
        // Gaming flattens every profile of every gaming format into one list, unlike the other
        // non-device categories, which list whole formats.
        categoryFormats = m_profileFactory.GetFormatList(category.Category);

        profileList = new ObservableCollection<MediaFormat>();
        foreach (MediaFormat categoryFormat in categoryFormats)
          foreach (MovieStudio.Interop.Profile.Profile profile in categoryFormat.Format)
          {
            profile.IgnoreDefaultDestructorWarnings = true;
            profileList.Add(new MediaFormat(categoryFormat.Format, profile));
          }
      }
      else
      {
        // Every other category lists the factory's formats as they are.
        profileList = m_profileFactory.GetFormatList(category.Category);
      }

      if (profileList != null)
      {
        FormatListView.ItemsSource = profileList;
        FormatListView.SelectedItem = null;

        // only try to select an item if the user selected favorites or devices.
        // every other category should not have a selection.
        if (category.Category == Category.msb_None ||
            category.Category == Category.msb_Devices ||
            category.Category == Category.msb_Gaming)
        {
          // First choice is the entry whose translated text equals the stored profile's translated
          // text.
          FormatProfile profile = AppInfo.Instance.MsbObject.Profile;
          if (profile != null)
          {
            foreach (var format in profileList)
            {
              if (!Equals(format.TranslatedText, profile.TranslatedText))
                continue;

              FormatListView.SelectedItem = format;
              break;
            }
          }
        }
        
        if (FormatListView.SelectedItem == null)
        {
          // If no entry matched by profile, this tries to match the current format's translated
          // text instead. It runs for every category, so the other categories can still get a
          // selection here.
          var currentFormat = AppInfo.Instance.MsbObject.Format;
          if (currentFormat != null)
          {
            foreach (var format in profileList)
            {
              if (!Equals(currentFormat.TranslatedText, format.TranslatedText))
                continue;

              FormatListView.SelectedItem = format;
              break;
            }
          }
        }

        // Last fallback: with no match and a non-empty list, the first entry is selected. An empty
        // list leaves the selection empty.
        if (FormatListView.SelectedItem == null && profileList.Count > 0)
          FormatListView.SelectedItem = profileList[0];
      }

      // Pushes the chosen entry into MsbObject. Because m_bInUpdate is still set, OnFormatSelected
      // is not raised for this change.
      UpdateGlobalSelection();
      
      m_bInUpdate = false;
    }

    /// <summary>
    /// Creates the "youtube" portal, sets its OAuth scope, client key, secret and redirect URI, and
    /// returns the result of Login called with a zero window handle. Throws if the created portal
    /// is not a Youtube instance.
    /// </summary>
    private bool LoginYoutube()
    {
      Youtube portal = PortalManager.CreatePortalByName("youtube") as Youtube;
      if (portal == null)
        throw new Exception("unknown portal string: youtube");
      portal.SetParam(Param.PARAM_OAUTH_SCOPE, GlobalDefines.YOUTUBE_OAUTH_SCOPE);
      portal.SetParam(Param.PARAM_OAUTH_KEY, GlobalDefines.YOUTUBE_CLIENT_ID);
      portal.SetParam(Param.PARAM_OAUTH_SECRET, GlobalDefines.YOUTUBE_CLIENT_SECRET);
      portal.SetParam(Param.PARAM_OAUTH_REDIRECT_URI, GlobalDefines.YOUTUBE_CALLBACK_URI);
      return portal.Login(System.IntPtr.Zero);
    }

    /// <summary>
    /// Same sequence as LoginYoutube, but for the "dailymotion" portal with the Dailymotion OAuth
    /// values.
    /// </summary>
    private bool LoginDailymotion()
    {
      Portal.Dailymotion.Dailymotion portal = PortalManager.CreatePortalByName("dailymotion") as Portal.Dailymotion.Dailymotion;
      if (portal == null)
        throw new Exception("unknown portal string: dailymotion");
      portal.SetParam(Param.PARAM_OAUTH_SCOPE, GlobalDefines.DAILYMOTION_OAUTH_SCOPE);
      portal.SetParam(Param.PARAM_OAUTH_KEY, GlobalDefines.DAILYMOTION_CLIENT_ID);
      portal.SetParam(Param.PARAM_OAUTH_SECRET, GlobalDefines.DAILYMOTION_CLIENT_SECRET);
      portal.SetParam(Param.PARAM_OAUTH_REDIRECT_URI, GlobalDefines.DAILYMOTION_CALLBACK_URI);
      return portal.Login(System.IntPtr.Zero);
    }

    #endregion

    #region Event-handling

    private void profileTypeListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Ignores selection changes made by the code itself while it rebuilds the list.
      if (m_bInUpdate)
        return;

      UpdateFormatList();
    }

    private void FormatListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Selections set during UpdateFormatList or the mouse handler skip both the global update
      // and the callback.
      if (m_bInUpdate)
        return;

      UpdateGlobalSelection();

      // The callback is optional; a null value means no listener.
      if (OnFormatSelected != null)
        OnFormatSelected();
    }

    private void UpdateGlobalSelection()
    {
      // With no selected entry, MsbObject is left as it was.
      MediaFormat mediaFormat = (MediaFormat) FormatListView.SelectedItem;
      if (mediaFormat != null)
      {
        AppInfo.Instance.MsbObject.Format = mediaFormat.Format;

        if (mediaFormat.Profile != null)
        {
          // Finds the selected profile's position in its format by comparing TextId, and stays -1
          // if no profile matches. Each profile fetched for the comparison is disposed by the
          // using block.
          int profileIndex = -1;
          for (int i = 0; i < mediaFormat.Format.ProfileCount; i++)
          {
            using (MovieStudio.Interop.Profile.Profile currentFormatProfile = mediaFormat.Format.GetProfile(i))
            {
              if (currentFormatProfile.TextId == mediaFormat.Profile.TextId)
              {
                profileIndex = i;
                break;
              }
            }
          }

          // Stores a new FormatProfile built from the selected profile's texts, icon and type,
          // together with the index found above.
          AppInfo.Instance.MsbObject.Profile = new FormatProfile(mediaFormat.Profile.Text,
                                                                 mediaFormat.Profile.TranslatedText,
                                                                 mediaFormat.Profile.IconName,
                                                                 profileIndex,
                                                                 1.0,
                                                                 mediaFormat.Profile.ProfileType, true);
        }
        else
        {
          // A plain format entry with no profile clears any stored profile.
          AppInfo.Instance.MsbObject.Profile = null;
        }
      }
    }

    private void FormatListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // A click on an Image narrower than 30 returns early and keeps the current selection.
      Image img = e.OriginalSource as Image;
      if (img != null && img.Width < 30)
        return;

      // Clearing the selection under the flag raises no handler work. The list's normal click
      // handling then selects the clicked item as a change from nothing, so
      // FormatListView_SelectionChanged runs even if that item was already selected.
      m_bInUpdate = true;
      FormatListView.SelectedItem = null;
      m_bInUpdate = false;
    }

    #endregion

    #region Attributes

    /// <summary>
    /// Category headers bound to ProfileTypeListBox. They are filled once in the constructor, and
    /// index 0 serves as the fallback selection.
    /// </summary>
    private readonly ObservableCollection<ProfileListHeaderItem> m_profileTypeList =
      new ObservableCollection<ProfileListHeaderItem>();

    public delegate void OnFormatSelectedDelegate();

    /// <summary>
    /// Guard flag that the SelectionChanged handlers check. It is true only while UpdateFormatList
    /// or the mouse handler changes selections.
    /// </summary>
    private bool m_bInUpdate;

    /// <summary>
    /// Supplies the format lists for each category.
    /// </summary>
    private readonly FormatFactory m_profileFactory;

    public OnFormatSelectedDelegate OnFormatSelected { get; set; }

    #endregion

    #region Classes

    /// <summary>
    /// One entry in the category list. Title is the displayed text, and for device headers it is
    /// also the key matched against a format's translated text.
    /// </summary>
    public class ProfileListHeaderItem
    {
      public ProfileListHeaderItem(string title, Category category)
      {
        Title = title;
        Category = category;
      }

      public string Title { get; private set; }

      public Category Category { get; private set; }
    }

    #endregion
  }
}
