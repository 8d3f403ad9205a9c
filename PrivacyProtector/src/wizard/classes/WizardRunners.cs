/*
 * Builds the application's task screens and places each one as the single child of a host Border.
 * The wizard runners follow one pattern. They create a flow-specific data object and load its
 * defaults, then fill in localized texts and an icon. Next they create pages that all share that
 * object, number the pages, and link them with Next and Prev. The first page goes to createWizard,
 * which attaches the help, abort and finish handlers and the transition storyboards, then walks
 * the Next chain so that every abortable page reports progress. A static handler turns those
 * reports into navigation button states. The remaining runners show a single page with no wizard
 * around it.
 */
namespace PrivacyProtector.wizard.classes {
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Ash_Lang2.Interop;
    using Common;
    using Common.Wizard;
    using PrivacyProtector;
    using PrivacyProtector.classes;
    using PrivacyProtector.wizard.pages;
    using Peru;
    using System.Resources;

    /// <summary>
    /// Holds only static methods and no fields, so all per-run state lives in the data object and
    /// wizard each runner creates.
    /// </summary>
    [DesignerCategory("Code")]
    class WizardRunners {
        /// <summary>
        /// Encrypt-to-folder flow with four pages: file selection, destination, password and
        /// options, then the encryption status page that runs the worker.
        /// </summary>
        public static void doEncryptDataWizard(Border parentWindow, IMainWindow mainWindow) {
            EncryptionData data = new EncryptionData(Globals.REG_ENCRYPT_BASEKEY);
            // Any value this gives to the properties assigned below is replaced by those
            // assignments, because they come after it.
            data.InitDefaultValues();

            // Texts & Images
            data.NoFilesSelectedErrorText = Lang._("PrivacyProtector.FileSelectorPage.NoFilesEncryption.Text",
                "Please select at least one file or non-empty folder to be encrypted.");
            data.NoFilesSelectedErrorCaption = Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption",
                "No file selected");
            data.FinishedSuccessCaption = Lang._("PrivacyProtector.Encryption.Finish.Caption",
                "Encryption finished.");
            data.FinishedSuccessMessage = Lang._("PrivacyProtector.Encryption.Finish.Message",
                "The encryption process was successfully finished.");
            data.PageMainTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.MainTitle",
                "Encrypt data");
            data.PageSubTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.SubTitle",
                "Encrypt important data");
            // The resource indexer returns an object, so this cast throws if the resource under
            // this key is not an ImageSource.
            data.TitlePageIcon = (ImageSource)Application.Current.Resources["Wizard.TitlebarIcon.Encrypt"];

            data.FileSelectionPageDescription = Lang._("PrivacyProtector.Encryption.FileSelectorPage.Description",
                "Please select files or folders...");
            data.DestinationPageDescription = Lang._("PrivacyProtector.Encryption.DestinationPage.Description",
                "Please select a folder...");
            data.PasswordPageDescription = Lang._("PrivacyProtector.Encryption.PasswordAndOptionsPage.Description",
                "Please enter a password that will be used for encryption. You can also select a file that will be used as a key file or attach a security key.");
            data.CryptStatusPageDescription = Lang._("PrivacyProtector.Encryption.CryptStatusPage.Description",
                "Your encrypted data is generated");
            // The same page classes are reused by several runners, so this mode value and the data
            // object's type are what tell one flow from another here.
            data.wizardMode = WizardBaseData.WizardMode.wm_EncryptFiles;

            // create pages
            FileSelectorPage page1 = new FileSelectorPage(data);
            // Every page receives the same data instance, so a value one page stores is the value
            // the later pages and the worker read.
            DestinationPage page2 = new DestinationPage(data);
            PasswordAndOptionsPage page3 = new PasswordAndOptionsPage(data);
            CryptingStatusPage page4 = new CryptingStatusPage(data);
            // The worker is attached to the status page. The second argument is false here and
            // true in the disc runner, which is the only difference in how the worker is built
            // between those two flows.
            page4.BackgroundWorker = new EncryptingBackgroundWorker(data, false);

            // page numbers
            data.TotalPageNumbers            = 4;
            // These numbers mirror each page's position in the Next chain below, and
            // TotalPageNumbers equals the number of pages created.
            data.FileSelectionPageNumber     = 1;
            data.DestinationPageNumber       = 2;
            data.PasswordPageNumber          = 3;
            data.CryptStatusPageNumber       = 4;

            // setup chain
            page1.Next = page2;
            // The Next links must be set before createWizard runs, because it finds abortable
            // pages by following Next from page1. A page not yet linked would miss its progress
            // hookup.
            page2.Next = page3;
            page3.Next = page4;

            // page1 gets no Prev because it is the start of the flow.
            page2.Prev = page1;
            page3.Prev = page2;
            page4.Prev = page3;

            // The Border's content is replaced first, and then the entry storyboard from the main
            // window's resources is played on the Border.
            parentWindow.Child = createWizard(page1, Globals.HelpIDPrefixEncryptWizard);
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }


        /// <summary>
        /// Forwards Abort to the page currently shown, but only if it implements
        /// IAbortableWizardPage. On any other page the click does nothing.
        /// </summary>
        static void wizard_AbortClick(object sender, IWizardPage currentPage) {
            var p = currentPage as IAbortableWizardPage;
            if (p != null) {
                p.AbortProcess();
            }
        }

        /// <summary>
        /// Encrypt-and-burn flow with six pages. If no recorder is found, it shows a stop message,
        /// returns to the start page and builds nothing.
        /// </summary>
        public static void doEncryptDataToDiscWizard(Border parentWindow, IMainWindow mainWindow) {
            if (!AdavDriveHelper.IsRecorderInstalled()) {
                var msg =
                    Lang._("PrivacyProtector.NoDiscRecorderDetected.Text", "No compatible disc recorder found in your system");
                var caption = Lang._("PrivacyProtector.NoDiscRecorderDetected.Caption", "No disc recorder found");
                MainWindow.Instance.ShowMessage(msg, caption, MessageBoxButton.OK, MessageBoxImage.Stop,
                    0);
                MainWindow.Instance.HandleMainCommand(MainCommands.menu_startpage);
                return;
            }

            // A separate data type and base key keep this flow's settings apart from the plain
            // encryption flow.
            EncryptionBurnDiscData data = new EncryptionBurnDiscData(Globals.REG_ENCRYPTTODISC_BASEKEY);
            data.InitDefaultValues();

            // The destination is preset to the system temp folder, converted to URI form.
            // DestinationPage stays in the chain and receives this same data object.
            data.AllowDeleteAfterBurn = true;
            data.DestinationFolderUri = Pathes.NativePathToUri(Path.GetTempPath());

            // Texts & Images
            data.NoFilesSelectedErrorText = Lang._("PrivacyProtector.FileSelectorPage.NoFilesEncryption.Text",
                "Please select at least one file or non-empty folder to be encrypted.");
            data.NoFilesSelectedErrorCaption = Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption",
                "No file selected");
            data.FinishedSuccessCaption = Lang._("PrivacyProtector.EncryptAndBurn.Finish.Caption",
                "Burning finished.");
            data.FinishedSuccessMessage = Lang._("PrivacyProtector.EncryptAndBurn.Finish.Message",
                "The data disc was successfully encrypted and burned.");
            data.PageMainTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.ToDisc.MainTitle",
                "Encrypt data to disc");
            data.PageSubTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.ToDisc.SubTitle",
                "Encrypt important data and store them on disc");
            data.TitlePageIcon = (ImageSource)Application.Current.Resources["Wizard.TitlebarIcon.Burn"];
            data.FileSelectionPageDescription = Lang._("PrivacyProtector.Encryption.FileSelectorPage.Description",
                "Please select files or folders...");
            data.DestinationPageDescription = Lang._("PrivacyProtector.Encryption.DestinationPage.Description",
                "Please select a folder...");
            data.PasswordPageDescription = Lang._("PrivacyProtector.Encryption.PasswordAndOptionsPage.Description",
                "Please enter a password that will be used for encryption. You can also select a file that will be used as a key file or attach a security key.");
            data.CryptStatusPageDescription = Lang._("PrivacyProtector.Encryption.CryptStatusPage.Description",
                "Your encrypted data is generated");
            data.SelectDiscDrivePageDescription = Lang._("PrivacyProtector.Encryption.SelectDiscDrive.Description",
                "Please select your disc writer and the writing speed.");
            data.BurnStatusPageDescription = Lang._("PrivacyProtector.Encryption.BurnStatusPage.Description",
                "Burning encrypted data");
            data.wizardMode = WizardBaseData.WizardMode.wm_EncryptBurnFiles;
            // create pages

            FileSelectorPage page1 = new FileSelectorPage(data);
            DestinationPage page2 = new DestinationPage(data);
            PasswordAndOptionsPage page3 = new PasswordAndOptionsPage(data);
            CryptingStatusPage page4 = new CryptingStatusPage(data);
            // The worker gets true here, as opposed to false in the folder flow.
            page4.BackgroundWorker = new EncryptingBackgroundWorker(data, true);
            // Set only in this runner, because here the encryption status page is followed by the
            // drive selection page instead of ending the flow.
            page4.AutoAdvanceToNextPage = true;
            DriveSelectionPage page5 = new DriveSelectionPage(data);
            BurnStatusPage page6 = new BurnStatusPage(data);
            // A second background worker, the burning one, is attached to the last page. A run
            // therefore has two separate worker stages.
            page6.BackgroundWorker = new BurnDataDiscWorker(data);

            // page numbers
            data.TotalPageNumbers            = 6;
            // Six numbers for six pages. The drive and burn pages take positions 5 and 6 after the
            // shared encryption pages.
            data.FileSelectionPageNumber     = 1;
            data.DestinationPageNumber       = 2;
            data.PasswordPageNumber          = 3;
            data.CryptStatusPageNumber       = 4;
            data.SelectDiscDrivePageNumber   = 5;
            data.BurnStatusPageNumber        = 6;

            // setup chain
            page1.Next = page2;
            page2.Next = page3;
            page3.Next = page4;
            // Connects the encryption stage to the burning stage.
            page4.Next = page5;
            page5.Next = page6;

            page2.Prev = page1;
            page3.Prev = page2;
            page4.Prev = page3;
            // Back from drive selection skips the encryption status page and goes to the password
            // page. Going back from page 5 lands on page 3, not page 4.
            page5.Prev = page3;
            page6.Prev = page5;

            // The help id prefix differs per flow, so each wizard's NavigationControl points to
            // its own help topics.
            parentWindow.Child = createWizard(page1, Globals.HelpIDPrefixEncryptBurnWizard);
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Builds the wizard around a ready-made page chain. The chain's Next links must end in
        /// null, because the hookup loop only stops on null and would never finish on a cycle. Only
        /// pages reachable through Next from firstPage get hooked; a page reachable only through
        /// Prev would not.
        /// </summary>
        private static DefaultWizard createWizard(IWizardPage firstPage, string helpId) {
            DefaultWizard wizard = new DefaultWizard();
            // Forwards the help topic string chosen by the wizard to the main window.
            wizard.HelpClick += (s, sHelpTopic) => MainWindow.Instance.ShowHelp(sHelpTopic);
            // Later casts in abortableWizardPage_ProgressChange depend on NavigationControl being
            // exactly this type.
            wizard.NavigationControl = new NavigationControl(helpId);
            // Runners that need to start elsewhere override this after the call, as the decrypt
            // runner does.
            wizard.CurrentPage = firstPage;
            wizard.AbortClick += wizard_AbortClick;
            // Finish on the last page goes back to the start page.
            wizard.FinishClick += (s, e) => MainWindow.Instance.HandleCloseWizard();
            // Both outgoing directions use the same wizardOut storyboard. Only the incoming
            // animation differs between Next and Previous.
            wizard.SbNextIn = (Storyboard)MainWindow.Instance.Resources["wizardNextIn"];
            wizard.SbPrevIn = (Storyboard)MainWindow.Instance.Resources["wizardPrevIn"];
            wizard.SbNextOut = (Storyboard)MainWindow.Instance.Resources["wizardOut"];
            wizard.SbPrevOut = (Storyboard)MainWindow.Instance.Resources["wizardOut"];

            // Hook up abort/attention info events of pages
            var currentPage = firstPage;
            // Visits each page once in Next order. With the linear chains built above, every page
            // of a flow is checked.
            while (currentPage != null) {
                var p = currentPage as IAbortableWizardPage;
                if (p != null) {
                    // The page holds the wizard through a WeakReference, which by itself does not
                    // keep the wizard from being garbage collected.
                    p.ParentWizard = new  WeakReference(wizard);
                    // One static handler serves all pages of all wizards; the wizard is passed in
                    // as an argument, not captured.
                    p.ProgressChange += abortableWizardPage_ProgressChange;
                }
                currentPage = currentPage.Next;
            }
            return wizard;
        }

        /// <summary>
        /// Maps a page's progress state onto the navigation buttons. InProgress shows Abort and
        /// disables Previous. None only hides Abort and leaves Previous as it was. Finished hides
        /// Abort and enables Previous again. Any other enum value throws.
        /// </summary>
        static void abortableWizardPage_ProgressChange(Common.Wizard.Interfaces.IWizard wizard, IAbortableWizardPage sender, Constants.ProgressState state) {
            switch (state) {
                case Constants.ProgressState.InProgress:
                    ((NavigationControl)wizard.NavigationControl).AbortButtonVisible = true;
                    ((NavigationControl)wizard.NavigationControl).PreviousButtonEnabled = false;
                    break;
                case Constants.ProgressState.None:
                    ((NavigationControl)wizard.NavigationControl).AbortButtonVisible = false;
                    break;
                case Constants.ProgressState.Finished:
                    ((NavigationControl)wizard.NavigationControl).AbortButtonVisible = false;
                    ((NavigationControl)wizard.NavigationControl).PreviousButtonEnabled = true;
                    ((NavigationControl)wizard.NavigationControl).NextButtonEnabled = !sender.IsAborted;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        /// <summary>
        /// Encrypt-and-mail flow with five pages. The checks and messages mirror the disc runner,
        /// but they test for a mail handler, not a recorder.
        /// </summary>
        public static void doEncryptDataToMailWizard(Border parentWindow, IMainWindow mainWindow) {
            if (!MailManager.IsMailerAvailable()) {
                var msg =
                    Lang._("PrivacyProtector.NoMailClientDetected.Text", 
                    "No default mail client detected on your system");
                var caption = Lang._("PrivacyProtector.NoMailClientDetected.Caption", 
                    "Mail client error");
                MainWindow.Instance.ShowMessage(msg, caption, MessageBoxButton.OK, 
                    MessageBoxImage.Stop, 0);
                MainWindow.Instance.HandleMainCommand(MainCommands.menu_startpage);
                return;
            }
            EncryptionMailData data = new EncryptionMailData(Globals.REG_ENCRYPTMAIL_BASEKEY);
            data.InitDefaultValues();

            // Texts & Images
            data.NoFilesSelectedErrorText = Lang._("PrivacyProtector.FileSelectorPage.NoFilesEncryption.Text",
                "Please select at least one file or non-empty folder to be encrypted.");
            data.NoFilesSelectedErrorCaption = Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption",
                "No file selected");
            data.FinishedSuccessCaption = Lang._("PrivacyProtector.EncryptAndMail.Finish.Caption",
                "Mail created.");
            data.FinishedSuccessMessage = Lang._("PrivacyProtector.EncryptAndMail.Finish.Message",
                "The mail with the encrypted files was successfully created.");
            data.PageMainTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.ViaMail.MainTitle",
                "Encrypt files and send them via mail");
            data.PageSubTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.ViaMail.SubTitle",
                "Encrypt important files and send them via mail");
            data.TitlePageIcon = (ImageSource)Application.Current.Resources["Wizard.TitlebarIcon.Mail"];
            data.FileSelectionPageDescription = Lang._("PrivacyProtector.Encryption.FileSelectorPage.Description",
                "Please select files or folders...");
            data.DestinationPageDescription = Lang._("PrivacyProtector.Encryption.DestinationPage.Description",
                "Please select a folder...");
            data.PasswordPageDescription = Lang._("PrivacyProtector.Encryption.PasswordAndOptionsPage.Description",
                "Please enter a password that will be used for encryption. You can also select a file that will be used as a key file or attach a security key.");
            data.MailSettingsPageDescription = Lang._("PrivacyProtector.Encryption.MailSettingsPage.Description",
                "Adjust mail dispatch settings.");
            data.CryptStatusPageDescription = Lang._("PrivacyProtector.Encryption.StatusPage.Description",
                "Your encrypted data is generated");
            // 15728640 bytes is 15 × 1024 × 1024. The text below hardcodes "15MB", so both values
            // must be changed together.
            data.FileLimitBytes = 15728640;
            string limitMsg = Lang._("PrivacyProtector.Mail.SizeLimit.Text", 
                "The attachment size exeeds the allowed limit of %SIZE%.");
            // Fills the size into the localized text. If a translation lacks the %SIZE%
            // placeholder, Replace leaves the text unchanged.
            limitMsg = limitMsg.Replace("%SIZE%", "15MB");
            data.FileLimitReasonErrorText = limitMsg;
            data.FileLimitReasonErrorCaption = Lang._("PrivacyProtector.Mail.SizeLimit.Caption",
                "Message size limit reached.");
            data.wizardMode = WizardBaseData.WizardMode.wm_EncryptMailFiles;
            // create pages

            FileSelectorPage page1 = new FileSelectorPage(data);
            DestinationPage page2 = new DestinationPage(data);
            PasswordAndOptionsPage page3 = new PasswordAndOptionsPage(data);
            MailSettingsPage page4 = new MailSettingsPage(data);
            CryptingStatusPage page5 = new CryptingStatusPage(data);
            // The last page's worker covers both encryption and mail creation, so this flow has no
            // separate send page.
            page5.BackgroundWorker = new EncryptingAndMailBackgroundWorker(data);

            // page numbers
            data.TotalPageNumbers            = 5;
            data.FileSelectionPageNumber     = 1;
            data.DestinationPageNumber       = 2;
            data.PasswordPageNumber          = 3;
            data.MailSettingsPageNumber      = 4;
            data.CryptStatusPageNumber       = 5;

            // setup chain
            page1.Next = page2;
            page2.Next = page3;
            page3.Next = page4;
            page4.Next = page5;

            page2.Prev = page1;
            page3.Prev = page2;
            page4.Prev = page3;
            // Going back from the status page returns to the mail settings, which precede it here.
            page5.Prev = page4;

            parentWindow.Child = createWizard(page1, Globals.HelpIDPrefixEncryptMailWizard);
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Decrypt flow with four pages. If uri is not null, the file is taken from it and the
        /// wizard opens on the password page.
        /// </summary>
        public static void doDecryptDataWizard(Border parentWindow, IMainWindow mainWindow, Peru.Uri uri) {

            // The decryption data has its own base key and, unlike the encryption data, gets no
            // destination page in this flow.
            DecryptionData data = new DecryptionData(Globals.REG_DECRYPT_BASEKEY);
            data.InitDefaultValues();

            // page texts & icon
            data.PageMainTitle = Lang._("PrivacyProtector.Decryption.FileSelectorPage.MainTitle",
                "Decrypt data");
            data.PageSubTitle = Lang._("PrivacyProtector.Decryption.FileSelectorPage.SubTitle",
                "Decrypt data");
            data.FinishedSuccessCaption = Lang._("PrivacyProtector.Decryption.Finish.Caption",
                "Decryption finished.");
            data.FinishedSuccessMessage = Lang._("PrivacyProtector.Decryption.Finish.Message",
                "The decryption process was successfully finished.");
            data.TitlePageIcon = (ImageSource)Application.Current.Resources["Wizard.TitlebarIcon.Decrypt"];
            data.FileSelectionPageDescription = Lang._("PrivacyProtector.Decryption.FileSelectionPage.Description",
                "Please choose files for the decryption...");
            data.PasswordPageDescription = Lang._("PrivacyProtector.Decryption.PasswordAndOptionsPage.Description",
                "Please enter a password for decryption.");
            data.DecryptOptionsPageDescription = Lang._("PrivacyProtector.Decryption.DecryptOptionsPage.Description",
                "Decryption options");
            data.CryptStatusPageDescription = Lang._("PrivacyProtector.Decryption.StatusPage.Description",
                "Decrypting files...");
            data.wizardMode = WizardBaseData.WizardMode.wm_DecryptFiles;

            // page numbers
            data.TotalPageNumbers            = 4;
            // With no destination page, the password page takes number 2 and the options page
            // number 3.
            data.FileSelectionPageNumber     = 1;
            data.PasswordPageNumber          = 2;
            data.DecryptOptionsPageNumber    = 3;
            data.CryptStatusPageNumber       = 4;

            // create the wizard
            EncryptedFileSelectionPage page1 = new EncryptedFileSelectionPage(data);
            // The decrypt flow uses its own file and password page classes, not the ones the
            // encryption runners use.
            DecryptionPasswordPage page2 = new DecryptionPasswordPage(data);
            DecryptionOptionsPage page3 = new DecryptionOptionsPage(data);
            CryptingStatusPage page4 = new CryptingStatusPage(data);
            page4.BackgroundWorker = new DecryptingBackgroundWorker(data);

            // setup chain
            page1.Next = page2;
            page2.Next = page3;
            page3.Next = page4;

            // The Prev links are set in reverse order here. Order does not matter because
            // createWizard only walks Next.
            page4.Prev = page3;
            page3.Prev = page2;
            page2.Prev = page1;

            // The wizard is kept in a local so its start page can still be changed before it is
            // shown.
            DefaultWizard wizard = createWizard(
                page1,
                Globals.HelpIDPrefixDecryptWizard);

            // When the wizard is opened for a specific file, that file becomes the source and file
            // selection is skipped.
            if (uri != null) {
                data.SourceFileUri = uri;

                // This is set after createWizard, so all four pages, including the skipped page1,
                // have already been hooked up.
                wizard.CurrentPage = page2;
                // The page controller enters only the first page it is given (page1).
                page2.OnEnter(true);
                // Set only on this path, where page2 is entered by hand. When uri is null, page2
                // is reached through normal navigation and this line does not run.
                page2.HandleEnterEventsOnLoading = true;
            }

            // Assigned directly here, as opposed to inline, because the start page had to be
            // adjusted first.
            parentWindow.Child = wizard;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }


        /// <summary>
        /// Two-page secure delete flow: file selection, then the status page. It has no password or
        /// destination pages.
        /// </summary>
        public static void doDeleteFileWizard(Border parentWindow, IMainWindow mainWindow) {
            DeleteFileData data = new DeleteFileData(Globals.REG_DELETEFILE_BASEKEY);
            data.InitDefaultValues();

            // These options are set only in this runner. They are made visible and allowed here
            // for the delete flow.
            data.WipeFilesBoxVisibility = Visibility.Visible;
            data.RebootBoxVisibility = Visibility.Visible;
            data.AllowCollectEncryptedFiles = true;

            // page texts & icon
            data.PageMainTitle = Lang._("PrivacyProtector.DeleteFiles.FileSelectorPage.MainTitle",
                "Delete data");
            data.PageSubTitle = Lang._("PrivacyProtector.DeleteFiles.FileSelectorPage.SubTitle",
                "Securely delete data");
            data.FinishedSuccessCaption = Lang._("PrivacyProtector.Delete.Finish.Caption",
                "Deleting of data completed.");
            data.FinishedSuccessMessage = Lang._("PrivacyProtector.Delete.Finish.Message", 
                "The deletion process was successfully finished.");
            data.TitlePageIcon = (ImageSource)Application.Current.Resources["Wizard.TitlebarIcon.Deletefiles"];

            // page numbers
            data.TotalPageNumbers            = 2;
            // Only two pages, so the status page takes number 2.
            data.FileSelectionPageNumber     = 1;
            data.CryptStatusPageNumber       = 2;

            // texts & images
            data.NoFilesSelectedErrorText = Lang._("PrivacyProtector.FileSelectorPage.NoFilesDelete.Text",
                "Please select at least one file or folder");
            data.NoFilesSelectedErrorCaption = Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption", 
                "No file selected");
            data.FileSelectionPageDescription = Lang._("PrivacyProtector.DeleteFiles.FileSelectionPage.Description",
                 "Please select files and folders...");
            data.CryptStatusPageDescription = Lang._("PrivacyProtector.DeleteFiles.StatusPage.Description",
                "Deleting files...");

            // create the wizard
            FileSelectorPage page1 = new FileSelectorPage(data);
            // The delete flow uses its own status page class, not CryptingStatusPage.
            DeleteFilesStatusPage page2 = new DeleteFilesStatusPage(data);

            // setup chain
            page1.Next = page2;
            page2.Prev = page1;

            // This still goes through createWizard, so the status page is hooked for progress if
            // it implements IAbortableWizardPage.
            parentWindow.Child = createWizard(page1, Globals.HelpIDPrefixDeleteWizard);
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Shows a standalone window in the host with the usual entry animation. There is no data
        /// object, page chain or wizard wrapper.
        /// </summary>
        public static void doCreatePwDisc(Border parentWindow) {
            var page = new CreatePasswordDiscWindow();
            parentWindow.Child = page;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Same pattern as doCreatePwDisc: a single page with no wizard navigation.
        /// </summary>
        public static void doCleanSystem(Border parentWindow, IMainWindow mainWindow) {
            var page = new SystemCleanerPage();
            parentWindow.Child = page;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Shows only the encryption password page with default data, outside any wizard. It has no
        /// Next or Prev links and no navigation control.
        /// </summary>
        public static void showDebugPage(Border parentWindow, IMainWindow mainWindow) {
            EncryptionData data = new EncryptionData(Globals.REG_ENCRYPT_BASEKEY);
            data.InitDefaultValues();

            PasswordAndOptionsPage page = new PasswordAndOptionsPage(data);
            parentWindow.Child = page;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// This is the only runner that does not play the wizardNextIn storyboard, so the start
        /// page appears without the entry animation.
        /// </summary>
        public static void showStartPage(Border parentWindow, IMainWindow mainWindow) {
            var page = new StartPage();
            parentWindow.Child = page;
        }

        /// <summary>
        /// A single standalone page with the usual entry animation.
        /// </summary>
        public static void doServicePage(Border parentWindow, IMainWindow mainWindow) {
            ServicePage page = new ServicePage();
            parentWindow.Child = page;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// A single standalone page, shown the same way as the service page.
        /// </summary>
        public static void doSettingsPage(Border parentWindow, IMainWindow mainWindow) {
            SettingsPage page = new SettingsPage();
            parentWindow.Child = page;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }
    }
}
