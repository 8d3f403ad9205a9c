using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common.Wizard;
using Common.Wizard.Interfaces;
using Common.Wizard.Delegates;


namespace Common.Wizard
{
    /// <summary>
    /// Default implementation of wizard. Interaction logic for DefaultWizard.xaml.
    /// </summary>
    public partial class DefaultWizard : System.Windows.Controls.UserControl, Common.Wizard.Interfaces.IWizard
    {

   
        /// <summary>
        /// Gets POC for XAML-based instance.
        /// </summary>
        protected PageController wizardBase = new PageController();


        /// <summary>
        /// Object of Routed event FinishClick.
        /// </summary>
        private RoutedEventHandler mFinishClick;

        /// <summary>
        /// Occurs when Wizard user clicked on Finish.
        /// </summary>
        public event RoutedEventHandler FinishClick
        {
            add { mFinishClick += value; }
            remove { mFinishClick -= value; }
        }

        /// <summary>
        /// Object of Routed event HelpClick.
        /// </summary>
        private HelpClickHandler mHelpClick;

        /// <summary>
        /// Occurs when Help navigation button is clicked.
        /// </summary>
        public event HelpClickHandler HelpClick
        {
            add { mHelpClick += value; }
            remove { mHelpClick -= value; }
        }

        /// <summary>
        /// Object of Routed event AbortClick.
        /// </summary>
        private AbortClickHandler mAbortClick;

        /// <summary>
        /// Occurs when Abort navigation button is clicked.
        /// </summary>
        public event AbortClickHandler AbortClick
        {
            add { mAbortClick += value; }
            remove { mAbortClick -= value; }
        }

        /// <summary>
        /// Object of Routed event PageChanged.
        /// </summary>
        private PageController.PageChangedEventHandler mPageChanged;

        /// <summary>
        /// Occurs when current Wizard page has been changed.
        /// </summary>
        public event PageController.PageChangedEventHandler PageChanged
        {
            add { mPageChanged += value; }
            remove { mPageChanged -= value; }
        }

        /// <summary>
        /// Internal navigation control.
        /// </summary>
        private INavigationControl navigationControl = null;


        /// <summary>
        /// Property to access the internal NavigationControl object.
        /// </summary>
        public INavigationControl NavigationControl
        {
            set
            {
                navigationControl = value;
                // Each assignment wires the control's Next, Prev, Abort and Help events to this
                // wizard, so the buttons drive this wizard's page flow.
                NavigationControl.NextClick += new RoutedEventHandler(NavigationControl_NextClick);
                NavigationControl.PrevClick += new RoutedEventHandler(NavigationControl_PrevClick);
                NavigationControl.AbortClick += new RoutedEventHandler(NavigationControl_AbortClick);
                NavigationControl.HelpClick += new HelpClickHandler(NavigationControl_HelpClick);

                // The "as" cast gives null for an INavigationControl that is not a WPF Control,
                // which leaves the bottom row empty.
                NavigationContentControl.Content = value as System.Windows.Controls.Control;
            }
            get
            {
                return navigationControl;
            }
        }

        /// <summary>
        /// Storyboards of the page transitions, replacing the defaults of the page controller.
        /// </summary>
        public Storyboard SbNextIn { get { return wizardBase.sbNextIn; } set { wizardBase.sbNextIn = value; } }
        public Storyboard SbPrevIn { get { return wizardBase.sbPrevIn; } set { wizardBase.sbPrevIn = value; } }
        public Storyboard SbNextOut { get { return wizardBase.sbNextOut; } set { wizardBase.sbNextOut = value; } }
        public Storyboard SbPrevOut { get { return wizardBase.sbPrevOut; } set { wizardBase.sbPrevOut = value; } }

        /// <summary>
        /// Triggered when Help is requested in navigation control.
        /// </summary>       
        void NavigationControl_HelpClick(object sender, string sHelpTopic)
        {
            if (mHelpClick != null)
                mHelpClick.Invoke(this, sHelpTopic);
        }

        /// <summary>
        /// Triggered when Wizard should be aborted.
        /// </summary>       
        void NavigationControl_AbortClick(object sender, RoutedEventArgs e)
        {
            // CanLeavePage is consulted only when an AbortClick handler is attached, because &&
            // short-circuits. Abort is raised only if the page agrees to be left.
            if (mAbortClick != null && this.wizardBase.CurrentPage.CanLeavePage(false))
            {
                mAbortClick.Invoke(this, this.wizardBase.CurrentPage);
            }
        }

        /// <summary>
        /// Triggered when Wizard has finished its job successfuly.
        /// </summary>
        void wizardBase_FinishClick(object sender, RoutedEventArgs e)
        {
            // Re-raised with this wizard as sender and null event args, so handlers must not read
            // e.
            if (null != mFinishClick)
                mFinishClick(this, null);
        }

