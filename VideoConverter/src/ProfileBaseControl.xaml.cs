/*
 * A list control that holds FormatProfile entries for one media format and category and tracks
 * which entry is selected. AddProfile fills an observable collection that profileListBox is bound
 * to. The SelectionChanged handler keeps m_selectedProfile in step with the list, switching the
 * old profile's icon off and the new one's on. SelectedProfile and SelectProfileIndex drive the
 * selection from code through the same list, so the handler runs for those changes too.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MovieStudio.Interop.Profile;
using VideoConverter.Classes;
using Category = VideoConverter.Enumerations.Categories.Category;

namespace VideoConverter
{
  /// <summary>
  /// Interaction logic for ProfileBaseControl.xaml
  /// </summary>
  public partial class ProfileBaseControl : UserControl
  {
    #region fields

    /// <summary>
    /// Bound as the list's ItemsSource in the constructor, so profiles added later appear without
    /// rebinding.
    /// </summary>
    ObservableCollection<FormatProfile> m_Profiles = new ObservableCollection<FormatProfile>();
    private FormatProfile m_selectedProfile;
    private Category m_category;
    private MediaFormat m_Format;

    #endregion

    public ProfileBaseControl( MediaFormat format, Category category )
    {
      InitializeComponent();

      profileListBox.ItemsSource = m_Profiles;
      // Starting with no selection matches m_selectedProfile starting as null.
      profileListBox.SelectedIndex = -1;
      profileListBox.SelectionChanged += profileListBox_SelectionChanged;

      m_category = category;
      m_Format = format;
    }

    private void profileListBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      // An index of -1 means the selection was cleared, for example by SelectProfileIndex(-1). The
      // old icon is then switched off and the field cleared.
      if( profileListBox.SelectedIndex > -1 )
      {
        var selectedFormatProfile = profileListBox.SelectedItem as FormatProfile;
        // Re-selecting the same profile changes nothing, so its icon is not toggled twice.
        if( m_selectedProfile != selectedFormatProfile )
        {
          if( m_selectedProfile != null )
          {
            m_selectedProfile.updateIcon( false );
          }
          m_selectedProfile = selectedFormatProfile;
          m_selectedProfile.updateIcon( true );
        }
      }
      else
      {
        if( m_selectedProfile != null )
        {
          m_selectedProfile.updateIcon( false );
        }
        m_selectedProfile = null;
      }
    }

    public void AddProfile( string originalText, string translatedText, string iconName, int profileIndex, Profile.ProfileTypeEnum profileType )
    {
      // Profiles in the DVD/Blu-ray category get false as the last constructor argument; every
      // other category gets true. The 1 before the profile type is the same for all.
      if( m_category != Category.msb_DVD_BluRay )
      {
        m_Profiles.Add( new FormatProfile( originalText, translatedText, iconName, profileIndex, 1, profileType, true ) );
      }
      else
      {
        m_Profiles.Add( new FormatProfile( originalText, translatedText, iconName, profileIndex, 1, profileType, false ) );
      }
    }

    public FormatProfile SelectedProfile
    {
      get { return m_selectedProfile; }
      // Setting the list item also raises SelectionChanged, which updates the icons while the
      // field still holds the old profile; the field is set afterwards.
      set
      {
        profileListBox.SelectedItem = value;
        m_selectedProfile = value;
      }
    }

    public void SelectProfileIndex( int index )
    {
      profileListBox.SelectedIndex = index;
    }
  }
}
