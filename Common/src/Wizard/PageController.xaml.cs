using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Common.Wizard
{
    /// <summary>
    /// Steuert den Wechsel zwischen den Wizardpages.
    /// </summary>
    public partial class PageController
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Delegate fuer Seitenwechsel.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="page">Neue Wizardpage</param>
        public delegate void PageChangedEventHandler(object sender, IWizardPage page);

        /// <summary>
        /// Finish Button hit.
        /// </summary>
        public event RoutedEventHandler FinishClick;

        /// <summary>
        /// Event that is fired when Wizardpage changes.
        /// </summary>
        public event PageChangedEventHandler PageChanged;

        /// <summary>
        /// Aktuelle Wizardpage.
        /// </summary>
        protected IWizardPage currentPage;

        /// <summary>
        /// Referenz auf die jeweiligen Storyboards.
        /// </summary>
        protected internal System.Windows.Media.Animation.Storyboard sbNextIn;
        protected internal System.Windows.Media.Animation.Storyboard sbNextOut;
        protected internal System.Windows.Media.Animation.Storyboard sbPrevIn;
        protected internal System.Windows.Media.Animation.Storyboard sbPrevOut;
        /// <summary>
        /// Set when the out animation starts and cleared only when the in animation completes, so
        /// it spans both halves of a page change.
        /// </summary>
        bool m_bIsStoryboardRunning = false;

        public PageController()
        {
            InitializeComponent();
            // The four default storyboards come from this control's XAML resources; each fades
            // Opacity over 0.25 seconds. Overrides from AnnotationOverrideHandler replace them per
            // page.
            sbNextIn = Resources["sbNextIn"] as Storyboard;
            sbNextOut = Resources["sbNextOut"] as Storyboard;
            sbPrevIn = Resources["sbPrevIn"] as Storyboard;
            sbPrevOut = Resources["sbPrevOut"] as Storyboard;
        }

        public bool IsStoryboardRunning
        {
            get
            {
                return m_bIsStoryboardRunning;
            }
        }

        public IWizardPage CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                setCurrentPage(value);
            }
        }

        /// <summary>
        /// Synchronized locks on this instance; storyboard callbacks run later on the dispatcher
        /// and are not covered by the lock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void setCurrentPage(IWizardPage value)
        {
            if (value != null)
            {
                log.Info("PageController: Switch wizardpage to " + value.GetType().FullName);
            }
            else
            {
                log.Info("PageController: Switch wizardpage to null");
            }

            // Captured before assignment so only the very first non-null page gets OnEnter here;
            // later pages receive OnEnter from NextPage or PreviousPage.
            bool bFirst = (currentPage == null);
            currentPage = value;
            // A page that is not a Control leaves Content null.
            this.Content = value as Control;
            if (value != null)
            {
                if (bFirst)
                {
                    // Default-Storyboards erst verwenden wenn auch eine Page vorhanden ist
                    checkPageDefaultStoryboardDependencies(value);

                    // Calling OnEnter Method for first Page
                    currentPage.OnEnter(true);
                }
            }

            // Fires on every assignment, including null; during an animated change runStoryBoard
            // raises PageChanged again after this.
            if (PageChanged != null)
            {
                PageChanged(this, value);
            }
        }

        /// <summary>
        /// Prueft, ob auf Default-Storyboards eine Abhaengigkeit besteht und
        /// erstellt diese ggf.
        /// </summary>
        /// <param name="page"></param>
        public void checkPageDefaultStoryboardDependencies(IWizardPage page)
        {
            // Derzeit wird die Existenz des RenderTransforms vorausgesetzt.
            if (!(page is UserControl))
                return;

            UserControl ctrl = (UserControl)page;
            // Only a page still on the identity transform gets the group; an existing custom
            // transform is kept so its structure is not replaced.
            if (ctrl.RenderTransform == Transform.Identity)
            {
                // Scale, skew, rotate, translate in this order, so storyboards can address
                // children by index.
                TransformGroup group = new TransformGroup();
                group.Children.Add(new ScaleTransform());
                group.Children.Add(new SkewTransform());
                group.Children.Add(new RotateTransform());
                group.Children.Add(new TranslateTransform());
                ctrl.RenderTransform = group;
            }
        }

        /// <summary>
        /// Blaettert um eine Seite vor (insofern moeglich).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void NextPage()
        {
            // Throws if no page is set yet. CanLeavePage(true) gates both moving forward and
            // finishing.
            if (currentPage.CanLeavePage(true))
            {
                // OnLeave runs before Next is read, so the page can still change its Next during
                // OnLeave.
                CurrentPage.OnLeave(true);

                // A null Next means the last page: FinishClick fires instead of an animation.
                if (CurrentPage.Next != null)
                {
                    IWizardPage next = CurrentPage.Next;
                    // Manche Seiten (z.B. setup.cs) muessen beim betreten und verlassen
                    // unterschieden werden koennen.
                    next.OnEnter(true);

                    // Gibts jetzt den Override fuer dieses Page-Uebergang?
                    Storyboard sbCurrentPageOut = AnnotationOverrideHandler.TryGetOverrideStoryboard(CurrentPage, false, true);
                    // Per-page override wins; only the default storyboard needs the transform
                    // group, so it is ensured only in that branch.
                    Storyboard sbNextCurrentPageOut = sbNextOut;
                    if (sbCurrentPageOut != null)
                        sbNextCurrentPageOut = sbCurrentPageOut;
                    else
                        checkPageDefaultStoryboardDependencies(CurrentPage);

                    // Prozedur gilt auch analog fuer den naechsten Override
                    Storyboard sbNextPageIn = AnnotationOverrideHandler.TryGetOverrideStoryboard(next, true, true);
                    Storyboard sbNextNextPageIn = sbNextIn;
                    if (sbNextPageIn != null)
                        sbNextNextPageIn = sbNextPageIn;
                    else
                        checkPageDefaultStoryboardDependencies(next);

                    // OnEnter of the next page has already run, before any animation starts.
                    runStoryBoard(sbNextCurrentPageOut, sbNextNextPageIn, next, true);
                }
                else
                {
                    // Auf die Leave Methode wird sich verlassen wenn der User auf 'Next' klickt.
                    if (FinishClick != null)
                        FinishClick(this, null);
                }
            }
        }

        /// <summary>
        /// Blaettert um eine Seite zurueck (insofern moeglich).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void PreviousPage()
        {
            // Unlike NextPage, OnLeave(false) is called only when a previous page exists.
            if (CurrentPage.CanLeavePage(false))
            {
                if (CurrentPage.Prev != null)
                {
                    IWizardPage prev = CurrentPage.Prev;
                    CurrentPage.OnLeave(false);
                    prev.OnEnter(false);

                    // Override bezueglich Storyboard checken
                    Storyboard sbCurrentPageOut = AnnotationOverrideHandler.TryGetOverrideStoryboard(CurrentPage, false, false);
                    Storyboard sbNextCurrentPageOut = sbPrevOut;
                    if (sbCurrentPageOut != null)
                        sbNextCurrentPageOut = sbCurrentPageOut;
                    else
                        checkPageDefaultStoryboardDependencies(currentPage);

                    // Analog Procedere fuer naechste Seite
                    Storyboard sbNextPageIn = AnnotationOverrideHandler.TryGetOverrideStoryboard(prev, true, false);
                    Storyboard sbNextNextPageIn = sbPrevIn;
                    if (sbNextPageIn != null)
                        sbNextNextPageIn = sbNextPageIn;
                    else
                        checkPageDefaultStoryboardDependencies(prev);

                    runStoryBoard(sbNextCurrentPageOut, sbNextNextPageIn, prev, false);
                }
            }
        }

        /// <summary>
        /// Animation der Wizardpages.
        /// </summary>
        /// <param name="sbOut">Storyboard fuer das Entfernen der aktuellen Seite.</param>
        /// <param name="sbIn">Storyboard fuer das Einfuegen der naechsten Seite.</param>
        /// <param name="page">Naechste Wizardpage.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void runStoryBoard(Storyboard sbOut, Storyboard sbIn, IWizardPage page, bool nextPage)
        {
            // Cloned so the Completed handler is attached to a fresh copy and does not pile up on
            // the shared resource storyboard.
            Storyboard storyboard = sbOut.Clone();

            // With a null target nothing runs and the running flag stays unchanged.
            if (page != null)
            {
                m_bIsStoryboardRunning = true;
                    // The page is swapped only after the out animation ends, so the old page stays
                    // visible while it fades.
                    storyboard.Completed += delegate
                    {
                        // Jetzt koennen wir setzen!
                        CurrentPage = page;

                        Storyboard sbIn2 = sbIn.Clone();
                        sbIn2.Completed += (s, e) =>
                        {
                            m_bIsStoryboardRunning = false;
                            // OnEntered comes last, after the in animation, with the direction
                            // flag.
                            page.OnEntered(nextPage);
                        };

                        ((Control)CurrentPage).BeginStoryboard(sbIn2);

                        if (PageChanged != null)
                        {
                            PageChanged(this, CurrentPage);
                        }
                    };

                    // Dann starten --> siehe delegate oben
                    ((Control)CurrentPage).BeginStoryboard(storyboard);
            }
        }
    }
}
