/*
 * Loads the themes from the themes folder into an observable collection for binding, and keeps the
 * native theme manager open until disposal. Each theme's native data is copied into a ThemeItem
 * and disposed right away. Dispose and the finalizer both go through DisposeInstance, whose flag
 * makes the native release happen once.
 */
using System;
using Peru;
using MovieStudio.Interop.ThemeXml;
using MovieStudio.Interop;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using Ash_Lang2.Interop;

namespace VideoConverter.Classes
{
  public class ThemeManager : IDisposable
  {
    MovieStudio.Interop.ThemeXml.ThemeManager m_ThemeManager;
    #region Movie Studio Legacy Pattern
    private bool m_bIsDisposed;
    #endregion

    ObservableCollection<ThemeItem> m_ThemeItems = new ObservableCollection<ThemeItem>();
    public ObservableCollection<ThemeItem> ThemeItems { get { return m_ThemeItems; } }

    public ThemeManager()
    {
      // Only create an instance if it is not in design mode.
      if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
        return;
      m_ThemeManager = new MovieStudio.Interop.ThemeXml.ThemeManager(AppInfo.Instance.ThemesPath.ToString());
      // The count is read once, and the themes are fetched by index in that order.
      int count = m_ThemeManager.ThemeCount;
      for (int i = 0; i < count; i++)
      {
        using (ThemeXml themeInfo = m_ThemeManager.GetTheme(i))
        {
          m_ThemeItems.Add(new ThemeItem(themeInfo.TextID, themeInfo.DefaultText, themeInfo.PreviewURI, themeInfo.ThemeURI));
        }
      }
    }

    ~ThemeManager()
    {
      Dispose();
    }

    #region Movie Studio Legacy Pattern
    /// <summary>
    /// Synchronized locks on the instance, so an explicit Dispose and the finalizer cannot both
    /// release the native manager.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    protected void DisposeInstance()
    {
      if (!m_bIsDisposed)
      {
        m_bIsDisposed = true;
        if (m_ThemeManager != null)
          m_ThemeManager.Dispose();
        m_ThemeManager = null;
      }
    }
    #endregion

    #region IDisposable Members
    public void Dispose()
    {
      DisposeInstance();
      // After an explicit Dispose, the finalizer is skipped.
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
