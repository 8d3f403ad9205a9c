/*
 * Hosts the application's main window: it restores and saves window placement, runs the startup
 * command, and dispatches every menu command to a wizard runner that fills toolWindowParent. Trial
 * state from IxveNoHelper drives the buy-now bar and decides whether a command is redirected to
 * the start page, either because the trial has ended or because the 500 MB data limit is reached.
 * Message boxes from WPF, WinForms and MFC-style integer callers all funnel into
 * ShowMessageOpenFolder, which shows a PrivacyProtectorMessageBox over a blurred, darkened layout.
 * LogoImageTopLeft.IsEnabled doubles as the "no background process running" flag: DisableMainMenu
 * clears it, EnableMainMenu sets it, and Window_Closing refuses to close while it is false.
 * Settings go through PPApp.Instance, and the static Instance is set in the constructor and
 * cleared in the finalizer.
 */
using Ash_Inet;
using PrivacyProtector.classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using PrivacyProtector;
using PrivacyProtector.wizard.classes;
using Peru;
using System.Threading;
using PrivacyProtector.Interop.classes;

using System.Windows.Media.Animation;
using System.Windows.Input;
using PrivacyProtector.wizard.pages;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Diagnostics;

using static PrivacyProtector.PrivacyProtectorMessageBox;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using MessageBoxButton = PrivacyProtector.PrivacyProtectorMessageBox.MessageBoxButton;

