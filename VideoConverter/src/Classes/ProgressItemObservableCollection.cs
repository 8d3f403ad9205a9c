/*
 * Holds the progress queue entries and turns an IndexPriority change on any entry into one
 * IndexPriorityChanged event on the collection. A single PropertyChanged handler is created in the
 * constructor. It is attached to items as they are added, and detached when they are removed,
 * replaced or cleared.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using VideoConverter.Interfaces;
using System.ComponentModel;

namespace VideoConverter.Classes
{
  public class ProgressItemObservableCollection : ObservableCollection<IProgressBaseItem>
  {
    public event EventHandler IndexPriorityChanged;

    private PropertyChangedEventHandler m_PropertyChangedCallback = null;
    public ProgressItemObservableCollection()
      : base()
    {
      m_PropertyChangedCallback = new PropertyChangedEventHandler(progressItem_PropertyChanged);
    }

    ~ProgressItemObservableCollection()
    {
      if (m_PropertyChangedCallback != null)
      {
        foreach (IProgressBaseItem item in this)
        {
          item.PropertyChanged -= m_PropertyChangedCallback;
        }
      }
      m_PropertyChangedCallback = null;
    }

    /// <summary>
    /// Clear raises Reset, which carries no OldItems, so the handlers are detached here before the
    /// base removes the items.
    /// </summary>
    protected override void ClearItems()
    {
      if (m_PropertyChangedCallback != null)
      {
        foreach (IProgressBaseItem item in this)
        {
          item.PropertyChanged -= m_PropertyChangedCallback;
        }
      }

      base.ClearItems();
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      // Base listeners are notified first; Move and Reset need no handler changes here, since
      // ClearItems covers Reset.
      base.OnCollectionChanged(e);
      if (m_PropertyChangedCallback == null)
        return;

      if (e.Action == NotifyCollectionChangedAction.Remove
        || e.Action == NotifyCollectionChangedAction.Replace)
      {
        foreach (IProgressBaseItem item in e.OldItems)
        {
          item.PropertyChanged -= m_PropertyChangedCallback;
        }
      }
      if (e.Action == NotifyCollectionChangedAction.Add
        || e.Action == NotifyCollectionChangedAction.Replace)
      {
        foreach (IProgressBaseItem item in e.NewItems)
        {
          item.PropertyChanged += m_PropertyChangedCallback;
        }
      }
    }

    void progressItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Other property names are ignored, and the event does not say which item changed.
      if (e.PropertyName == "IndexPriority")
      {
        if (IndexPriorityChanged != null)
          IndexPriorityChanged(this, new EventArgs());
      }
    }
  }
}