        /// <summary>
        /// Triggered when Wizard page has been changed.
        /// </summary>
        void wizardBase_PageChanged(object sender, IWizardPage page)
        {
            // The caption defaults are set first and the annotation overrides after them. An
            // override therefore always wins over both Next and Finish.
            this.navigationControl.PreviousButtonEnabled = (this.CurrentPage.Prev != null);
            if (this.CurrentPage.Next == null)
            {
                // An empty LastPageNextButtonCaption selects the localized "Finish"; the
                // constructor sets it to "" for that reason.
                if (this.LastPageNextButtonCaption == "")
                {
                    this.navigationControl.NextButtonText = Ash_Lang2.Interop.Lang._("Common.Wizard.DefaultWizard.NextButton.Finish", "Finish");
                } else {
                    this.navigationControl.NextButtonText = this.LastPageNextButtonCaption;
                }
            }
            else
                this.navigationControl.NextButtonText = Ash_Lang2.Interop.Lang._("Common.Wizard.DefaultWizard.NextButton.Next", "Next");

            //http://www.codeproject.com/Tips/80608/Creating-annotations-_-modify-the-way-how-instance
            string overrideButtonCaptionNext = AnnotationOverrideHandler.TryGetOverrideButtonCaption(page, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonNext);
            string overrideButtonCaptionPrev = AnnotationOverrideHandler.TryGetOverrideButtonCaption(page, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonPrev);
                                                        
            if (overrideButtonCaptionNext != string.Empty)
            {
                this.navigationControl.NextButtonText = overrideButtonCaptionNext;
            }

            if (overrideButtonCaptionPrev != string.Empty)
            {
                this.navigationControl.PreviousButtonText = overrideButtonCaptionPrev;
            }

            // For every button, an enable override on the page wins. val is reset to true before
            // each query so each query starts from the same value.
            bool val=true; 

            if (AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonHelp, ref val) == true)
            {
                this.navigationControl.HelpButtonEnabled = val;
            }
            else
            {
                this.navigationControl.HelpButtonEnabled = true;
            }

            val = true;
            if (AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext, ref val) == true)
            {
                this.navigationControl.NextButtonEnabled = val;
            }
            else
            {
                // Without an override, Next stays enabled on the last page too, where its caption
                // reads Finish and a click raises FinishClick.
                this.navigationControl.NextButtonEnabled = true;
            }