namespace PrivacyProtector
{
	/// <summary>
	/// Interaction logic for Mainwindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IMainWindow
	{
		/// <summary>
		/// Returned by ShowMessageOpenFolder, cast to DialogResult, instead of Yes or No when the
		/// "Remember decision" checkbox was shown (nAdditionalParams == 1) and ticked, so callers
		/// can tell a remembered answer from a one-off one.
		/// </summary>
		private const int DIALOG_RESULT_YES_REMEMBERED = 21;
		private const int DIALOG_RESULT_NO_REMEMBERED = 20;

		/// <summary>
		/// Backing field for Instance; ShowMessageOpenFolder and ShowThreadedMessage use it as the
		/// dialog owner rather than this.
		/// </summary>
		private static MainWindow g_MainWindow;
		/// <summary>
		/// Guards the deferred work in Window_ContentRendered so registration checks and
		/// notification counting run once per window.
		/// </summary>
		private bool m_bShownHandled;
		private GridLength m_LastFirstRowLength = new GridLength(0.5, GridUnitType.Star);
		private GridLength m_LastFirstColumnLength = new GridLength(0.5, GridUnitType.Star);
		private readonly Random m_SeedRandomizer = new Random();
		private WindowInteropHelper m_ixveNoWindowInteropHelper;

		/// <summary>
		/// Label templates with %ITEMS% and %SELECTED% placeholders, reloaded by
		/// initializeInformationString whenever the UI language changes.
		/// </summary>
		private string m_sInformationTranslationStringNoSelection;
		private string m_sInformationTranslationStringSingle;
		private string m_sInformationTranslationString;
		private MenuItemData m_MenuItemData;
		private System.Windows.Forms.Timer m_RecloseTimer;
		/// <summary>
		/// Construction time in ticks; Window_Closing compares it with DateTime.Now to postpone a
		/// close requested right after start-up.
		/// </summary>
		private long m_StartTimeTicks;
		private StatisticsManager m_Statisticsmanager;

		private readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		private UsbManager usbManager;

		public static MainWindow Instance
		{
			get
			{
				return g_MainWindow;
			}
		}

		/// <summary>
		/// Instance is assigned before InitializeComponent so code running during XAML construction
		/// can already reach the window through MainWindow.Instance.
		/// </summary>
		public MainWindow()
		{
			m_StartTimeTicks = DateTime.Now.Ticks;

			// Created and initialised before the XAML loads; getBindingFromCommand returns null
			// while this field is still null.
			m_MenuItemData = new MenuItemData();
			m_MenuItemData.Init();

			m_Statisticsmanager = new StatisticsManager();
		
			g_MainWindow = this;
			InitializeComponent();

			initializeInformationString();


			Ash_Lang2.AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;
			Loaded += MainWindow_Loaded;
			this.Title = Codeman.ApplicationName;
			IxveNoHelper.OnIxveNoLicenseChange += IxveNoHelper_OnIxveNoLicenseChange;
		}

		/// <summary>
		/// Rebuilds the buy-now bar whenever the licence state changes so visibility and days-left
		/// text stay current.
		/// </summary>
		private void IxveNoHelper_OnIxveNoLicenseChange()
		{
			updateBuyNowBar();
		}

		/// <summary>
		/// Clears the static reference when this window is finalized, so Instance returns null from
		/// then on.
		/// </summary>
		~MainWindow()
		{
			g_MainWindow = null;
		}
		/// <summary>
		/// Lazily creates the USB manager; repeated calls keep the first instance, which
		/// GetUsbManager returns.
		/// </summary>
		private void StartUsbmanager()
		{
			if (usbManager == null)
				usbManager = new UsbManager();
		}
		/// <summary>
		/// Each call re-reads all three templates from the current language, with the English text
		/// as fallback when no translation exists.
		/// </summary>
		private void initializeInformationString()
		{
			m_sInformationTranslationString = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.InformationLabel", "Files in folder %ITEMS% / %SELECTED% files selected");
			m_sInformationTranslationStringSingle = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.InformationLabel.Single", "Files in folder %ITEMS% / one file selected");
			m_sInformationTranslationStringNoSelection = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.InformationLabel.NoSelection", "Files in folder %ITEMS% / no files selected");
		}
		/// <summary>
		/// On a language switch, reloads the label templates, persists the new language ID and
		/// rebuilds the buy-now text, which is built from translated strings.
		/// </summary>
		private void AshLangManager_LanguageChanged(object sender, EventArgs e)
		{
			initializeInformationString();

			StoreString(PrivacyProtector.classes.Globals.REG_CURRENT_LANGUAGE, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
			updateBuyNowLabelText();
		}

		public StatisticsManager GetStatisticsManager()
		{
			return m_Statisticsmanager;
		}

		public Binding getBindingFromCommand(MainCommands command)
		{
			if (m_MenuItemData == null)
				return null;
			return m_MenuItemData.getBindingFromCommand(command);
		}

		/// <summary>
		/// Chooses the startup action: a quoted file path from the command line opens the
		/// decryption wizard if the file exists; otherwise the weekly-scan startup command shows a
		/// reminder, and any other non-none command is dispatched directly.
		/// </summary>
		void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			LayoutRoot.Effect = null;
			this.MainMenuGrid.Effect = null;
			string sParam = ((App)System.Windows.Application.Current).GetOpenFileCommand();
			if (sParam.Length > 0)
			{
				// Command-line paths may arrive wrapped in quotes, e.g. "C:\a b.txt" with its
				// quotes, which would make the existence check fail.
				sParam = sParam.TrimStart(new char[] { '\"' });
				sParam = sParam.TrimEnd(new char[] { '\"' });
				Peru.Uri fileUri = Pathes.NativePathToUri(sParam);
				if (Peru.System.FileExists(fileUri))
				{
					HandleDecryptionWizard(fileUri);
				}
			}
			else
			{
				if (((App)System.Windows.Application.Current).StartupCommand.Equals(MainCommands.main_weeklySecurityScan))
				{
					string caption = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.WeeklySecurityScan.Caption", "Reminder of the system scan");
					string text = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.WeeklySecurityScan.Message", "The last system scan was done some time ago. Would you like to run the system scan now to prevent privacy violations?");
					List<MessageBoxButton> buttons = new List<MessageBoxButton>();
					buttons.Add(MessageBoxButton.Yes);
					buttons.Add(MessageBoxButton.No);

					PrivacyProtectorMessageBox msg = new PrivacyProtectorMessageBox()
					{
						Caption = caption,
						Message = text,
						Icon = MessageBoxIcon.Question,
						Buttons = buttons,
						CheckBoxContent = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.WeeklySecurityScan.Checkbox", "Don't schedule the scan again"),
						CheckBoxIsChecked = false,
					};

					msg.CenterOnParent(this);

					// Closing the reminder without a button result shuts the application down with
					// exit code -1 and skips the buy-now update.
					if (msg.ShowModal(this))
					{

						// The checkbox decides the scheduled task either way: ticked removes the
						// weekly task, unticked (re)registers it.
						if (msg.CheckBoxIsChecked)
							PPApp.Instance.RemoveWeeklyTask();
						else
							PPApp.Instance.RegisterWeeklyTask();

						// Yes starts the system clean-up and returns early; No shuts down with
						// exit code -1, so the weekly-scan start never leaves the plain window
						// open.
						if (MessageBoxButton.Yes.Equals(msg.ButtonClicked))
						{
							HandleMainCommand(MainCommands.menu_cleansystem);
							return;
						}
						System.Windows.Application.Current.Shutdown(-1);
						return;
					}
					else
					{
						System.Windows.Application.Current.Shutdown(-1);
						return;
					}
				}
				else
				{
					MainCommands command = ((App)System.Windows.Application.Current).StartupCommand;

					if (!MainCommands.none.Equals(command))
					{
						HandleMainCommand(command);
					}
				}
			}
			updateBuyNowBar();
		}

		/// <summary>
		/// Builds the days-left label as a row of TextBlocks, splitting the translated text on '*'
		/// so starred runs get the highlighted style; does nothing outside trial mode.
		/// </summary>
		private void updateBuyNowLabelText()
		{
			BuyNowDaysLeftLabel.Children.Clear();

			if (IxveNoHelper.IsTrial())
			{
				int days = IxveNoHelper.GetTrialDaysLeft();

				string daysLeft;
				// Zero or negative days shows the expired text; exactly one day uses a separate
				// singular string.
				if (days <= 0)
				{
					daysLeft = Ash_Lang2.Interop.Lang._("MainWindow.BuyNowBar.Trial.Expired", "Your trial period has expired.");
				}
				else if (days == 1)
				{
					daysLeft = Ash_Lang2.Interop.Lang._("MainWindow.BuyNowBar.Tiral.DayLeft", "Only *one day* left of your trial period.");
				}
				else
				{
					daysLeft = Ash_Lang2.Interop.Lang._("MainWindow.BuyNowBar.Trial.DaysLeft", "*%DAYS% days* left of your trial period.").
						Replace("%DAYS%", days.ToString());
				}
				bool isbold = false;
				// isbold flips after every segment, empty ones included, so the text alternates.
				// Example "*5 days* left" splits into "", "5 days", " left": the empty first part
				// is skipped but flips the flag, making "5 days" bold and " left" normal.
				foreach (string t in daysLeft.Split('*'))
				{
					if (!String.IsNullOrEmpty(t))
					{
						TextBlock tb = new TextBlock();

						tb.Text = t;
						if (isbold)
						{
							tb.Style = (Style)Application.Current.Resources["BuyNowBarHighlightedTextStyle"];
						}
						else
						{
							tb.Style = (Style)Application.Current.Resources["BuyNowBarNormalTextStyle"];
						}
						BuyNowDaysLeftLabel.Children.Add(tb);
					}
					isbold = !isbold;
				}
			}
		}

		/// <summary>
		/// The bar shows only for trial copies where IsVNR is false; the arrow line shows only when
		/// exactly zero trial days remain.
		/// </summary>
		private void updateBuyNowBar()
		{
			if (IxveNoHelper.IsTrial() && !IxveNoHelper.IsVNR())
			{
				BottomBuyNowBar.Visibility = Visibility.Visible;
				updateBuyNowLabelText();
				lineArrow.Visibility = (IxveNoHelper.GetTrialDaysLeft() == 0) ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				BottomBuyNowBar.Visibility = Visibility.Collapsed;
			}
		}

		private void MainWindow_Completed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Restores the saved window rectangle; defaults are the primary screen's working-area
		/// origin, 1024x600 and maximized. Any exception leaves the XAML defaults in place.
		/// </summary>
		void Window_Initialized(object sender, EventArgs e)
		{
			try
			{
				StartUsbmanager();
				int nX = PPApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_X, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
				int nY = PPApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_Y, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top);
				int nWidth = PPApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_WIDTH, 1024);
				int nHeight = PPApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_HEIGHT, 600);
				bool bMaximized = PPApp.Instance.LoadInt(Globals.REG_WINDOW_MAXIMIZED, 1) != 0;

