/*
 * Runs the converter's main page. Users add movies by dialog or drop, and a background worker
 * loads them while a status window shows progress and offers an abort. Each movie can be played
 * back or opened in an editor, where colour, rotation and mirror changes are sent to the preview
 * live. Conversion builds an upload or encoder progress project from the unconverted items and
 * runs it on a second background worker. The two worker fields double as busy flags: while either
 * is non-null the main window refuses to close, and the convert button aborts instead of starting.
 * UpdateMovieItemInfos recomputes each item's estimated target size when items are added, the
 * quality slider moves, the format changes or the single-file box toggles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop.Constants;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop;
using MovieStudio.Interop.Profile;
using VideoConverter.Classes;
using VideoConverter.Controls;
using VideoConverter.Controls.Dialog;
using VideoConverter.Interfaces;
using VideoPreview = MovieStudio.Interop.VideoPreview;

namespace VideoConverter
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : IWizardPage
    {
        /// <summary>
        /// Shared logger for every instance of the page; it records add and load counts and
        /// swallowed worker exceptions.
        /// </summary>
        private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Backing list bound to ContentList. Its CollectionChanged handler drives the empty-list
        /// visuals and recalculates sizes on additions. Items arrive only in the add worker's
        /// completion handler on the UI thread, and leave only through the delete command.
        /// </summary>
        private readonly ObservableCollection<MovieItem> m_movieItems = new ObservableCollection<MovieItem>();
        /// <summary>
        /// Width, in WPF device-independent units, that the folder text must fit within.
        /// ClipFolderTextBoxString compares MeasureString results against it.
        /// </summary>
        private double m_fMaxTextBoxTextWidth = 235;      
        /// <summary>
        /// Progress window for the current add run. AddMovieItems creates it, the add worker
        /// advances its Value, and the completion handler hides it and clears this field.
        /// </summary>
        private StatusWindow m_statusWin;
        /// <summary>
        /// Non-null from AddMovieItems until the add run completes. MainPage_MainWindowClosing
        /// treats a non-null value as work in progress.
        /// </summary>
        private AshBackgroundWorker m_addMovieWorker;
        private SelectTargetFolderWindow m_targetFolderWindow;
        /// <summary>
        /// Controls switched off for the duration of a conversion by EnableEncodingButtons(false)
        /// and switched back on when the convert worker completes.
        /// </summary>
        private List<UIElement> m_disabledElementsDuringEncoding = new List<UIElement>();      
        /// <summary>
        /// Carrier passed from the add worker's DoWork to RunWorkerCompleted through e.Result. It
        /// holds the loaded items and the paths that failed to load.
        /// </summary>
        private class BackgroundWorkerResult
        {
            public readonly List<string> FailedItems = new List<string>();
            public readonly List<MovieItem> MovieItems = new List<MovieItem>();
        }

        /// <summary>
        /// Preview host created once in the constructor and shown in VideoPreviewPanel. Plain
        /// playback and the correction editor both use it.
        /// </summary>
        private readonly VideoPreviewHwndHost m_preview;

        /// <summary>
        /// Id of the split item that carries the colour correction effect. SendUpdatePreviewCommand
        /// appends "-0" to it to address that effect's shader parameters.
        /// </summary>
        private string m_filterItemDataId;
        /// <summary>
        /// Id of the source video item in the editor preview. Rotation and mirror commands are
        /// addressed to it.
        /// </summary>
        private string m_videoItemDataId;
        /// <summary>
        /// Item opened in the correction editor. The OK handler copies the panel values back into
        /// it, and every exit path clears it.
        /// </summary>
        private MovieItem m_editedMovieItem;
        /// <summary>
        /// Project built by StartConversion and executed by the convert worker's DoWork.
        /// </summary>
        private IProgressProject m_progressProject;
        /// <summary>
        /// Progress entries shown in ProgressList during a conversion. StartConversion treats a
        /// null or empty list as nothing to convert.
        /// </summary>
        private ObservableCollection<IProgressBaseItem> m_progressList;

        /// <summary>
        /// Non-null from StartConversion until the convert run ends. ConvertButton_Click uses it to
        /// choose between starting and aborting, and the closing handler uses it to refuse closing.
        /// </summary>
        private AshBackgroundWorker m_convertWorker;

        /// <summary>
        /// Timer to check if the preview has been stopped playing.
        /// </summary>
        private System.Windows.Forms.Timer m_previewStatusTimer;
        /// <summary>
        /// Wires the page: it binds the movie list and enables drops, restores the last target
        /// folder, clips the folder text, and subscribes to list, format and language events. It
        /// also creates the preview host, registers the controls to lock during encoding, and hooks
        /// the main window's closing event.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
           
            // Registers this page on the shared AppInfo instance before any handler can run.
            AppInfo.Instance.MainPage = this;
            
            ContentList.ItemsSource = m_movieItems;
            ContentList.AllowFileDrop = true;
            ContentList.OnFileDrop += ContentList_OnFileDrop;

            // Load last selected target uri
            var last = VideoConverter.Classes.Utils.GetRegistryStringValue(VideoConverter.Classes.GlobalDefines.REG_LAST_TARGET_FOLDER, "");
            // A remembered folder is accepted only when it parses to a "file" scheme Uri and still
            // exists. Otherwise, and also when the registry value is blank, the user's Movies
            // folder is used.
            Peru.Uri targetUri = null;

            if (!string.IsNullOrWhiteSpace(last))
            {
                Peru.Uri uri = new Peru.Uri(last);

                if (uri.Scheme.Equals("file") && Peru.System.FolderExists(uri))
                {
                    targetUri = new Peru.Uri(last);
                }
            }

            if (targetUri == null || targetUri.IsEmpty)
            {
                targetUri = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Movies);
            }

            // StartConversion later reads this shared target Uri when it builds the progress
            // project.
            AppInfo.Instance.MsbObject.TargetUri = targetUri;

            // Clip path
            FolderTextBox.Text = ClipFolderTextBoxString(targetUri);

            // Event handlers
            m_movieItems.CollectionChanged += m_movieItems_CollectionChanged;
            // Data_PropertyChanged filters these notifications down to the quality slider.
            FormatPanel.Data.PropertyChanged += Data_PropertyChanged;
            // Update here, because if no formats are available, the size of the output formatpanel may change
            FormatPanel.UpdateFromAppInfo();

            // The preview host needs the skin and effect base Uris that Moviestudio exposes.
            m_preview = new VideoPreviewHwndHost(MovieStudio.Interop.Moviestudio.Instance.PreviewSkinUri, MovieStudio.Interop.Moviestudio.Instance.EffectBaseURI);
            VideoPreviewPanel.Content = m_preview;

            // CreateSingleFileCheckBox, FormatPanel, SelectFormatButton and
            // BrowseOutputDirectoryButton are locked during encoding, because changing them
            // mid-run would change the settings the project already uses.
            m_disabledElementsDuringEncoding.Add(CreateSingleFileCheckBox);
            m_disabledElementsDuringEncoding.Add(FormatPanel);
            m_disabledElementsDuringEncoding.Add(SelectFormatButton);
            m_disabledElementsDuringEncoding.Add(BrowseOutputDirectoryButton);

            // The cast assumes the application's main window is a MainWindow. Closing it is vetoed
            // while work is running.
            MainWindow mainWindow = (MainWindow)App.Instance.MainWindow;
            mainWindow.MainWindowClosing += MainPage_MainWindowClosing;
            AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;
        }

        /// <summary>
        /// Refreshes each item's translated labels when the UI language changes. Items added later
        /// receive their labels from their own loading.
        /// </summary>
        private void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            foreach (var movieItem in m_movieItems)
            {
                movieItem.UpdateLabelsOnLanguageChange();
            }
        }

        /// <summary>
        /// Vetoes the close while either the add or the convert worker field is non-null. It first
        /// shows a message with %APPLICATION% replaced by the application name. With both fields
        /// null the close proceeds untouched.
        /// </summary>
        private void MainPage_MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (m_convertWorker != null || m_addMovieWorker != null)
            {
                string caption = Lang._("VideoConverter.MainPage.CloseDuringProcess.Caption", "Can't close %APPLICATION%");
                caption = caption.Replace("%APPLICATION%", Codeman.ApplicationName);
                 string message = Lang._("VideoConverter.MainPage.CloseDuringProcess.Message", "%APPLICATION% can't be closed at the moment, because a conversion is in progress. To exit the programm abort the conversion process first.");
                message = message.Replace("%APPLICATION%", Codeman.ApplicationName);

                VideoConverterMessagebox.ShowMessage(App.Instance.MainWindow, caption, message, false);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Sets IsEnabled on every control registered in the constructor. Pass false when a
        /// conversion starts and true when it completes.
        /// </summary>
        private void EnableEncodingButtons(bool bEnabled)
        {
            foreach (UIElement disabledElement in m_disabledElementsDuringEncoding)
            {
                disabledElement.IsEnabled = bEnabled;
            }
        }

        /// <summary>
        /// Measures the candidate text as FolderTextBox would render it, using the box's font
        /// family, style, weight, stretch and size in the current UI culture.
        /// ClipFolderTextBoxString compares only the width.
        /// </summary>
        private Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(FolderTextBox.FontFamily, FolderTextBox.FontStyle, FolderTextBox.FontWeight, FolderTextBox.FontStretch),
                FolderTextBox.FontSize,
                System.Windows.Media.Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Produces the text shown for the target folder. The full native path is returned when it
        /// fits. Otherwise the parent paths are collected from nearest to root. Working from the
        /// shortest ancestor towards the nearest, its leading prefix is replaced with "..." until
        /// the result fits or the nearest parent has been tried. The last candidate is returned
        /// even if it is still too wide.
        /// </summary>
        private string ClipFolderTextBoxString(Peru.Uri inputUri)
        {
            var strList = new List<string>();

            strList.Add(Peru.Pathes.UriToNativePath(inputUri));

            if (MeasureString(strList[0]).Width < m_fMaxTextBoxTextWidth)
                return strList[0];

            Peru.Uri parentUri = inputUri;

            // The walk stops at the first empty parent path or when a parent repeats the previous
            // one, so it ends at the root without looping.
            while (parentUri.HasParentFolder)
            {
                parentUri = parentUri.ParentFolderURI;
                string parent = Peru.Pathes.UriToNativePath(parentUri);

                if (string.IsNullOrWhiteSpace(parent) || parent.Equals(strList[strList.Count - 1]))
                    break;

                strList.Add(parent);
            }

            Size s;
            string str;
            int index = strList.Count - 1;

            // index starts at the root, the shortest ancestor, so the most text is removed first.
            // Each pass keeps the full path from one character before the end of that ancestor's
            // text. The loop runs at least once and stops once index reaches 0 or the text fits.
            do
            {
                str = "..." + strList[0].Substring(strList[index].Length - 1);
                s = MeasureString(str);
                index--;
            } while (index > 0 && m_fMaxTextBoxTextWidth < s.Width);

            return str;
        }

        /// <summary>
        /// Dropped paths may mix files and folders; AddMovieItems expands the folders.
        /// </summary>
        private void ContentList_OnFileDrop(object sender, MovieListBox.FileDropRoutedEventArgs e)
        {
            AddMovieItems(e.DroppedPaths);
        }

        /// <summary>
        /// Only quality slider changes affect the size estimates, so other FormatPanel properties
        /// are ignored here.
        /// </summary>
        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("QualitySlider"))
            {
                UpdateMovieItemInfos();
            }
        }

        /// <summary>
        /// Shows the drag hint, add button and dashed frame only while the list is empty. The
        /// corner add button appears only when the list has items and the preview is hidden, and
        /// the convert button's style follows it. SwitchToListMode calls this with null arguments
        /// just to refresh these visuals, and that path skips the size recalculation.
        /// </summary>
        private void m_movieItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DragVideosLabel.Visibility = m_movieItems.Count == 0 ? Visibility.Visible : Visibility.Hidden;
            AddFilesButton.Visibility = m_movieItems.Count == 0 ? Visibility.Visible : Visibility.Hidden;
            DashGrid.Visibility = m_movieItems.Count == 0 ? Visibility.Visible : Visibility.Hidden;
            AddFilesCornerButton.Visibility = m_movieItems.Count > 0 && VideoPreviewGrid.Visibility != Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
            if (AddFilesCornerButton.Visibility == Visibility.Visible)
            {
                ConvertButton.Style=(Style)Application.Current.Resources["VideoConverter.Style.Button.BlueIcon"];
            }
            else
            {
                ConvertButton.Style = (Style)Application.Current.Resources["VideoConverter.Style.Button.BlueIcon.Disabled"];
            }
            // New items have no size estimate yet. Removals and the null refresh call do not
            // recalculate.
            if (e != null && e.Action == NotifyCollectionChangedAction.Add)
            {
                // Infos of newly added items have to be calculated
                UpdateMovieItemInfos();
            }
        }

        #region IWizardPage Members

        /// <summary>
        /// Leaving this page is never blocked.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public string HelpTopic
        {
            get { return GlobalDefines.HelpIDMainPage; }
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        

        /// <summary>
        /// On entry, drops the theme manager and lifts any screensaver block. It also unlinks the
        /// neighbouring pages and forces a full collection, waiting for finalizers so released
        /// objects are gone before the page is used.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            Log.Info("Clear MainPage");
            AppInfo.Instance.ThemeManager = null;


            MovieStudio.Interop.Moviestudio.Instance.StopBlockScreensaver();
            Next = null;
            Prev = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {

        }

        public IWizardPage Prev
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Shows a multi-select file dialog whose single "Movies" filter lists every extension the
        /// engine reports as supported. Each extension is prefixed with "*" and joined with
        /// semicolons, so two extensions become "Movies|*a;*b" with their own text in place of a
        /// and b. Any result other than OK returns without adding anything.
        /// </summary>
        private void OpenFileDialog()
        {
            var openFileDlg = new System.Windows.Forms.OpenFileDialog();

            string extensions = "";

            // The extension collection is disposable and is released as soon as the filter string
            // is built.
            using (FileExtensions fileExtensions = MovieStudio.Interop.Moviestudio.Instance.GetFileExtensions(Filetypes.Supported))
            {
                foreach (string fileExtension in fileExtensions)
                {
                    if (extensions.Length > 0)
                    {
                        extensions += ";";
                    }
                    extensions += "*" + fileExtension;
                }
            }

            openFileDlg.Filter = "Movies|" + extensions;

            openFileDlg.Multiselect = true;
            openFileDlg.Title = Lang._("VideoConverter.ContentPage.ExplorerFile", "Select movies");

            if (openFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            Log.Info("Add movies via 'Add File'");
            AddMovieItems(openFileDlg.FileNames);
        }

        /// <summary>
        /// Only an abort request is acted on. It asks the add worker to cancel, and the worker
        /// checks for this before each file and after the last one.
        /// </summary>
        private void statusWin_ProgressAbort(bool isAbort)
        {
            if (isAbort)
            {
                if (m_addMovieWorker != null)
                {
                    m_addMovieWorker.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Expands each folder recursively into all of its files, with no extension filter, and
        /// keeps plain paths as given. It then shows a status window sized to the file count and
        /// loads the files on a cancellable background worker. Files that fail to load are reported
        /// by the completion handler rather than here.
        /// </summary>
        private void AddMovieItems(string[] files)
        {
            var resolvedFiles = new List<string>();
             
            foreach (var file in files)
            {
                if (Directory.Exists(file))
                {
                    // It's a directory

                    // Recursively process all subdirectories
                    ProcessDirectory(file, resolvedFiles);
                }
                else
                {
                    // It's a file
                    resolvedFiles.Add(file);
                }
            }

            Log.Info("addMovieItems_count:" + resolvedFiles.Count);
            // files in the main dir are automatically processed,
            // since the list is filled with files in the main dir
            m_statusWin = new StatusWindow(AppInfo.Instance.MainWindow) { Owner = Application.Current.MainWindow ,
            Maximum=resolvedFiles.Count};
           
           
            m_statusWin.ProgressAbort += statusWin_ProgressAbort;

            m_addMovieWorker = new AshBackgroundWorker();
            m_addMovieWorker.DoWork += m_addMovieWorker_DoWork;
            m_addMovieWorker.RunWorkerCompleted += m_addMovieWorker_RunWorkerCompleted;
            m_addMovieWorker.WorkerSupportsCancellation = true;
            // The worker receives its own array copy of the resolved list.
            m_addMovieWorker.RunWorkerAsync(resolvedFiles.ToArray()); 
            
            // The window is shown after the worker starts. The worker writes to m_statusWin.Value,
            // so the field must be set before RunWorkerAsync.
            m_statusWin.ShowWindow();
        }

        /// <summary>
        /// Depth-first walk: each folder's own files are added before its subfolders are visited.
        /// Every file is taken whatever its type, so unsupported files later show up as failed
        /// loads.
        /// </summary>
        private static void ProcessDirectory(string folder, List<string> resolvedFiles)
        {

            resolvedFiles.AddRange(Directory.GetFiles(folder));
            foreach (var subFolder in Directory.GetDirectories(folder))
            {
                ProcessDirectory(subFolder, resolvedFiles);
            }
        }

        /// <summary>
        /// Clears the worker field first so the window may close again, then hides and releases the
        /// status window. A cancelled run adds nothing, not even the items already loaded.
        /// Otherwise one message reports how many files failed, each failed path is logged, and the
        /// loaded items are appended. Each append raises CollectionChanged and recalculates the
        /// sizes.
        /// </summary>
        private void m_addMovieWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_addMovieWorker = null;
            if (m_statusWin != null)
            {
                m_statusWin.HideWindow();
            }
            m_statusWin = null;

            if (!e.Cancelled)
            {
                // Result is always a BackgroundWorkerResult, because DoWork assigns it before
                // doing anything that can throw.
                var result = (BackgroundWorkerResult)e.Result;

                Log.Info("Failed - MovieItems_count:" + result.FailedItems.Count);
                Log.Info("LoadOK - MovieItems_count:" + result.MovieItems.Count);

                if (result.FailedItems.Count > 0)
                {
                    string message = Lang._("VideoConverter.CodecNotSupported.Message", "Could not open %NUM% video files.\nThe format is not supported because the codec is missing on your system or the file is corrupted.");
                    // %NUM% becomes the failure count, so three failed files produce "Could not
                    // open 3 video files."
                    message = message.Replace("%NUM%", result.FailedItems.Count.ToString());
                    VideoConverterMessagebox.ShowMessage(AppInfo.Instance.MainWindow, Lang._("VideoConverter.CodecNotSupported.Caption", "Could not open video file"), message, false);
                    foreach (string file in result.FailedItems)
                    {
                       Log.Info("Can't load Movie: " + file );
                    }
                    
                }

                foreach (MovieItem movieItem in result.MovieItems)
                {
                    m_movieItems.Add(movieItem);
                }

                Log.Info("Add result.movieItems to MovieItems");
            }
        }

        /// <summary>
        /// Loads each path as a MovieItem in order. Successes go to MovieItems and failures to
        /// FailedItems, and the status window's Value rises by one per file. Cancellation is
        /// checked before each file and once more after the loop. Any exception is logged and
        /// swallowed, so the completion handler still receives the partly filled result and treats
        /// the run as not cancelled.
        /// </summary>
        private void m_addMovieWorker_DoWork(object sender, DoWorkEventArgs e)
        {
           var worker = (BackgroundWorker) sender;
            try
            {
                var result = new BackgroundWorkerResult();
                // Setting the result before the loop lets the completion handler read whatever was
                // gathered even if an exception ends the loop early.
                e.Result = result;
                var args = (string[])e.Argument;
                
                int index = 0;
                foreach (var file in args)
                {
                    // Setting e.Cancel makes RunWorkerCompleted see Cancelled and discard all
                    // results.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                        // It's a file


                        Peru.Uri inputUri = Peru.Pathes.NativePathToUri(file);
                        var movieItem = new MovieItem();
                        // Load returning false means the file could not be opened, typically
                        // because of an unsupported format or a missing codec.
                        if (movieItem.Load(inputUri))
                        {
                            result.MovieItems.Add(movieItem);
                        }
                        else
                        {
                            result.FailedItems.Add(file);
                        }
                   
                    // With four files the window shows 1, 2, 3, 4, matching the Maximum set in
                    // AddMovieItems.
                    m_statusWin.Value = ++index;
                }

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                m_addMovieWorker = null;
            }
            catch (Exception ex)
            {
                // For IO possible exceptions cf. http://msdn.microsoft.com/de-de/library/gg712316.aspx
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Removes the MovieItem passed as the command parameter and ignores any other parameter.
        /// The removal refreshes the empty-list visuals through CollectionChanged.
        /// </summary>
        private void DeleteItemClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as MovieItem;
            if (item == null)
            {
                return;
            }
            m_movieItems.Remove(item);
        }

        /// <summary>
        /// Deletion is always allowed. Marking the event handled stops the query from bubbling
        /// further.
        /// </summary>
        private void DeleteItemClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Opens the correction editor for the item. The preview plays two item datas: the source
        /// video with its rotation, and a split item over the same time range, sorted after it,
        /// carrying an empty colour correction effect plus "Original" and "Edited" labels. The
        /// panel is loaded from the item, the current values are pushed once, and later panel
        /// changes are forwarded live. A timer keeps the preview running.
        /// </summary>
        private void SettingsItemClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as MovieItem;
            if (item == null)
            {
                return;
            }

            SwitchToVideoMode(true);

            // Restores the last used player volume, or 0.75 when none was saved.
            m_preview.Preview.Volume = VideoConverter.Classes.Utils.GetRegistryDoubleValue(VideoConverter.Classes.GlobalDefines.REG_LAST_PLAYER_VOLUME, 0.75);
            var itemData = new VideoItemData();
            itemData.Init(item.SourceUri, item.Duration);
            itemData.RotationAngleRadian = item.Rotation;
            // Later rotation and mirror commands address the video item by this id.
            m_videoItemDataId = itemData.UniqueIdAsString;



            // Prepare an empty color correction effect
            var filterItemData = new SplitVideoItemData
            {
                StartTime = itemData.StartTime,
                Duration = itemData.Duration,
                SortIndex = itemData.SortIndex + 1,
                OriginalText = Lang._("VideoConverter.MainPage.OriginalVideo", "Original"),
                ConvertedText = Lang._("VideoConverter.MainPage.EditedVideo", "Edited"),
                OriginalTextColor = new MovieStudioColor(131, 200, 68, 255),
                ConvertedTextColor = new MovieStudioColor(50, 151, 222, 255)
            };
            // The effect starts with default values. The real values reach its shader through
            // SendUpdatePreviewCommand, which addresses it by the split item's id plus "-0".
            var videoColorCorrectionEffect = new VideoColorCorrectionEffect();
            filterItemData.AddEffect(videoColorCorrectionEffect);

            var itemDatas = new ItemData[2] { itemData, filterItemData };
            m_filterItemDataId = filterItemData.UniqueIdAsString;

            // Kept so that VideoPreviewPanel_OkButtonClick knows which item receives the edited
            // values.
            m_editedMovieItem = item;

            // The panel is filled before the PropertyChanged subscription below, so these
            // assignments send no commands before the preview is playing.
            VideoCorrection.CorrectionData.Brightness = item.Brightness;
            VideoCorrection.CorrectionData.Contrast = item.Contrast;
            VideoCorrection.CorrectionData.Saturation = item.Saturation;
            VideoCorrection.CorrectionData.Gamma = item.Gamma;
            VideoCorrection.CorrectionData.Sharpness = item.Sharpness;
            VideoCorrection.CorrectionData.IsMirrorH = item.IsMirrorH;
            VideoCorrection.CorrectionData.IsMirrorV = item.IsMirrorV;
            VideoCorrection.CorrectionData.Rotation = item.Rotation;

            
            m_preview.Preview.SetControlsVisible(29);
         
            m_preview.Preview.PlayItemDatas(itemDatas, 0);
            m_preview.Preview.SetControlAlwaysVisible(true);
            // A single explicit push after playback starts applies the item's stored values.
            // Mirroring is set only this way, never on the item data.
            SendUpdatePreviewCommand();
            // SwitchToListMode removes this subscription, so panel changes made outside the editor
            // don't reach the preview.
            VideoCorrection.CorrectionData.PropertyChanged += CorrectionData_PropertyChanged;
            
            StartPreviewStoppedTimerVideoEditor();
        }

        /// <summary>
        /// Any panel property change resends the full set of shader, rotation and mirror values.
        /// </summary>
        void CorrectionData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SendUpdatePreviewCommand();
        }

        /// <summary>
        /// Sends three commands: the five shader parameters to the correction effect of the split
        /// item, then rotation and then mirroring to the video item. The slider values pass through
        /// the same Utils.Calculate functions that PlayMovieClicked uses, so the editor preview and
        /// plain playback show the same result.
        /// </summary>
        private void SendUpdatePreviewCommand()
        {
            var command = new VideoPreview.SetShaderParameterCommand(m_filterItemDataId + "-0");

            command.AddParameter("fAmount", VideoConverter.Classes.Utils.CalculateSharpness(VideoCorrection.CorrectionData.Sharpness));
            command.AddParameter("fSaturation", VideoConverter.Classes.Utils.CalculateSaturation(VideoCorrection.CorrectionData.Saturation));
            command.AddParameter("fContrast", VideoConverter.Classes.Utils.CalculateContrast(VideoCorrection.CorrectionData.Contrast));
            command.AddParameter("fBrightness", VideoConverter.Classes.Utils.CalculateBrightness(VideoCorrection.CorrectionData.Brightness));
            command.AddParameter("fGamma", VideoConverter.Classes.Utils.CalculateGamma(VideoCorrection.CorrectionData.Gamma));

            m_preview.Preview.ProcessCommand(command);

            var rotateCommand = new VideoPreview.SetVideoRotationCommand(m_videoItemDataId);
            rotateCommand.RotationRadians = VideoCorrection.CorrectionData.Rotation;

            m_preview.Preview.ProcessCommand(rotateCommand);

            var mirrorCommand = new VideoPreview.SetVideoMirrorCommand(m_videoItemDataId);
            mirrorCommand.IsMirrorV = VideoCorrection.CorrectionData.IsMirrorV;
            mirrorCommand.IsMirrorH = VideoCorrection.CorrectionData.IsMirrorH;

            m_preview.Preview.ProcessCommand(mirrorCommand);

        }

        /// <summary>
        /// Polls every 250 ms while the editor is open. It waits until the preview reports being in
        /// preview, and does nothing at the beginning or end of the clip. At any other position it
        /// calls Play. This timer never stops itself; SwitchToListMode stops it and drops the
        /// reference.
        /// </summary>
        private void StartPreviewStoppedTimerVideoEditor()
        {
            m_previewStatusTimer = new System.Windows.Forms.Timer();
            m_previewStatusTimer.Tick += delegate(object timer, EventArgs args)
            {
                if (!m_preview.Preview.QueryBoolAttribute(VideoPreview.VideoPreview.Attribute.InPreview))
                {
                    // Not in preview --> maybe because the play command has not yet arrived.
                    // Could cause an endless loop, since the next tick can happen before the play command
                    // has been distributed in the VideoPreviewStream thread

                    return;
                }

                if (m_preview.Preview.QueryBoolAttribute(VideoPreview.VideoPreview.Attribute.Preview_BofReached)
                    || m_preview.Preview.QueryBoolAttribute(VideoPreview.VideoPreview.Attribute.Preview_EofReached))
                {
                    return;
                }

                m_preview.Preview.Play();
            };
            m_previewStatusTimer.Interval = 250; // 4 Hz
            m_previewStatusTimer.Start();
        }


        /// <summary>
        /// During plain playback, the first tick that finds the preview at the end of the clip saves
        /// the volume and returns to the list, then stops this timer.
        /// </summary>
        private void StartPreviewStoppedTimer()
        {
            m_previewStatusTimer = new System.Windows.Forms.Timer();
            m_previewStatusTimer.Tick += delegate(object timer, EventArgs args)
                                             {
                                                 if (!m_preview.Preview.QueryBoolAttribute(VideoPreview.VideoPreview.Attribute.InPreview))
                                                 {
                                                     // Not in preview --> maybe because the play command has not yet arrived.
                                                     // Could cause an endless loop, since the next tick can happen before the play command
                                                     // has been distributed in the VideoPreviewStream thread

                                                     return;
                                                 }

                                                 // Ticks keep returning until the end of the clip is
                                                 // reached.
                                                 if (!m_preview.Preview.QueryBoolAttribute(VideoPreview.VideoPreview.Attribute.Preview_EofReached))
                                                 {
                                                     // Still playing
                                                     return;
                                                 }

                                                 // The volume is stored so the next preview, in
                                                 // either mode, starts at it.
                                                 VideoConverter.Classes.Utils.SetRegistryDoubleValue(VideoConverter.Classes.GlobalDefines.REG_LAST_PLAYER_VOLUME, m_preview.Preview.Volume);
                                                 SwitchToListMode();
                                                 ((System.Windows.Forms.Timer) timer).Stop();
                                             };
            m_previewStatusTimer.Interval = 250; // 4 Hz
            m_previewStatusTimer.Start();
        }


        /// <summary>
        /// Plays the item with its stored corrections built directly into the item data: rotation,
        /// both mirror flags and a colour effect holding the computed values. No live commands are
        /// needed in this mode. The output format panel stays visible, and a timer returns to the
        /// list when the clip ends.
        /// </summary>
        private void PlayMovieClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var item = e.Parameter as MovieItem;
            if (item == null)
            {
                return;
            }

            SwitchToVideoMode(false);

            m_preview.Preview.Volume = VideoConverter.Classes.Utils.GetRegistryDoubleValue(VideoConverter.Classes.GlobalDefines.REG_LAST_PLAYER_VOLUME, 0.75);
            var itemData = new VideoItemData();
            itemData.Init(item.SourceUri, item.Duration);
            itemData.RotationAngleRadian = item.Rotation;
            itemData.IsMirrorVertical    = item.IsMirrorV;
            itemData.IsMirrorHorizontal  = item.IsMirrorH;

            // Each slider value passes through the same conversion SendUpdatePreviewCommand uses
            // for the editor preview.
            var videoColorCorrectionEffect = new VideoColorCorrectionEffect
                                                 {
                                                     Sharpness = VideoConverter.Classes.Utils.CalculateSharpness(item.Sharpness),
                                                     Brightness = VideoConverter.Classes.Utils.CalculateBrightness(item.Brightness),
                                                     Contrast = VideoConverter.Classes.Utils.CalculateContrast(item.Contrast),
                                                     Gamma = VideoConverter.Classes.Utils.CalculateGamma(item.Gamma),
                                                     Saturation = VideoConverter.Classes.Utils.CalculateSaturation(item.Saturation)
                                                 };
                                                 
            

            itemData.AddEffect(videoColorCorrectionEffect);

            var itemDatas = new ItemData[] { itemData };
            
            m_preview.Preview.SetControlsVisible(31);
            m_preview.Preview.PlayItemDatas(itemDatas, 0);
            m_preview.Preview.SetControlAlwaysVisible(true);
            // The playback timer replaces any previous m_previewStatusTimer reference.
            StartPreviewStoppedTimer();
        }

       

        /// <summary>
        /// Leaves preview or editor mode. It detaches the correction handler, forgets the edited
        /// item and refreshes the list visuals through the CollectionChanged handler. It then shows
        /// the list and format panels, hides the preview and correction grids, and stops both the
        /// preview and the status timer. The format, folder and convert actions call it first, so
        /// their dialogs and progress never overlap a running preview.
        /// </summary>
        private void SwitchToListMode()
        {
            VideoCorrection.CorrectionData.PropertyChanged -= CorrectionData_PropertyChanged;
            m_editedMovieItem = null;
            m_movieItems_CollectionChanged(null, null);
            OutputFormatGrid.Visibility = Visibility.Visible;
            ContentList.Visibility = Visibility.Visible;
            VideoPreviewGrid.Visibility = Visibility.Hidden;
            VideoCorrectionGrid.Visibility = Visibility.Hidden;
            // Repeats the corner button and convert button rules for the case where the list was
            // already visible.
            AddFilesCornerButton.Visibility = m_movieItems.Any() ? Visibility.Visible : Visibility.Hidden;
            ConvertButton.Style = m_movieItems.Any() ? (Style)Application.Current.Resources["VideoConverter.Style.Button.BlueIcon"] : (Style)Application.Current.Resources["VideoConverter.Style.Button.BlueIcon.Disabled"];
            m_preview.Preview.Stop();
            if (m_previewStatusTimer != null)
            {
                m_previewStatusTimer.Stop();
            }
            m_previewStatusTimer = null;
        }

        /// <summary>
        /// Hides the list and shows the preview. The editor variant swaps the output format grid
        /// for the correction grid. Plain playback keeps the format grid and hides the correction
        /// grid.
        /// </summary>
        private void SwitchToVideoMode(bool bShowEditorPanel)
        {
            ContentList.Visibility = Visibility.Hidden;
            VideoPreviewGrid.Visibility = Visibility.Visible;          
            VideoCorrectionGrid.Visibility = bShowEditorPanel ? Visibility.Visible : Visibility.Hidden;
            OutputFormatGrid.Visibility = bShowEditorPanel ? Visibility.Hidden : Visibility.Visible;
            AddFilesCornerButton.Visibility = Visibility.Hidden;
            ConvertButton.Style = (Style)Application.Current.Resources["VideoConverter.Style.Button.BlueIcon.Border"];
        }

        /// <summary>
        /// Shows an encoder logo for the current format's first profile. The CUDA logo appears when
        /// the video is H264, the X264 feature is enabled and NvEnc support is Available.
        /// Otherwise, if Intel support is Available, the Intel logo appears for H264 with X264
        /// enabled or for MPEG-2 with MPEG-2 enabled. A missing format, profile or video leaves
        /// both logos unchanged.
        /// </summary>
        public void ShowCudaLogo()
        {
            if (AppInfo.Instance.MsbObject.Format == null)
            {
                return;
            }

            using (Profile profile = AppInfo.Instance.MsbObject.Format.GetProfile(0))
            {
                if (profile == null)
                {
                    return;
                }
                using (Video video = profile.Video)
                {
                    if (video == null)
                    {
                        return;
                    }

                    if (video.VideoType == Video.VideoTypeEnum.eVideoTypeH264 && MovieStudio.Interop.Moviestudio.Instance.GetFeatures().X264Enabled && MovieStudio.Interop.Moviestudio.Instance.NvEncSupport == MovieStudioNvEncSupport.Available)
                    {
                        cudaLogoBorder.Visibility = Visibility.Visible;
                        cudaLogoBorder.BeginStoryboard((Storyboard) Resources["fadeIn"]);
                    }


                    // The CUDA check runs first, and this branch requires the CUDA logo to be
                    // hidden, so at most one logo is started per call.
                    if (MovieStudio.Interop.Moviestudio.Instance.IntelEncSupport == MovieStudioNvEncSupport.Available && cudaLogoBorder.Visibility!=Visibility.Visible)
                    {
                        // && binds tighter than ||, so this reads as (H264 and X264 enabled) or
                        // (MPEG-2 and MPEG-2 enabled).
                        if (video.VideoType == Video.VideoTypeEnum.eVideoTypeH264 && MovieStudio.Interop.Moviestudio.Instance.GetFeatures().X264Enabled
                            || video.VideoType == Video.VideoTypeEnum.eVideoTypeMpeg2 && MovieStudio.Interop.Moviestudio.Instance.GetFeatures().Mpeg2Enabled)
                        {
                            intelLogoBorder.Visibility = Visibility.Visible;
                            intelLogoBorder.BeginStoryboard((Storyboard)Resources["fadeIn"]);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Fades out whichever logos are visible, but only when the X264 or MPEG-2 feature is
        /// enabled. A clone of the "fadeOut" storyboard is used so the Completed handler attaches
        /// to this run only, and that handler collapses both logos.
        /// </summary>
        public void HideCudaLogo()
        {
            if (MovieStudio.Interop.Moviestudio.Instance.GetFeatures().X264Enabled || MovieStudio.Interop.Moviestudio.Instance.GetFeatures().Mpeg2Enabled)
            {
                var fadeOut = ((Storyboard)Resources["fadeOut"]).Clone();
                fadeOut.Completed += (s, e) =>
                                     {
                                         {
                                             cudaLogoBorder.Visibility = Visibility.Collapsed;
                                             intelLogoBorder.Visibility = Visibility.Collapsed;
                                         }
                                     };
                if (cudaLogoBorder.Visibility == Visibility.Visible)
                    cudaLogoBorder.BeginStoryboard(fadeOut);
                if (intelLogoBorder.Visibility == Visibility.Visible)
                    intelLogoBorder.BeginStoryboard(fadeOut);
            }
        }


        /// <summary>
        /// Playback is always allowed, and the query is marked handled.
        /// </summary>
        private void PlayMovieClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Called when the format selection window closes. If a format was chosen, every item is
        /// marked unconverted so the next conversion includes it again. In both cases the
        /// background blur is removed, the format panel reloads from AppInfo and the sizes are
        /// recalculated.
        /// </summary>
        private void OnFormatSelectionWindowClosed(bool bFormatSelected)
        {
            if (bFormatSelected)
            {
                foreach (var movie in m_movieItems)
                {
                    movie.IsConverted = false;
                }
            }
            ((MainWindow)Application.Current.MainWindow).RevertBackground();
            FormatPanel.UpdateFromAppInfo();
            UpdateMovieItemInfos();
        }

        /// <summary>
        /// Fills each item's TargetSize and either ConvertedAudioBitrate or ConvertedResolution for
        /// the current format. Audio formats derive the size from duration and bitrate. Video
        /// formats interpolate between a bitrate calculator's minimum and maximum sizes using the
        /// quality slider. In single-file mode every item shows the estimate for the combined
        /// output, so all items show the same figure.
        /// </summary>
        private void UpdateMovieItemInfos()
        {
            MovieStudio.Interop.Profile.MediaFormat mediaFormat = AppInfo.Instance.MsbObject.Format;
            // A null IsChecked counts as unchecked.
            bool bSingleFile = CreateSingleFileCheckBox.IsChecked != null && (bool) CreateSingleFileCheckBox.IsChecked;

            double fTotalTimeSec = 0;
            if (bSingleFile)
            {
                // In single-file mode the total of all durations is used for every item. Otherwise
                // each loop pass replaces it with the item's own duration.
                fTotalTimeSec = m_movieItems.Sum(movieItem => movieItem.Duration);
            }
            if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)
            {

                foreach (var movieItem in m_movieItems)
                {
                    if (!bSingleFile)
                    {
                        fTotalTimeSec = movieItem.Duration;
                    }
                    movieItem.IsSingleFile = bSingleFile;
                    using (var profile=mediaFormat.GetProfile(0))
                    using (var audio = profile.Audio)
                    {
                        // The quality slider selects which audio quality index, and therefore
                        // which bitrate, of the format's first profile is used.
                        int nAudioQualityIndex = VideoConverter.Classes.Utils.GetBestQualityIndexForAudio(audio, FormatPanel.Data.QualitySlider);
                        using (AudioQuality audioQuality = audio.GetAudioQuality(nAudioQualityIndex))
                        {
                            int nBitrate = audioQuality.Bitrate; // kBit per second
                            // Duration in seconds times kbit/s
                            // divided by 8 gives KByte: 60 s at 128 kbit/s gives 960, so this
                            // shows 1MB for a one-minute clip.
                            double fSize = fTotalTimeSec*nBitrate/8; // KByte
                            // The truncation can give 0; for example 10 s at 128 kbit/s is 160
                            // KByte, which becomes 0 MB and is raised to 1.
                            int nSizeInMB = (int) (fSize/1024);
                            if (nSizeInMB == 0)
                            {
                                nSizeInMB = 1;
                            }
                            movieItem.TargetSize = nSizeInMB + "MB";
                            movieItem.ConvertedResolution = null;
                            movieItem.ConvertedAudioBitrate = nBitrate + "Kbit";
                        }
                    }
                }
            }
            else
            {
                // An explicitly chosen profile index wins. Otherwise profile stays null until one
                // is picked automatically from an item's resolution.
                var formatProfile = AppInfo.Instance.MsbObject.Profile;
                Profile profile = null;
                if (formatProfile != null)
                {
                    profile = mediaFormat.GetProfile(formatProfile.ProfileIndex);
                }
                int nResWidth = 0;
                int nResHeight = 0;
                int nFrameRateNum = 0;
                int nFrameRateDen = 0;

                // Single-file mode takes the resolution and frame rate from the first item for the
                // whole output. If no profile can be found, the method returns and every item
                // keeps its previous values.
                if (bSingleFile && m_movieItems.Any())
                {
                    VideoConverter.Classes.Utils.GetTargetResolution(mediaFormat, profile, m_movieItems[0].SquarePixelWidth, m_movieItems[0].SquarePixelHeight, out nResWidth, out nResHeight);
                    if (profile == null)
                    {
                        // If no selection for resolution has been made --> Select automatically for current movie
                        profile = mediaFormat.GetProfile(VideoConverter.Classes.Utils.GetBestProfileIndexForResolution(mediaFormat, m_movieItems[0].SquarePixelWidth, m_movieItems[0].SquarePixelHeight));
                    }

                    if (profile == null)
                    {
                        // No profile available
                        return;
                    }
                    nFrameRateNum = m_movieItems[0].FrameRateNum;
                    nFrameRateDen = m_movieItems[0].FrameRateDen;
                }

                foreach (var movieItem in m_movieItems)
                {
                    movieItem.IsSingleFile = bSingleFile;
                    if (bSingleFile)
                    {
                        movieItem.ConvertedResolution = nResWidth + " x " + nResHeight;
                        movieItem.ConvertedAudioBitrate = null;
                    }
                    else
                    {
                        // In per-file mode the first item that needs an automatic profile picks it
                        // from its own resolution. Later items reuse that same profile.
                        VideoConverter.Classes.Utils.GetTargetResolution(mediaFormat, profile, movieItem.SquarePixelWidth,
                                                       movieItem.SquarePixelHeight, out nResWidth, out nResHeight);
                        movieItem.ConvertedResolution = nResWidth + " x " + nResHeight;
                        movieItem.ConvertedAudioBitrate =null;
                            
                        if (profile == null)
                        {
                            // If no selection for resolution has been made --> select automatically for current movie
                            profile =
                                mediaFormat.GetProfile(
                                    VideoConverter.Classes.Utils.GetBestProfileIndexForResolution(mediaFormat, movieItem.SquarePixelWidth,
                                                                           movieItem.SquarePixelHeight));
                        }
                        fTotalTimeSec = movieItem.Duration;
                        nFrameRateNum = movieItem.FrameRateNum;
                        nFrameRateDen = movieItem.FrameRateDen;
                    }
                    // An item with no usable profile keeps its previous size text.
                    if (profile == null)
                    {
                        continue;
                    }
                    using (var audio = profile.Audio)
                    using(var video = profile.Video)
                    using (VideoAspect videoAspect = VideoConverter.Classes.Utils.GetVideoAspect(video, VideoConverter.Classes.Utils.IsMostly169(movieItem.SquarePixelWidth, movieItem.SquarePixelHeight)))
                    using (var bitrateCalculator = new BitrateCalculator(videoAspect, audio, fTotalTimeSec, nFrameRateNum, nFrameRateDen, 2))
                    {
                        // The slider interpolates linearly between the calculator's two sizes, and
                        // the result is rounded to the nearest MB with a minimum of 1. For
                        // example, a MinSize of 10, a MaxSize of 50 and a slider of 0.25 give
                        // 20.0, shown as "20MB".
                        double fSize = bitrateCalculator.MinSize + (bitrateCalculator.MaxSize - bitrateCalculator.MinSize)*FormatPanel.Data.QualitySlider;
                        int nSizeInMB = (int) (0.5 + fSize);
                        if (nSizeInMB == 0)
                        {
                            nSizeInMB = 1;
                        }
                        movieItem.TargetSize = nSizeInMB + "MB";
                    }
                }
                // Disposes the profile once, after all items have been processed.
                if (profile != null)
                {
                    profile.Dispose();
                }
            }
        }

        /// <summary>
        /// Leaves preview mode, blurs the main window and opens a new format selection window each
        /// time, with OnFormatSelectionWindowClosed as its callback. The window's right edge lines
        /// up with the button's right edge and its top sits just below the button. For example,
        /// with the main window at left 100 and the button at x 700 with width 150, the window's
        /// left is 100 + 700 + 150 - 1000 = -50.
        /// </summary>
        private void SelectFormatButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchToListMode();
            ((MainWindow)Application.Current.MainWindow).BlurBackground();
            var selectionWindow = new FormatSelectionWindow(OnFormatSelectionWindowClosed)
                                       {
                                           Width = 1000,
                                           Height = 500,
                                           Topmost = true,
                                           ShowInTaskbar = false
                                       };
            
            
            // Show window on top of the "Select Format" button
            var source = (Button) sender;

            System.Windows.Point p =
                source.TransformToAncestor(Application.Current.MainWindow)
                .Transform(new System.Windows.Point(0, 0));
            selectionWindow.Left = Application.Current.MainWindow.Left + p.X + source.ActualWidth-selectionWindow.Width;
            selectionWindow.Top = Application.Current.MainWindow.Top + p.Y + source.ActualHeight;
            selectionWindow.Show();

        }

        /// <summary>
        /// Called when the folder window closes. It re-clips the folder text from the shared
        /// TargetUri and removes the background blur.
        /// </summary>
        private void OnTargetWindowClosed()
        {
            FolderTextBox.Text = ClipFolderTextBoxString(AppInfo.Instance.MsbObject.TargetUri);
            ((MainWindow)Application.Current.MainWindow).RevertBackground();
        }
        /// <summary>
        /// Leaves preview mode, blurs the background and shows the folder window. The window is
        /// created on the first click and reused afterwards. It is placed 5 units in from the main
        /// window's right edge, with its bottom edge at the top of the Browse button.
        /// </summary>
        private void BrowseOutputDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchToListMode();
            ((MainWindow)Application.Current.MainWindow).BlurBackground();
            if (m_targetFolderWindow == null)
            {
                m_targetFolderWindow = new SelectTargetFolderWindow(OnTargetWindowClosed)
                    {
                        Width = 600,
                        Height = 400,
                        Topmost = true,
                        ShowInTaskbar = false
                    };
            }
            // Show window on top of the "Browse..." button

            var source = (Button) sender;
            System.Windows.Point p;
            p = source.TransformToAncestor(Application.Current.MainWindow)
                         .Transform(new System.Windows.Point(0, 0));
            m_targetFolderWindow.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth - m_targetFolderWindow.Width-5;
            m_targetFolderWindow.Top = Application.Current.MainWindow.Top + p.Y - m_targetFolderWindow.Height;
            m_targetFolderWindow.Show();
        }

        /// <summary>
        /// Releases the folder window's resources if it was ever created.
        /// </summary>
        public void Deinit()
        {
            if (m_targetFolderWindow != null)
            {
                m_targetFolderWindow.Deinit();
            }

        }

        /// <summary>
        /// The button starts a conversion when no convert worker exists, and aborts the running one
        /// otherwise.
        /// </summary>
        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_convertWorker == null)
            {
                StartConversion();
            }
            else
            {
                AbortConversion();
            }
        }

        /// <summary>
        /// Only requests cancellation. The running project learns of it by polling
        /// project_IsProgressAbort.
        /// </summary>
        private void AbortConversion()
        {
            if (m_convertWorker != null)
            {
                m_convertWorker.CancelAsync();
            }

        }

        /// <summary>
        /// Collects the unconverted items into the shared MovieItemList for the convert, device,
        /// gaming, upload and audio subtypes. It then builds an upload project or an encoder
        /// project over them. Any other subtype, or an empty progress list, shows the "No movie
        /// added" message and starts nothing. On success it locks the settings, blocks the
        /// screensaver, starts the worker and swaps the list for the progress view.
        /// </summary>
        private void StartConversion()
        {
            m_progressList = null;
           
            if (AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Convert 
                || AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Device
                || AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Gaming
                || AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Upload 
                || AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)
            {
                AppInfo.Instance.MsbObject.MovieItemList.Clear();
                foreach (var movieItem in m_movieItems)
                {
                    if (!movieItem.IsConverted)
                    {
                        AppInfo.Instance.MsbObject.MovieItemList.Add(movieItem);
                    }
                }
                // Remains -1 for every subtype except audio conversion. The encoder project
                // receives it, and the check below uses it to tell video from audio.
                int nAudioQualityIndex = -1;
                if (AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)
                {
                    using (Profile profile = AppInfo.Instance.MsbObject.Format.GetProfile(0))
                    using (Audio audio = profile.Audio)
                    {
                        nAudioQualityIndex = VideoConverter.Classes.Utils.GetBestQualityIndexForAudio(audio, FormatPanel.Data.QualitySlider);
                    }
                }
                // CompleteDuration holds the summed duration of the items being converted, not of
                // the whole list.
                AppInfo.Instance.CompleteDuration = AppInfo.Instance.MsbObject.MovieItemList.Sum(movieItem => movieItem.Duration);
                if (AppInfo.Instance.MsbObject.MovieItemList.Any() && AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Upload)
                {
                    // Upload formats convert with their chosen (or first) profile, then send each file
                    // to the portal named by the format's TextId.
                    m_progressList = new ObservableCollection<IProgressBaseItem>();
                    FormatProfile uploadProfile = AppInfo.Instance.MsbObject.Profile;
                    if (uploadProfile == null)
                    {
                        using (Profile profile = AppInfo.Instance.MsbObject.Format.GetProfile(0))
                        {
                            // Without a chosen profile, one is built from the format's first
                            // profile.
                            uploadProfile = new FormatProfile(profile.Text, profile.TranslatedText, profile.IconName, 0, 1.0, profile.ProfileType, true);
                        }
                    }
                    // The video encode reads the profile's quality; the slider sets it.
                    uploadProfile.Quality = FormatPanel.Data.QualitySlider;
                    // The portal name is the format's TextId in lower case.
                    var project = new ProgressUploadProject(AppInfo.Instance.MsbObject.Format.TextId.ToLowerInvariant(), AppInfo.Instance.MsbObject.MovieItemList, m_progressList, uploadProfile, AppInfo.Instance.MsbObject.TargetUri);
                    project.IsProgressAbort += project_IsProgressAbort;
                    m_progressProject = project;
                }
                else if (AppInfo.Instance.MsbObject.MovieItemList.Any())
                {
                    m_progressList = new ObservableCollection<IProgressBaseItem>();
                    var project = new ProgressVideoEncoderProject(AppInfo.Instance.MsbObject.MovieItemList, m_progressList, AppInfo.Instance.MsbObject.Format, AppInfo.Instance.MsbObject.Profile, AppInfo.Instance.MsbObject.TargetUri, nAudioQualityIndex, CreateSingleFileCheckBox.IsChecked != null && (bool) CreateSingleFileCheckBox.IsChecked);
                    project.IsProgressAbort += project_IsProgressAbort;
                    m_progressProject = project;
                    // The video encode reads each item's profile quality; the slider sets it.
                    if (nAudioQualityIndex < 0)
                    {
                        // Walks the entries present in m_progressList right after the project is
                        // constructed.
                        foreach (IProgressBaseItem progressItem in m_progressList)
                        {
                            progressItem.Profile.Quality = FormatPanel.Data.QualitySlider;
                        }
                    }
                }
            }

            if (m_progressList == null || !m_progressList.Any())
            {
                VideoConverterMessagebox.ShowMessage(Application.Current.MainWindow, Lang._("VideoConverter.MainPage.NoMovieAdded.Caption", "No movie added"), Lang._("VideoConverter.MainPage.NoMovieAdded.Message", "Please add at least one movie"), false);
                return;
            }

            // Any open preview is stopped before the encoding UI takes over.
            SwitchToListMode();
            EnableEncodingButtons(false);
            MovieStudio.Interop.Moviestudio.Instance.StartBlockScreensaver();


            m_convertWorker = new AshBackgroundWorker();
            m_convertWorker.DoWork += m_convertWorker_DoWork;
            m_convertWorker.RunWorkerCompleted += m_convertWorker_RunWorkerCompleted;
            m_convertWorker.WorkerSupportsCancellation = true;
            
            m_convertWorker.RunWorkerAsync();
            // From here on m_convertWorker is non-null, so the same button aborts.
            ConvertButton.Content = Lang._to("VideoConverter.MainPage.Abort", "Abort", ConvertButton, ContentControl.ContentProperty);
            ProgressList.ItemsSource = m_progressList;
            ProgressList.Visibility = Visibility.Visible;
            ContentList.Visibility = Visibility.Hidden;
            AddFilesCornerButton.Visibility = Visibility.Hidden;
            ConvertButton.Style = (Style) Application.Current.Resources["VideoConverter.Style.Button.BlueIcon"];
            ShowCudaLogo();
        }

        /// <summary>
        /// Polled by the running project. It returns true only while a worker exists and has a
        /// pending cancellation.
        /// </summary>
        private bool project_IsProgressAbort()
        {
            return (m_convertWorker != null && m_convertWorker.CancellationPending);
        }

        /// <summary>
        /// Restores the idle UI: it lifts the screensaver block, re-enables settings, resets the
        /// button text and style, swaps the progress view back for the list and fades the logos.
        /// Cancelled is true both for a user abort and when the project's Run returned false. Only
        /// a run that was not cancelled may shut down Windows, and only if the shutdown box is
        /// checked.
        /// </summary>
        private void m_convertWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MovieStudio.Interop.Moviestudio.Instance.StopBlockScreensaver();
            EnableEncodingButtons(true);

            ConvertButton.Content = Lang._to("VideoConverter.MainPage.Convert", "Convert", ConvertButton, ContentControl.ContentProperty);
            ProgressList.ItemsSource = null;
            ProgressList.Visibility = Visibility.Hidden;
            ContentList.Visibility = Visibility.Visible;
            AddFilesCornerButton.Visibility = Visibility.Visible;
            ConvertButton.Style = (Style) Application.Current.Resources["VideoConverter.Style.Button.BlueIcon"];
            HideCudaLogo();
            if (!e.Cancelled)
            {
                // Success
                bool? doShut = ShutdownCheckBox.IsChecked;
                if (doShut != null && (bool) doShut)
                {
                    App.Instance.ShutdownWindows();
                }
            }
        }

        /// <summary>
        /// Runs the project on the worker thread. A false result, or having no project at all, is
        /// reported as cancelled.
        /// </summary>
        private void m_convertWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool bSuccess = false;
            if (m_progressProject != null)
            {
                bSuccess = m_progressProject.Run(e);
            }

            if (!bSuccess)
            {
                e.Cancel = true;
            }
            m_convertWorker = null;
        }

        /// <summary>
        /// Opens the file dialog; any files it returns are loaded through AddMovieItems.
        /// </summary>
        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog();
        }

        /// <summary>
        /// Copies every correction panel value into the item and marks it unconverted, so the next
        /// conversion includes it again.
        /// </summary>
        private void UpdateMovieItem(MovieItem item)
        {
            item.Saturation = VideoCorrection.CorrectionData.Saturation;
            item.Brightness = VideoCorrection.CorrectionData.Brightness;
            item.Gamma = VideoCorrection.CorrectionData.Gamma;
            item.Sharpness = VideoCorrection.CorrectionData.Sharpness;
            item.Contrast = VideoCorrection.CorrectionData.Contrast;
            item.Rotation = VideoCorrection.CorrectionData.Rotation;
            item.IsMirrorH = VideoCorrection.CorrectionData.IsMirrorH;
            item.IsMirrorV = VideoCorrection.CorrectionData.IsMirrorV;
            item.IsConverted = false;
        }

        /// <summary>
        /// Applies the editor values to the edited item and, when "apply to all" is set, to every
        /// item in the list. It then returns to list mode.
        /// </summary>
        private void VideoPreviewPanel_OkButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateMovieItem(m_editedMovieItem);
            if (VideoCorrection.CorrectionData.ShouldApplyToAllVideos)
            {
                foreach (var item in m_movieItems)
                {
                    UpdateMovieItem(item);
                }
            }
            m_editedMovieItem = null;
            SwitchToListMode();
        }

        /// <summary>
        /// Discards the editor values. The item keeps the values it had before the editor opened.
        /// </summary>
        private void VideoPreviewPanel_CancelButtonClick(object sender, RoutedEventArgs e)
        {
            m_editedMovieItem = null;
            SwitchToListMode();
        }

        /// <summary>
        /// Single-file mode changes both the durations and the resolutions used in the estimates.
        /// </summary>
        private void CreateSingleFileCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateMovieItemInfos();
        }
    }
}