            val = true;
            if (AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonPrev, ref val) == true)
            {
                this.navigationControl.PreviousButtonEnabled = val;
            }
            else
            {
                this.navigationControl.PreviousButtonEnabled = (this.wizardBase.CurrentPage.Prev != null);
            }

            val = true;
            if (AnnotationOverrideHandler.TryGetOverrideButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort, ref val) == true)
            {
                this.navigationControl.AbortButtonEnabled = val;
            }
            else
            {
                this.navigationControl.AbortButtonEnabled = true;
            }

            // The help topic is refreshed on every page change, so HelpClick reports the topic of
            // the page now shown.
            this.navigationControl.HelpTopic = this.wizardBase.CurrentPage.HelpTopic;
            
          

            // Subscribers are notified only after all buttons reflect the new page.
            if (null != mPageChanged)
                mPageChanged(this,page);
        }

        /// <summary>
        /// Triggered when Wizard should return to previous page.
        /// </summary>
        void NavigationControl_PrevClick(object sender, RoutedEventArgs e)
        {
            PreviousPage();
        }

        /// <summary>
        /// Triggered when Wizard should go to next page.
        /// </summary>
        void NavigationControl_NextClick(object sender, RoutedEventArgs e)
        {
            NextPage();
        }

        /// <summary>
        /// Property to access the internal CurrentPage object.
        /// </summary>
        public IWizardPage CurrentPage
        {
            get
            {
                return this.wizardBase.CurrentPage;
            }
            set
            {
                this.wizardBase.CurrentPage = value;
            }
        }

        /// <summary>
        /// Default object constructor.
        /// </summary>
        public DefaultWizard()
        {
            // The named elements exist only after InitializeComponent, and everything below uses
            // them.
            this.InitializeComponent();

            this.LastPageNextButtonCaption = "";

            // The navigation control must be set before PageChanged is subscribed, because
            // wizardBase_PageChanged dereferences navigationControl.
            this.NavigationControl = new DefaultNavigationControl();

            this.MainControl.Content = this.wizardBase;
            this.TitleControl.Content = null;

            // wizard events
            this.wizardBase.FinishClick += new RoutedEventHandler(wizardBase_FinishClick);
            this.wizardBase.PageChanged += new PageController.PageChangedEventHandler(wizardBase_PageChanged);

            // get storyboards
            NavigationControlShowStoryboard = (Storyboard)this.Resources["showNavigationControlStoryboard"];
            NavigationControlHideStoryboard = (Storyboard)this.Resources["hideNavigationControlStoryboard"];
            TitleControlShowStoryboard = (Storyboard)this.Resources["showTitleControlStoryboard"];
            TitleControlHideStoryboard = (Storyboard)this.Resources["hideTitleControlStoryboard"];
        }

        /// <summary>
        /// Gets/sets Finish button caption text.
        /// </summary>
        public string LastPageNextButtonCaption
        {
            get;
            set;
        }


        /// <summary>
        /// Gets NavigationControlShowStoryboard.
        /// </summary>
        public Storyboard NavigationControlShowStoryboard
        {
            get;
            set;
        }

        /// <summary>
        /// Gets NavigationControlHideStoryboard.
        /// </summary>
        public Storyboard NavigationControlHideStoryboard
        {
            get;
            set;
        }

        /// <summary>
        /// Gets TitleControlShowStoryboard.
        /// </summary>
        public Storyboard TitleControlShowStoryboard
        {
            get;
            set;
        }

        /// <summary>
        /// Gets TitleControlHideStoryboard.
        /// </summary>
        public Storyboard TitleControlHideStoryboard
        {
            get;
            set;
        }

        /// <summary>
        /// Go to next page in wizard sequence.
        /// </summary>
        public void NextPage()
        {
            // Navigation is ignored while a page transition storyboard runs, so clicks made during
            // the animation are dropped, not queued.
            if (!this.wizardBase.IsStoryboardRunning)
                this.wizardBase.NextPage();
        }

        /// <summary>
        /// Go to previous page in wizard sequence.
        /// </summary>
        public void PreviousPage()
        {
            if (!this.wizardBase.IsStoryboardRunning)
                this.wizardBase.PreviousPage();
        }

        /// <summary>
        /// Hide title control.
        /// </summary>
        public void HideTitle(bool animate)
        {
            // This is a no-op until a Title has been assigned.
            if (null == this.title)
                return;

            if (animate)
            {
                // The title is collapsed only when the hide animation completes, so it stays
                // visible while animating. The handler removes itself, so calls do not pile up.
                EventHandler onHidden = null;
                onHidden = (s, e) => { title.Visibility = System.Windows.Visibility.Collapsed; TitleControlHideStoryboard.Completed -= onHidden; };
                TitleControlHideStoryboard.Completed += onHidden;
                this.title.BeginStoryboard(this.TitleControlHideStoryboard);                
            }
            else
                this.title.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Show title control.
        /// </summary>
        public void ShowTitle(bool animate)
        {
            if (null == this.title)
                return;

            // The title is made visible before the show animation starts, since a collapsed
            // element would not be seen during it.
            this.title.Visibility = System.Windows.Visibility.Visible;

            if (animate)
                this.title.BeginStoryboard(this.TitleControlShowStoryboard);
        }

        /// <summary>
        /// Hide navigation control.
        /// </summary>
        public void HideNavigationControl(bool animate)
        {
            if (null == this.navigationControl)
                return;

            if (animate)
            {
                // The control is collapsed only after the hide animation completes; the handler
                // removes itself, as in HideTitle.
                EventHandler onHidden = null;
                onHidden = (s, e) => { navigationControl.Visibility = System.Windows.Visibility.Collapsed; NavigationControlHideStoryboard.Completed -= onHidden; };
                NavigationControlHideStoryboard.Completed += onHidden;
                (this.navigationControl as System.Windows.Controls.Control).BeginStoryboard(this.NavigationControlHideStoryboard);
            }
            else
                this.navigationControl.Visibility = System.Windows.Visibility.Collapsed;
        }


        /// <summary>
        /// Show navigation control.
        /// </summary>
        public void ShowNavigationControl(bool animate)
        {
            if (null == this.navigationControl)
                return;

            // The control is made visible first so the show animation can be seen.
            this.navigationControl.Visibility = System.Windows.Visibility.Visible;

            if (animate)
                (this.navigationControl as System.Windows.Controls.Control).BeginStoryboard(this.NavigationControlShowStoryboard);
        }

        /// <summary>
        /// Gets/sets Title control.
        /// </summary>
        public ContentControl Title
        {
            get
            {
                return title;
            }
            set
            {
                // The title is shown in the top row. Assigning null clears it and turns HideTitle
                // and ShowTitle into no-ops.
                title = value;
                this.TitleControl.Content = value;
            }
        }

        private ContentControl title;
    }
}