				// Clamps the saved rectangle to the current monitor layout, which may have changed
				// since it was stored.
				correctWindowCoordinates(ref nX, ref nY, ref nWidth, ref nHeight);

				this.Left = nX;
				this.Top = nY;
				this.Width = nWidth;
				this.Height = nHeight;

				if (bMaximized)
				{
					this.WindowState = WindowState.Maximized;
				}

			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// If the top-left point lies inside any screen's bounds, the size is clamped to that
		/// screen's working area, e.g. working area right edge 1920 with nX 1500 and width 1024
		/// gives width 420. If no screen contains it, position and size reset to the primary
		/// working-area origin and 1024x600.
		/// </summary>
		private void correctWindowCoordinates(ref int nX, ref int nY, ref int nWidth,
				ref int nHeight)
		{
			foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
			{
				System.Drawing.Rectangle bounds = screen.Bounds;

				if (bounds.Contains(nX, nY))
				{
					nWidth = Math.Min(nWidth, screen.WorkingArea.Right - nX);
					nHeight = Math.Min(nHeight, screen.WorkingArea.Bottom - nY);
					return;
				}
			}
			nX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
			nY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
			nWidth = 1024;
			nHeight = 600;
		}

		/// <summary>
		/// Created on first use; SendReport fills the same field, so both paths share one helper
		/// for this window.
		/// </summary>
		public WindowInteropHelper IxveNoInteropWindow
		{
			get
			{
				if (m_ixveNoWindowInteropHelper == null)
				{
					m_ixveNoWindowInteropHelper = new WindowInteropHelper(this);
				}
				return m_ixveNoWindowInteropHelper;
			}
		}

		public List<Ash_Inet.Ash_Inet2.InAppMessageType> NotificationList { get; set; }

		public toolMenu ToolMenu
		{
			get
			{
				return this.mainToolMenu;
			}
		}

		/// <summary>
		/// Converts WPF button and image enums to their WinForms counterparts, delegates to the
		/// WinForms overload, and converts the result back. Values without a case in any of the
		/// three switches throw ArgumentOutOfRangeException, including any result other than None,
		/// OK, Cancel, Yes and No.
		/// </summary>
		public MessageBoxResult ShowMessage(string sText, string sCaption, System.Windows.MessageBoxButton buttons, MessageBoxImage icon, int nAdditionalParams)
		{
			System.Windows.Forms.MessageBoxButtons eButtons;
			System.Windows.Forms.MessageBoxIcon eIcon;

			switch (buttons)
			{
				default:
					throw new ArgumentOutOfRangeException("buttons", buttons, null);
				case System.Windows.MessageBoxButton.OK:
					eButtons = System.Windows.Forms.MessageBoxButtons.OK;
					break;
				case System.Windows.MessageBoxButton.OKCancel:
					eButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
					break;
				case System.Windows.MessageBoxButton.YesNoCancel:
					eButtons = System.Windows.Forms.MessageBoxButtons.YesNoCancel;
					break;
				case System.Windows.MessageBoxButton.YesNo:
					eButtons = System.Windows.Forms.MessageBoxButtons.YesNo;
					break;
			}
			switch (icon)
			{
				default:
					throw new ArgumentOutOfRangeException("icon", icon, null);
				case MessageBoxImage.None:
					eIcon = System.Windows.Forms.MessageBoxIcon.None;
					break;
				case MessageBoxImage.Hand:
					eIcon = System.Windows.Forms.MessageBoxIcon.Hand;
					break;
				case MessageBoxImage.Question:
					eIcon = System.Windows.Forms.MessageBoxIcon.Question;
					break;
				case MessageBoxImage.Exclamation:
					eIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;
					break;
				case MessageBoxImage.Asterisk:
					eIcon = System.Windows.Forms.MessageBoxIcon.Asterisk;
					break;
			}
			var result = ShowMessage(sText, sCaption, eButtons, eIcon, nAdditionalParams);
			switch (result)
			{
				default:
					throw new ArgumentOutOfRangeException();
				case System.Windows.Forms.DialogResult.None:
					return MessageBoxResult.None;
				case System.Windows.Forms.DialogResult.OK:
					return MessageBoxResult.OK;
				case System.Windows.Forms.DialogResult.Cancel:
					return MessageBoxResult.Cancel;
				case System.Windows.Forms.DialogResult.Yes:
					return MessageBoxResult.Yes;
				case System.Windows.Forms.DialogResult.No:
					return MessageBoxResult.No;
			}
		}

