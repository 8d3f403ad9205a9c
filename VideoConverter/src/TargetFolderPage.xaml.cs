/*
 * A page for choosing a target folder in a folder tree and for creating new folders under it. Init
 * must run first: it builds a FolderTreeControl over targetTreeview for the user's video folders,
 * with this page as the listener for tree clicks and selections. A tree selection sets
 * m_targetUri, the path text box and the create button. Double-click and OK report m_targetUri
 * through OnFolderSelected. Creating a folder asks for a name, and the dialog's validation handler
 * rejects it with a message if needed. The new folder is then made under the current target, the
 * tree is refreshed and the new folder selected. OnNewFolderWindowOpen is raised with true and
 * false around each dialog or message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Peru;
using Peru.FileSystems;
using Common.FilesystemTreeview;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using VideoConverter.Classes;
using VideoConverter.Controls.Dialog;
using Uri = Peru.Uri;
using UserFilesFolderTypes = Peru.System.UserFilesFolderTypes;

namespace VideoConverter
{
  /// <summary>
  /// Interaction logic for TargetFolderPage.xaml
  /// </summary>
  public partial class TargetFolderPage : UserControl, ITreeviewEventListener
  {
    #region delegates

    public delegate void OnFolderSelectedDelegate(Uri newFolder);

    public delegate void OnNewFolderWindowOpenDelegate( bool bOpened );

    #endregion

    #region fields

    private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();
    /// <summary>
    /// Created by Init and disposed by Deinit. LoadDefaultFolder, the tree callbacks and folder
    /// creation rely on Init having run.
    /// </summary>
    IFolderTreeControl m_folderTreeControl;
    /// <summary>
    /// Set only in onTreeViewItemSelected. A shellid selection is stored as a file URI when
    /// conversion succeeds.
    /// </summary>
    private Uri m_targetUri;
    /// <summary>
    /// False only during the tree refresh after a folder is created, so selection events raised by
    /// that refresh do not overwrite m_targetUri.
    /// </summary>
    private bool m_bDoUpdateTargetFolderOnSelect;

    #endregion

    #region properties

    public Window OwnerWindow { get; set; }

    /// <summary>
    /// Invoked with no null check by the double-click and OK handlers, so the host must set it
    /// before either can fire.
    /// </summary>
    public OnFolderSelectedDelegate OnFolderSelected { get; set; }

    /// <summary>
    /// Optional. It gets true before a dialog or message box opens and false after it closes, so
    /// the host can react while a modal window is up.
    /// </summary>
    public OnNewFolderWindowOpenDelegate OnNewFolderWindowOpen { get; set; }

    #endregion

    public TargetFolderPage()
    {
      InitializeComponent();
      m_bDoUpdateTargetFolderOnSelect = true;
      targetTreeview.OnTreeViewItemDoubleClicked += targetTreeview_OnTreeViewItemDoubleClicked;
    }

    void targetTreeview_OnTreeViewItemDoubleClicked( object sender, RoutedEventArgs e )
    {
      OnFolderSelected( m_targetUri );
    }

    public void Init()
    {
      // Passing this page as the listener routes the tree's click and selection callbacks to
      // onTreeViewItemClicked and onTreeViewItemSelected.
      m_folderTreeControl = new FolderTreeControl( targetTreeview, this, UserFilesFolderTypes.Videos );
    }

    public void Deinit()
    {
      // After this, Init must run again before any method that uses the tree control.
      m_folderTreeControl.Dispose();
      m_folderTreeControl = null;
    }

    public void LoadDefaultFolder( Uri uri )
    {
      try
      {
        // A folder that cannot be selected is only logged, and the page stays usable with no
        // default selection.
        m_folderTreeControl.SelectFolder( uri );
      }
      catch( Exception ex )
      {
        Log.Exception( ex );
      }
    }

    private void CreateFolderButton_Click( object sender, EventArgs e )
    {
      if( OnNewFolderWindowOpen != null )
      {
        OnNewFolderWindowOpen( true );
      }

      // With no base folder there is nothing to create the new folder under. The close signal is
      // sent before returning so the host's true/false calls stay paired.
      if( m_targetUri == null || m_targetUri.IsEmpty )
      {
        Log.Info( "SelectFolderFirst" );
        VideoConverterMessagebox.ShowMessage(
          OwnerWindow,
          Lang._( "VideoConverter.MessageDialog.Caption.Information", "Information" ),
          Lang._( "VideoConverter.TargetFolderPage.Message.SelectFolderFirst", "Please select a folder first." ) );
        if( OnNewFolderWindowOpen != null )
        {
          OnNewFolderWindowOpen( false );
        }
        return;
      }

      var inputFolderNameDlg = new EnterTextDialog( OwnerWindow,
        Lang._( "VideoConverter.TargetFolderPage.InputFolderNameDialog.Title", "Enter the folder name" ),
        Lang._( "VideoConverter.TargetFolderPage.InputFolderNameDialog.InputBoxLabel", "Please enter the name of the new folder:" ) );

      // The handler below shows a message and returns false for a rejected name; it relies on
      // m_targetUri, which the check above has made non-empty.
      inputFolderNameDlg.OnValidateInputText += inputFolderNameDlg_OnValidateInputText;

      if( inputFolderNameDlg.HandleShowModal() )
      {
        //we are here because the input is ok
        string targetString = inputFolderNameDlg.InputText;
        // A null result skips creation here without a message; the validation handler already
        // reports missing names.
        Uri resultUri = Utils.GetRelativePeruUriFromString( targetString, true );

        if( resultUri != null )
        {
          bool folderCreated = false;

          Uri newTargetUri = null;
          try
          {
            newTargetUri = new Uri( m_targetUri, resultUri );
            // From here targetString holds the native path, which the log line and the failure
            // message show. Before this it still holds the typed name.
            targetString = Pathes.UriToNativePath( newTargetUri );
            Peru.System.CreateFolder( newTargetUri, false );
            // Success is judged by whether the folder exists afterwards, not by the create call
            // alone.
            folderCreated = Peru.System.FolderExists( newTargetUri );
            if( folderCreated )
            {
              if( m_folderTreeControl != null )
              {
                // Refreshing rebuilds the tree, and the flag stops that refresh from changing the
                // current target.
                m_bDoUpdateTargetFolderOnSelect = false;
                m_folderTreeControl.Refresh();
                m_bDoUpdateTargetFolderOnSelect = true;

                // The new folder is selected after the flag is back to true, so any selection
                // callback this raises is not ignored.
                m_folderTreeControl.SelectFolder( newTargetUri );
              }
            }
          }
          catch( Exception ex )
          {
            Log.Info( "VideoConverter.TargetFolderPage.CreateFolderButton_Click: Create folder failed\n-> " + targetString + "\n-> Exception-Type: " + ex.GetType() + "\n-> Message: " + ex.Message );
          }
          finally
          {
            // A refresh that threw must not leave tree selections ignored.
            m_bDoUpdateTargetFolderOnSelect = true;
            if( newTargetUri != null )
            {
              // Both URIs are disposed whatever happened. newTargetUri can still be null if
              // building it threw.
              newTargetUri.Dispose();
            }
            resultUri.Dispose();
          }

          // This covers both a thrown exception and a folder that is missing after the create
          // call.
          if( !folderCreated )
          {
            Log.Info( "FolderNotCreated" );
            string msgText = Lang._( "VideoConverter.TargetFolderPage.Message.FolderNotCreated",
                                     "Could not create the folder '%FOLDER%'. Do you have the permission to create folders at the selected location?" );
            // The translated text carries a %FOLDER% placeholder, replaced by the native path or,
            // if the URI could not be built, by the typed name.
            msgText = msgText.Replace( "%FOLDER%", targetString );
            VideoConverterMessagebox.ShowMessage(
              OwnerWindow,
              Lang._( "VideoConverter.MessageDialog.Caption.Information", "Information" ),
              msgText );
          }
        }
      }
      // Closes the true signal sent at the start, also after a cancelled dialog.
      if( OnNewFolderWindowOpen != null )
      {
        OnNewFolderWindowOpen( false );
      }
    }

    /// <summary>
    /// Returns false after showing a message, checking in order: a name that gives no URI, invalid
    /// characters in a local path, a path that is empty or not a folder, and a folder that already
    /// exists.
    /// </summary>
    private bool inputFolderNameDlg_OnValidateInputText( object sender, string inputText )
    {
      string targetString = inputText;
      // The using block disposes the URI on every return path, including the early returns.
      using( Uri resultUri = Utils.GetRelativePeruUriFromString( targetString, true ) )
      {
        if( resultUri == null )
        {
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( true );
          }
          VideoConverterMessagebox.ShowMessage(
            OwnerWindow,
            Lang._( "VideoConverter.MessageDialog.Caption.Information", "Information" ),
            Lang._( "VideoConverter.TargetFolderPage.Message.MissingFolderName", "Please enter a folder name." ) );
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( false );
          }
          return false; // not successful
        }
        // From here targetString is the URI's text rather than the raw input.
        targetString = resultUri.ToString();

        // make sure there are no invalid characters
        bool isLocal = string.IsNullOrEmpty( m_targetUri.Scheme ) || m_targetUri.Scheme == "file" || m_targetUri.Scheme == "shellid";
        // The check runs only for local schemes (none, file or shellid). If FixInvalidCharsInPath
        // changes the name by replacing a character with "_", the name contained an invalid
        // character.
        if( isLocal && Peru.System.FixInvalidCharsInPath( targetString, "_", false ) != targetString )
        {
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( true );
          }
          VideoConverterMessagebox.ShowMessage(
            OwnerWindow,
            Lang._( "VideoConverter.MessageDialog.Caption.Information", "Information" ),
            Lang._( "VideoConverter.TargetFolderPage.Message.FolderWithInvalidCharacters",
                    "The folder name can not contain any of the following characters:\n < > : \" | ? *" ) );
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( false );
          }
          return false; // not successful
        }

        // make sure the folder does not exists yet 
        bool bProblemPath;
        bool targetFolderExists = false;
        Uri newTargetUri = null;
        try
        {
          newTargetUri = new Uri( m_targetUri, resultUri );
          // An empty result, or one that is not a folder, counts as a problem path and is reported
          // with the URI's text.
          if( newTargetUri.IsEmpty || !newTargetUri.IsFolder )
          {
            bProblemPath = true;
            targetString = newTargetUri.ToString();
          }
          else
          {
            bProblemPath = false;
            targetString = Pathes.UriToNativePath( newTargetUri );
            targetFolderExists = Peru.System.FolderExists( newTargetUri );
          }
        }
        catch( Exception ex )
        {
          Log.Info( "inputFolderNameDlg_OnValidateInputText WARNING: " + ex.Message );
          // If building the URI threw, targetString keeps the relative name's text for the
          // message.
          bProblemPath = true;
        }
        finally
        {
          if( newTargetUri != null )
          {
            newTargetUri.Dispose();
          }
        }
        if( bProblemPath )
        {
          string msgText = Lang._( "VideoConverter.TargetFolderPage.Message.InvalidPath", "Your input results in the invalid path '%FOLDER%' for the new folder. Please enter another folder name." );
          msgText = msgText.Replace( "%FOLDER%", targetString );
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( true );
          }
          VideoConverterMessagebox.ShowMessage(
            OwnerWindow,
            Lang._( "VideoConverter.MessageDialog.Caption.Information", "Information" ),
            msgText );
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( false );
          }
          return false; // not successful
        }
        // Reached only when the path is valid, since the existence check runs only in the
        // non-problem branch.
        if( targetFolderExists )
        {
          string msgText = Lang._( "VideoConverter.TargetFolderPage.Message.FolderAlreadyExist", "The folder '%FOLDER%' already exists." );
          msgText = msgText.Replace( "%FOLDER%", targetString );
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( true );
          }
          VideoConverterMessagebox.ShowMessage(
            OwnerWindow,
            Lang._( "VideoConverter.MessageDialog.Caption.Information", "Information" ),
            msgText );
          if( OnNewFolderWindowOpen != null )
          {
            OnNewFolderWindowOpen( false );
          }
          return false; // not successful
        }
      }
      // Every check passed; the dialog may accept the name.
      return true;
    }

    public void onTreeViewItemClicked( TreeViewItemEx treeviewItemEx )
    {
      var uri = treeviewItemEx.uri;
      try
      {
        // Selection comes first and the refresh second. The flag stays true here, so selection
        // events from the refresh still update the target.
        m_folderTreeControl.SelectFolder( uri );
        m_folderTreeControl.Refresh();
      }
      catch( Exception ex )
      {
        Log.Exception( ex );
      }
    }

    public void onTreeViewItemSelected( TreeViewItemEx treeviewItemEx )
    {
      // Skips updates while CreateFolderButton_Click refreshes the tree.
      if( !m_bDoUpdateTargetFolderOnSelect )
      {
        return;
      }

      Uri uri = treeviewItemEx.uri;
      // shellid URIs are converted to file URIs so the stored target and the text box hold a file
      // path. If conversion fails or returns null, the shellid URI is kept.
      if( uri.Scheme == "shellid" )
      {
        using( var fileSysWin32 = new FileSystemWin32() )
        {
          try
          {
            Uri fileUri = fileSysWin32.ToFileUri( uri );
            if( fileUri != null )
            {
              uri = fileUri;
            }
          }
          catch( Exception ex )
          {
            Log.Warning( "TargetFolderPage.onTreeViewItemSelected - Error: " + ex.Message );
          }
        }
      }

      m_targetUri = uri;

      // Creating a folder is possible only under a non-empty target.
      createFolderButton.IsEnabled = ( m_targetUri != null && ( !m_targetUri.IsEmpty ) );

      targetFolderTextBox.Text = Pathes.UriToNativePath( uri );
    }

    private void OkButton_Click( object sender, RoutedEventArgs e )
    {
      // Same report as a double-click; m_targetUri is still null if nothing has been selected yet.
      OnFolderSelected( m_targetUri );
    }
  }
}