		/// <summary>
		/// Central message box: turns WinForms button and icon values into
		/// PrivacyProtectorMessageBox settings, shows it modally over a blurred, darkened window,
		/// and translates the clicked button back into a DialogResult.
		/// </summary>
		public System.Windows.Forms.DialogResult ShowMessageOpenFolder(string sText, string sCaption, Peru.Uri Folder, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, int nAdditionalParams)
		{
			List<MessageBoxButton> buttonsList = new List<MessageBoxButton>();
			switch (buttons)
			{
				case System.Windows.Forms.MessageBoxButtons.OK:
					buttonsList.Add(MessageBoxButton.Ok);
					break;
				case System.Windows.Forms.MessageBoxButtons.OKCancel:
					buttonsList.Add(MessageBoxButton.Ok);
					buttonsList.Add(MessageBoxButton.Cancel);
					break;
				case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
					buttonsList.Add(MessageBoxButton.Abort);
					buttonsList.Add(MessageBoxButton.Retry);
					buttonsList.Add(MessageBoxButton.Ignore);
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
					buttonsList.Add(MessageBoxButton.Yes);
					buttonsList.Add(MessageBoxButton.No);
					buttonsList.Add(MessageBoxButton.Cancel);
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNo:
					buttonsList.Add(MessageBoxButton.Yes);
					buttonsList.Add(MessageBoxButton.No);
					break;
				case System.Windows.Forms.MessageBoxButtons.RetryCancel:
					buttonsList.Add(MessageBoxButton.Retry);

					buttonsList.Add(MessageBoxButton.Cancel);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			MessageBoxIcon myMessageBoxIcon;
			switch (icon)
			{
				// None and Asterisk both become Information, Hand becomes Error and Exclamation
				// becomes Warning.
				case System.Windows.Forms.MessageBoxIcon.None:
					myMessageBoxIcon = MessageBoxIcon.Information;
					break;
				case System.Windows.Forms.MessageBoxIcon.Hand:
					myMessageBoxIcon = MessageBoxIcon.Error;
					break;
				case System.Windows.Forms.MessageBoxIcon.Question:
					myMessageBoxIcon = MessageBoxIcon.Question;
					break;
				case System.Windows.Forms.MessageBoxIcon.Exclamation:
					myMessageBoxIcon = MessageBoxIcon.Warning;
					break;
				case System.Windows.Forms.MessageBoxIcon.Asterisk:
					myMessageBoxIcon = MessageBoxIcon.Information;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			log.Info("Showing messagebox: " + sCaption + " / " + sText);
			Object checkBoxContent = null;
			// The "Remember decision" checkbox appears only when nAdditionalParams is 1; every
			// other value shows no checkbox.
			if (nAdditionalParams == 1)
			{
				checkBoxContent = Ash_Lang2.Interop.Lang._("PrivacyProtector.MainWindow.RememberDecision", "Remember decision");
			}
			PrivacyProtectorMessageBox msg = new PrivacyProtectorMessageBox()
			{
				OpenFolderUri = Folder,
				Icon = myMessageBoxIcon,
				Buttons = buttonsList,
				CheckBoxContent = checkBoxContent,
				Caption = sCaption,
				Message = sText
			};

			// The blur and darken overlay are undone only after ShowDialog returns, so they stay
			// for exactly the lifetime of the modal box.
			LayoutRoot.Effect = new BlurEffect();
			this.showDarkenRect();

			msg.CenterOnParent(Instance);
			msg.ShowDialog(Instance);

			this.hideDarkenRect();
			LayoutRoot.Effect = null;

			bool bRememberDecision = msg.CheckBoxIsChecked;
			log.Info("Showing messagebox result: " + msg.ButtonClicked);
			switch (msg.ButtonClicked)
			{
				case MessageBoxButton.Ok:
					return System.Windows.Forms.DialogResult.OK;
				case MessageBoxButton.Cancel:
					return System.Windows.Forms.DialogResult.Cancel;
				case MessageBoxButton.Retry:
					return System.Windows.Forms.DialogResult.Retry;
				case MessageBoxButton.Abort:
					return System.Windows.Forms.DialogResult.Abort;
				case MessageBoxButton.Ignore:
					return System.Windows.Forms.DialogResult.Ignore;
				case MessageBoxButton.Yes:
					// Yes and No become the remembered codes only when the checkbox was offered
					// and ticked, so a ticked box without nAdditionalParams == 1 cannot change the
					// result.
					if (bRememberDecision && nAdditionalParams == 1)
					{
						return (System.Windows.Forms.DialogResult)DIALOG_RESULT_YES_REMEMBERED;
					}
					else
						return System.Windows.Forms.DialogResult.Yes;
				case MessageBoxButton.No:
					if (bRememberDecision && nAdditionalParams == 1)
					{
						return (System.Windows.Forms.DialogResult)DIALOG_RESULT_NO_REMEMBERED;
					}
					else
						return System.Windows.Forms.DialogResult.No;
				// Continue reports as Retry and OpenFolder as OK, since WinForms DialogResult has
				// no matching members.
				case MessageBoxButton.Continue:
					return System.Windows.Forms.DialogResult.Retry;
				case MessageBoxButton.OpenFolder:
					return System.Windows.Forms.DialogResult.OK;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Plays the hideDarkenRect storyboard from the window resources and drops the layout blur;
		/// pairs with showDarkenRect.
		/// </summary>
		public void hideDarkenRect()
		{
			this.BeginStoryboard((Storyboard)this.Resources["hideDarkenRect"]);
			LayoutRoot.Effect = null;
		}
		public void showDarkenRect()
		{
			this.LayoutRoot.Effect = new BlurEffect();
			this.BeginStoryboard((Storyboard)this.Resources["showDarkenRect"]);
		}

		/// <summary>
		/// Asks on the UI thread whether to cancel the running process; true only when Yes is
		/// clicked.
		/// </summary>
		public bool AskForCancel()
		{
			var text = Ash_Lang2.Interop.Lang._("AbortQuestion.Text", "Do you really want to cancel the current process?");
			var caption = Ash_Lang2.Interop.Lang._("AbortQuestion.Caption", "Cancel process");
			var result = this.ShowThreadedMessage(text, caption, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
			return result == System.Windows.Forms.DialogResult.Yes;
		}

		/// <summary>
		/// Dispatcher.Invoke blocks the calling thread until the UI thread has shown the box, so
		/// the captured result is set before it is returned; the OK initial value is only a
		/// placeholder.
		/// </summary>
		public System.Windows.Forms.DialogResult ShowThreadedMessage(string sText, string sCaption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
		{
			System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;
			Dispatcher.Invoke(new Action(() =>
			{
				result = Instance.ShowMessage(sText, sCaption, buttons, icon, 0);
			}));
			return result;
		}

		public System.Windows.Forms.DialogResult ShowMessage(string sText, string sCaption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, int nAdditionalParams)
		{
			return ShowMessageOpenFolder(sText, sCaption, null, buttons, icon, nAdditionalParams);
		}

		/// <summary>
		/// Splits an MFC-style flag value: the low four bits select the buttons, the rest selects
		/// the icon. For example 0x24 gives buttons 4 (YesNo) and icon 0x20 (Question). The result
		/// goes back as an int, so the remembered codes 20 and 21 pass through unchanged.
		/// </summary>
		public int ShowMfcMessage(int nButtonType, string sText, string sCaption, int nAdditionalParams)
		{
			int nFlags = nButtonType & 0x0f;
			System.Windows.Forms.MessageBoxButtons buttons = (System.Windows.Forms.MessageBoxButtons)nFlags;
			System.Windows.Forms.MessageBoxIcon icon = (System.Windows.Forms.MessageBoxIcon)(nButtonType - nFlags);

			var result = ShowMessage(sText, sCaption, buttons, icon, nAdditionalParams);
			return (int)result;
		}

		/// <summary>
		/// Forces a full collection and then blocks until pending finalizers have run.
		/// </summary>
		void HandleGCCollect()
		{
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Registers a window-level routed command for the gesture; every shortcut added this way
		/// runs ShortCutsExecuted.
		/// </summary>
		void AddShortCut(KeyGesture Gesture, string sName)
		{
			RoutedCommand newCommand = new RoutedCommand(sName, typeof(MainWindow));
			newCommand.InputGestures.Add(Gesture);
			CommandBinding newBinding = new CommandBinding(newCommand,
				new ExecutedRoutedEventHandler(ShortCutsExecuted));
			this.CommandBindings.Add(newBinding);
		}

		/// <summary>
		/// Shows a single-file open dialog starting in the folder stored under sStartFolderId, or
		/// in the user's files folder if none is stored or it no longer exists. Returns the chosen
		/// path, or an empty string on cancel.
		/// </summary>
		public String HandleSelectFile(String sFileType, string sStartFolderId)
		{
			string sInitialFolder = "";
			if (sStartFolderId.Length > 0)
			{
				sInitialFolder = PPApp.Instance.LoadString(sStartFolderId, "");
			}
			string sFilename = "";
			System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();

			openFileDlg.Filter = sFileType;

			if ((sInitialFolder.Length > 0) && Peru.System.FolderExists(Pathes.NativePathToUri(sInitialFolder)))
			{
				openFileDlg.InitialDirectory = sInitialFolder;
			}
			else
				openFileDlg.InitialDirectory = Pathes.UriToNativePath(Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.My));

			openFileDlg.Multiselect = false;
			openFileDlg.CheckFileExists = true;

			if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				sFilename = openFileDlg.FileName;
				// Stores the parent folder of the chosen file, not the file itself, so the next
				// dialog with the same key opens there.
				sInitialFolder = openFileDlg.FileName;
				Peru.Uri Folder = Pathes.NativePathToUri(sInitialFolder);
				sInitialFolder = Pathes.UriToNativePath(Folder.ParentFolderURI);
				PPApp.Instance.StoreString(sStartFolderId, sInitialFolder);
			}

			openFileDlg.Dispose();
			return sFilename;
		}

		/// <summary>
		/// Startup sequence after load: F1 help shortcut, optional debug logging, first-start
		/// detection, start page, native GUI init, first-start registration, then the crash-report
		/// prompt.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			AddShortCut(new KeyGesture(Key.F1), "F1");

			if (LoadInt("debuglog", 0) != 0)
				((Peru.Log)LogManager.Instance).MinLogLevel = Peru.Log.LogLevel.Debug;
			// Must be read before anything else stores the flag, because CheckFirstStart clears it
			// as it reads it.
			bool bFirstStart = CheckFirstStart();

			CreateControls();
			PPApp.Instance.Init_GUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, Codeman.VersionState < Codeman.VersionStates.Stable, Codeman.WindowsRegistryKey, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
			if (bFirstStart)
			{
				UpdateContextMenu();
				PPApp.Instance.RegisterWeeklyTask();
			}
			try
			{
				// Crash logs are cleaned up after the prompt whether or not a report was sent; any
				// exception here is swallowed so startup continues.
				if (((App)System.Windows.Application.Current).HasCrashLogs())
				{
					string crashMessage = Ash_Lang2.Interop.Lang._("PrivacyProtector.Crash.Text", "%APPNAME% had a problem and crashed during the last session.\n\nTo help us diagnose and fix the problem, you can send us a crash report.\n\nDo you want to send a problem report now?");
					crashMessage = crashMessage.Replace("%APPNAME%", Codeman.ApplicationName);
					if (ShowMessage(crashMessage, Ash_Lang2.Interop.Lang._("PrivacyProtector.Crash.Caption", "Crash detected"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Hand, 0) == System.Windows.Forms.DialogResult.Yes)
					{
						SendReport("crash detected after restart", "Crash Report %APPNAME%", false);
					}
					((App)System.Windows.Application.Current).CleanupLastCrashes();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Clears earlier report attachments, attaches either all logs and crashes (bForceAllFiles)
		/// or the current log and crashes (only when crash logs exist), and sends the report with
		/// this window's handle as owner.
		/// </summary>
		private void SendReport(string sThoughts, string sSpecialTitle, bool bForceAllFiles)
		{
			Ash_Inet.Ash_Inet2.ainet_ProblemReportClearFiles();

			if (bForceAllFiles || ((App)System.Windows.Application.Current).HasCrashLogs())
			{
				string[] crashLogs;
				if (bForceAllFiles)
				{
					crashLogs = ((App)System.Windows.Application.Current).GetLogFileList_AllLogsAndAllCrashes();
				}
				else
				{
					crashLogs = ((App)System.Windows.Application.Current).GetLogFileList_ActualLogAndAllCrashes();
				}
				foreach (var crashLog in crashLogs)
				{
					Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(crashLog);
				}
			}


			if (m_ixveNoWindowInteropHelper == null)
			{
				m_ixveNoWindowInteropHelper = new WindowInteropHelper(this);
			}

			// EnsureHandle creates the native window handle if it does not exist yet, so the
			// native sender always gets a valid owner.
			IntPtr helperPtr = m_ixveNoWindowInteropHelper.EnsureHandle();
			Ash_Inet.Ash_Inet2.ainet_ProblemReportSend(helperPtr);
		}


		private void HandleUpdateEnable()
		{
			m_MenuItemData.UpdateEnable();
		}

		private void UpdateContextMenu()
		{
			var menuText = Ash_Lang2.Interop.Lang._("PrivacyProtector.ContextMenu.Text", "Open with %APPNAME%");
			menuText = menuText.Replace("%APPNAME%", Codeman.ApplicationName);
			PPApp.Instance.UpdateContextMenuEntries(menuText);
		}

		/// <summary>
		/// Returns true only while the stored flag is non-zero (default 1) and stores 0 at once, so
		/// only the first call ever returns true.
		/// </summary>
		private bool CheckFirstStart()
		{
			bool bFirstStart = LoadInt(Globals.REG_FIRSTSTART, 1) != 0;
			StoreInt(Globals.REG_FIRSTSTART, 0);
			return bFirstStart;
		}

		public object loadResource(string sResourceName)
		{
			return TryFindResource(sResourceName);
		}

		public void StoreString(String sName, String sValue)
		{
			PPApp.Instance.StoreString(sName, sValue);
		}
		public String LoadString(String sName, String sDefault)
		{
			return PPApp.Instance.LoadString(sName, sDefault);
		}

		/// <summary>
		/// Null and false are both stored as 0, true as 1; LoadBool treats any non-zero value as
		/// true.
		/// </summary>
		public void StoreBool(String sName, Boolean? bValue)
		{
			int nValue = (bValue == null) || (bValue.Value == false) ? 0 : 1;
			StoreInt(sName, nValue);

		}

		public void StoreInt(String sName, int nValue)
		{
			PPApp.Instance.StoreInt(sName, nValue);
		}
		public Boolean LoadBool(String sName, Boolean bDefault)
		{
			int nDefault = bDefault ? 1 : 0;
			return PPApp.Instance.LoadInt(sName, nDefault) != 0;
		}

		public int LoadInt(String sName, int nDefault)
		{
			return PPApp.Instance.LoadInt(sName, nDefault);
		}

		public void StoreSystemString(String sName, String sValue)
		{
			PPApp.Instance.StoreSystemString(sName, sValue);
		}

		public String LoadSystemString(String sName, String sDefault)
		{
			return PPApp.Instance.LoadSystemString(sName, sDefault);
		}

		private void CloseApp()
		{
			log.Info("Calling close...");
			this.Close();
		}

		public void ShowHelp(String sHelpTopic)
		{
			PPApp.Instance.ShowHelp(Ash_Lang2.AshLangManager.CurrentLanguage.FullID, sHelpTopic);
		}

		/// <summary>
		/// Defers the first-show work with BeginInvoke so it runs after the current render pass
		/// instead of inside the ContentRendered handler.
		/// </summary>
		private void Window_ContentRendered(object sender, System.EventArgs e)
		{
			log.Info("1");
			Dispatcher.BeginInvoke(new Action(() =>
			{
				log.Info("*1");
				if (m_bShownHandled == false)
				{
					m_bShownHandled = true;

					PPApp.Instance.OnWindowShown(this);

					// The service menu badge is raised once per pending in-app message, plus one
					// when the licence is not the full version and IsVNR is false.
					int nShown = IxveNoManager.GetInAppMessageCount();
					NotificationList = createInAppMessageList(nShown);
					if (!IxveNoHelper.IsVNR())
					{
						// set Notification Bubble for "Buy now" menuitem if free version is registered
						if (IxveNoHelper.GetVersionFeatures() != IxveNoHelper.VersionFeatures.FULL)
						{
							++nShown;
							int menuId = 20;
							IntPtr buffer = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsTextByMenuID(menuId);
							string text = Marshal.PtrToStringUni(buffer);
						}
					}
					for (int i = 0; i < nShown; ++i)
					{
						mainToolMenu.IncNotification("toolMenu_Service");
					}

					log.Info("*2");
					// check for and show registration window (if neccecary)
					Ash_Inet.Ash_Inet2.AinetResult nResult = Ash_Inet.Ash_Inet2.ainet_StartAllChecks(IxveNoInteropWindow.EnsureHandle());
					log.Info("*3");
					if (nResult == Ash_Inet.Ash_Inet2.AinetResult.ERROR_INTERNET_CONNECTION_FAKED)
					{
						log.Info("*4");
						CloseApp();
					}
					else if (nResult != Ash_Inet.Ash_Inet2.AinetResult.NO_REGISTRATION_UPDATE)
					{
						log.Info("*5");
						IxveNoHelper.fireIxveNoRegistrationUpdateHandler();
					}
					log.Info("*6");
				}
			}));
			log.Info("2");
		}

		private List<Ash_Inet.Ash_Inet2.InAppMessageType> createInAppMessageList(int count)
		{
			List<Ash_Inet.Ash_Inet2.InAppMessageType> messageList = new List<Ash_Inet.Ash_Inet2.InAppMessageType>();

			for (int i = 0; i < count; i++)
			{
				messageList.Add(IxveNoManager.GetInAppMessageType(i));
			}

			return messageList;
		}

		/// <summary>
		/// Creates the timer once and reuses it; its Tick stops the timer and calls Close again,
		/// which runs Window_Closing anew.
		/// </summary>
		private void StartCloseTimer(int nInterval)
		{
			{
				if (m_RecloseTimer == null)
				{
					m_RecloseTimer = new System.Windows.Forms.Timer();
					m_RecloseTimer.Tick += (object s, EventArgs e) =>
					{
						m_RecloseTimer.Stop();
						this.Close();
					};
				}
				m_RecloseTimer.Interval = nInterval;
				m_RecloseTimer.Start();
			}
		}

		/// <summary>
		/// Close is refused while a background process runs, and postponed when requested too soon
		/// after start; otherwise the window rectangle and maximized state are saved for
		/// Window_Initialized.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs eArgs)
		{
			log.Info("Try to close program...");

			if (!this.LogoImageTopLeft.IsEnabled)
			{
				string sMessage = Ash_Lang2.Interop.Lang._("PrivacyProtector.Processrunning.Text", "You can not quit the application as long as a background process is running.");
				string sCaption = Ash_Lang2.Interop.Lang._("PrivacyProtector.Processrunning.Caption", "A background process is running");
				ShowMessage(sMessage, sCaption, System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk, 0);
				log.Info("Closing aborted by running background process.");
				eArgs.Cancel = true;
				return;
			}
			// 10 * 1000 * 100 = 1,000,000 ticks, which is 0.1 seconds at 100 ns per tick; a close
			// inside that window is cancelled and retried by a timer one second later.
			if (DateTime.Now.Ticks - m_StartTimeTicks < 10 * 1000 * 100)
			{
				StartCloseTimer(1000);
				eArgs.Cancel = true;
				log.Info("Closing aborted by timer.");
				return;
			}

			PPApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_X, (int)this.Left);
			PPApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_Y, (int)this.Top);
			// ActualWidth and ActualHeight record the rendered size rather than the requested
			// Width and Height.
			PPApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_WIDTH, (int)this.ActualWidth);
			PPApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_HEIGHT, (int)this.ActualHeight);
			bool bMaximized = this.WindowState == System.Windows.WindowState.Maximized;
			PPApp.Instance.StoreInt(Globals.REG_WINDOW_MAXIMIZED, bMaximized ? 1 : 0);
			log.Info("Closing program");
		}

		private void CreateControls()
		{
			HandleMainCommand(MainCommands.menu_startpage);
		}

		/// <summary>
		/// Closing a wizard returns to the start page through the normal dispatch, which also
		/// re-enables the main menu.
		/// </summary>
		public void HandleCloseWizard()
		{
			HandleMainCommand(MainCommands.menu_startpage);
		}
		private void HandleDeleteFileWizard()
		{
			WizardRunners.doDeleteFileWizard(this.toolWindowParent, this);
		}

		private void HandleDecryptionWizard(Peru.Uri uri)
		{
			WizardRunners.doDecryptDataWizard(this.toolWindowParent, this, uri);
		}

		private void HandleEncryptionWizard()
		{
			WizardRunners.doEncryptDataWizard(this.toolWindowParent, this);
		}

		private void HandleEncryptionToDiscWizard()
		{
			WizardRunners.doEncryptDataToDiscWizard(this.toolWindowParent, this);
		}

		private void HandleEncryptionAndMailWizard()
		{
			PrivacyProtector.wizard.classes.WizardRunners.doEncryptDataToMailWizard(this.toolWindowParent, this);
		}


		public UsbManager GetUsbManager()
		{
			return usbManager;
		}

		private void HandleCreatePwDisc()
		{
			PrivacyProtector.wizard.classes.WizardRunners.doCreatePwDisc(this.toolWindowParent);
		}

		private void HandleCleanSystem()
		{
			PrivacyProtector.wizard.classes.WizardRunners.doCleanSystem(this.toolWindowParent, this);
		}

		private void HandleShowServicePage()
		{
			PrivacyProtector.wizard.classes.WizardRunners.doServicePage(this.toolWindowParent, this);
		}
		private void HandleShowSettingsPage()
		{
			PrivacyProtector.wizard.classes.WizardRunners.doSettingsPage(this.toolWindowParent, this);
		}

		/// <summary>
		/// Shows the start page and re-enables the menu and logo, which also allows closing the
		/// window again.
		/// </summary>
		private void HandleShowStatusPage()
		{
			PrivacyProtector.wizard.classes.WizardRunners.showStartPage(this.toolWindowParent, this);
			EnableMainMenu();
		}

		/// <summary>
		/// The enableMenu storyboard plays only when the menu was blurred, i.e. after
		/// DisableMainMenu, so a menu that is already enabled does not animate.
		/// </summary>
		public void EnableMainMenu()
		{
			if (this.MainMenuGrid.Effect != null)
			{
				BeginStoryboard((Storyboard)this.Resources["enableMenu"]);
			}
			MainMenuGrid.Effect = null;
			mainToolMenu.EnableControls();
			LogoImageTopLeft.IsEnabled = true;
		}

		/// <summary>
		/// Disabling the logo marks a background process as running; Window_Closing refuses to
		/// close until EnableMainMenu runs.
		/// </summary>
		public void DisableMainMenu()
		{
			this.MainMenuGrid.Effect = new BlurEffect();
			this.mainToolMenu.DisableControls();
			LogoImageTopLeft.IsEnabled = false;
			BeginStoryboard((Storyboard)this.Resources["disableMenu"]);
		}

		/// <summary>
		/// Redirects blocked commands to the start page. The recursion ends after one level because
		/// menu_startpage is exempt from both trial checks. Otherwise it locks the menu for the
		/// command, runs the matching handler and refreshes the menu enable state.
		/// </summary>
		public void HandleMainCommand(MainCommands command)
		{
			if(IsControlDisabledAfterTrial(command))
			{
				HandleMainCommand(MainCommands.menu_startpage);
				return;
			}
			log.Info("Executing mainCommand: " + command);
			if (IsTrialLimitReached(command))
			{
				HandleMainCommand(MainCommands.menu_startpage);
				return;
			}
			
			// Menu state is updated before the wizard starts, so the wizard opens with the menu
			// already locked for this command.
			this.mainToolMenu.ReleaseAndLockControls(command);

			if (command == MainCommands.menu_encrypt)
				this.HandleEncryptionWizard();

			if (command == MainCommands.menu_encrypttodisc)
				this.HandleEncryptionToDiscWizard();

			if (command == MainCommands.menu_encryptmail)
				this.HandleEncryptionAndMailWizard();

			// A null URI starts the decryption wizard without a preselected file, unlike the
			// command-line path in MainWindow_Loaded.
			if (command == MainCommands.menu_decrypt)
				this.HandleDecryptionWizard(null);

			if (command == MainCommands.menu_deletefile)
				this.HandleDeleteFileWizard();

			if (command == MainCommands.menu_createpwdisc)
				this.HandleCreatePwDisc();

			if (command == MainCommands.menu_cleansystem)
				this.HandleCleanSystem();

			if (command == MainCommands.menu_service)
				this.HandleShowServicePage();

			if (command == MainCommands.menu_settings)
				this.HandleShowSettingsPage();

			if (command == MainCommands.menu_startpage)
				this.HandleShowStatusPage();

			if (command == MainCommands.menu_sendProblemReport)
				this.SendReport("User initiated sending report", "Problem Report %APPNAME%", true);

			this.HandleUpdateEnable();
		}

		public void OpenFolder(Peru.Uri uri)
		{
			if (Peru.System.FolderExists(uri))
			{
				// Open the folder in the Windows shell
				System.Diagnostics.Process.Start(Pathes.UriToNativePath(uri));
			}
		}

		/// <summary>
		/// Ignores which shortcut fired and always shows help, so any gesture added through
		/// AddShortCut behaves like F1.
		/// </summary>
		void ShortCutsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// F1: help on the wizard page shown, else the welcome topic.
			Common.Wizard.DefaultWizard wizard = toolWindowParent.Child as Common.Wizard.DefaultWizard;
			ShowHelp(wizard != null ? wizard.NavigationControl.HelpTopic : Globals.HelpIDWelcome);
		}

		private void LogoImageTopLeft_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			HandleMainCommand(MainCommands.menu_startpage);
		}

		/// <summary>
		/// The buy-now tracking parameter ends in "_trial_finished" when exactly zero days remain
		/// and "_in_trial" otherwise.
		/// </summary>
		void BuyNowButtonClick(object sender, RoutedEventArgs e)
		{
			String isTrialFinished = IxveNoHelper.GetTrialDaysLeft() == 0 ? "_trial_finished" : "_in_trial";
			IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_bottom_bar" + isTrialFinished);
		}

		/// <summary>
		/// Outside a trial the scan control is always enabled; in a trial it needs a positive
		/// remaining usage count.
		/// </summary>
		public Boolean IsScanControlEnabledInTrial(int nTrialUsage)
		{
			if (!PrivacyProtector.wizard.classes.IxveNoHelper.IsTrial())
			{
				return true;
			}

			return nTrialUsage > 0;
		}

		/// <summary>
		/// Only the three encryption commands and file deletion are size-limited, and only in trial
		/// mode; the limit is exceeded when the tracked data size goes past 500 * 1024 * 1024 =
		/// 524,288,000 bytes, and a message is shown before returning true.
		/// </summary>
		public Boolean IsTrialLimitReached(MainCommands command)
		{
			if (command.Equals(MainCommands.menu_encrypt)
				|| command.Equals(MainCommands.menu_encrypttodisc)
				|| command.Equals(MainCommands.menu_encryptmail)
				|| command.Equals(MainCommands.menu_deletefile))
			{
				if (!PrivacyProtector.wizard.classes.IxveNoHelper.IsTrial())
				{
					return false;
				}

				long nDataSizeValue = GetStatisticsManager().GetDataSizeValue(command);
				if (nDataSizeValue > 500 * 1024 * 1024) // 500mb
				{
					string Caption = Ash_Lang2.Interop.Lang._("Privacyprotector.TrialLimit.Caption", "Trial limit reached");
					string Text = Ash_Lang2.Interop.Lang._("Privacyprotector.TrialLimit.Text", "You've reached the %SIZE%mb trial limit for this module. Please buy %PROGRAMNAME% to proceed.");

					Text = Text.Replace("%SIZE%", "500");
					Text = Text.Replace("%PROGRAMNAME%", Codeman.ApplicationName);
					ShowMessage(Text, Caption, System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk, 0);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Start page, decryption, service and settings stay usable after the trial ends; every
		/// other command is blocked only when the trial has exactly zero days left.
		/// </summary>
		public Boolean IsControlDisabledAfterTrial(MainCommands command)
		{
			if(command.Equals(MainCommands.menu_startpage) || command.Equals(MainCommands.menu_decrypt)
				|| command.Equals(MainCommands.menu_service) || command.Equals(MainCommands.menu_settings))
			{
				return false;
			}
			if(IxveNoHelper.IsTrial() && IxveNoHelper.GetTrialDaysLeft() == 0)
			{
				return true;
			}
			return false;
		}
	}
}
