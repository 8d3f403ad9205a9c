/*
 * A control for editing video correction settings held in one VideoCorrectionDataContext instance.
 * That instance is also the control's DataContext, so bound elements follow each change through
 * PropertyChanged. The data class clamps its numeric values to fixed ranges and wraps rotation
 * into about ±π. Assign copies every value through these setters, and both Clone and the reset
 * button rely on it. The buttons rotate by quarter turns, toggle mirroring or restore defaults.
 * ButtonContent lets the host place its own content in the control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VideoConverter.Classes;

namespace VideoConverter
{
  /// <summary>
  /// Interaction logic for VideoCorrectionControl.xaml
  /// </summary>
  public partial class VideoCorrectionControl : UserControl
  {
    #region VideoCorrectionSettings

    public class VideoCorrectionDataContext : INotifyPropertyChanged, ICloneable
    {
      #region fields

      private int m_nSaturation;
      private int m_nBrightness;
      private int m_nGamma;
      private double m_fRotation;
      private int m_nSharpness;
      private int m_nContrast;
      private bool m_isMirrorV;
      private bool m_isMirrorH;
      private bool m_bShouldApplyToAllVideos;

      #endregion

      public event PropertyChangedEventHandler PropertyChanged;

      public VideoCorrectionDataContext()
      {
        m_nSaturation = 0;
        m_nBrightness = 0;
        m_nGamma = 0;
        m_nSharpness = 0;
        m_nContrast = 0;
        m_fRotation = 0;
        m_isMirrorH = false;
        m_isMirrorV = false;
        m_bShouldApplyToAllVideos = false;
      }

      #region Helper methods

      /// <summary>
      /// Limits to the inclusive range. For example, with -50..50, 70 gives 50, -80 gives -50 and
      /// 20 stays 20.
      /// </summary>
      private int ClampValue( int nValue, int nMin, int nMax )
      {
        if( nValue < nMin )
        {
          return nMin;
        }
        if( nValue > nMax )
        {
          return nMax;
        }
        return nValue;
      }

      #endregion

      #region Helper properties

      public int Saturation
      {
        get { return m_nSaturation; }
        set
        {
          // Saturation, brightness, gamma and contrast all use -50..50, and 0 is the neutral
          // default.
          m_nSaturation = ClampValue( value, -50, 50 );
          OnPropertyChanged( "Saturation" );
        }
      }

      public int Brightness
      {
        get { return m_nBrightness; }
        set
        {
          m_nBrightness = ClampValue( value, -50, 50 );
          OnPropertyChanged( "Brightness" );
        }
      }

      public int Gamma
      {
        get { return m_nGamma; }
        set
        {
          m_nGamma = ClampValue( value, -50, 50 );
          OnPropertyChanged( "Gamma" );
        }
      }

      public double Rotation
      {
        get { return m_fRotation; }
        set
        {
          // Wraps by at most one 2π step in either direction, and ±π itself is kept. Starting at
          // 0, three left rotations give π/2, then π (kept), then 3π/2, which becomes -π/2.
          m_fRotation = value;
          if( m_fRotation > Math.PI )
          {
            m_fRotation -= 2 * Math.PI;
          }
          if( m_fRotation < -Math.PI )
          {
            m_fRotation += 2 * Math.PI;
          }
          OnPropertyChanged( "Rotation" );
        }
      }

      public int Sharpness
      {
        get { return m_nSharpness; }
        set
        {
          // Unlike the other values, sharpness runs from 0 to 100.
          m_nSharpness = ClampValue( value, 0, 100 );
          OnPropertyChanged( "Sharpness" );
        }
      }

      public int Contrast
      {
        get { return m_nContrast; }
        set
        {
          m_nContrast = ClampValue( value, -50, 50 );
          OnPropertyChanged( "Contrast" );
        }
      }

      public bool ShouldApplyToAllVideos
      {
        get { return m_bShouldApplyToAllVideos; }
        set
        {
          m_bShouldApplyToAllVideos = value;
          OnPropertyChanged( "ShouldApplyToAllVideos" );
        }
      }

      public bool IsMirrorV
      {
        get { return m_isMirrorV; }
        set
        {
          m_isMirrorV = value;
          OnPropertyChanged( "IsMirrorV" );
        }
      }

      public bool IsMirrorH
      {
        get { return m_isMirrorH; }
        set
        {
          m_isMirrorH = value;
          OnPropertyChanged( "IsMirrorH" );
        }
      }

      #endregion

      protected virtual void OnPropertyChanged( string propertyName )
      {
        if( PropertyChanged != null )
        {
          PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
        }
      }

      /// <summary>
      /// Copies through the setters, so values are clamped again and every property raises
      /// PropertyChanged. When copying into the bound instance, as Reset does, this refreshes the
      /// UI.
      /// </summary>
      public void Assign( VideoCorrectionDataContext other )
      {
        Brightness = other.Brightness;
        Gamma = other.Gamma;
        Contrast = other.Contrast;
        Saturation = other.Saturation;
        Sharpness = other.Sharpness;
        ShouldApplyToAllVideos = other.ShouldApplyToAllVideos;
        Rotation = other.Rotation;
        IsMirrorH = other.IsMirrorH;
        IsMirrorV = other.IsMirrorV;
      }

      #region IClonable

      public object Clone()
      {
        // Starts from defaults and copies every value, so the clone shares no state with this
        // instance and has no subscribers of its own.
        var clone = new VideoCorrectionDataContext();
        clone.Assign( this );
        return clone;
      }

      #endregion //IClonable
    } //VideoCorrectionSettings

    #endregion //VideoCorrectionSettings

    #region members

    /// <summary>
    /// The same instance serves as DataContext for the control's whole life. CorrectionData hands
    /// out this live object, and Clone gives a detached copy.
    /// </summary>
    private readonly VideoCorrectionDataContext m_videoCorrectionDataContext;

    #endregion

    public VideoCorrectionControl()
    {
      InitializeComponent();
      m_videoCorrectionDataContext = new VideoCorrectionDataContext();
      DataContext = m_videoCorrectionDataContext;
    }

    #region Properties

    public VideoCorrectionDataContext CorrectionData
    {
      get { return m_videoCorrectionDataContext; }
    }

    /// <summary>
    /// Content the host shows beside the correction settings, e.g. its OK and Cancel buttons.
    /// </summary>
    public static readonly DependencyProperty ButtonContentProperty =
      DependencyProperty.Register( "ButtonContent", typeof( object ), typeof( VideoCorrectionControl ), new PropertyMetadata( null ) );

    public object ButtonContent
    {
      get { return GetValue( ButtonContentProperty ); }
      set { SetValue( ButtonContentProperty, value ); }
    }

    #endregion

    private void ResetButton_Click( object sender, RoutedEventArgs e )
    {
      // Copying from a fresh instance sets every value to 0 or false, including
      // ShouldApplyToAllVideos, and notifies each binding.
      m_videoCorrectionDataContext.Assign( new VideoCorrectionDataContext() );
    }

    private void btnRotateRight_Click( object sender, RoutedEventArgs e )
    {
      // Right subtracts π/2. Four presses from 0 give -π/2, -π (kept), then -3π/2, which wraps to
      // π/2, then back to 0.
      m_videoCorrectionDataContext.Rotation -= Math.PI/2.0;
    }

    private void btnRotateLeft_Click( object sender, RoutedEventArgs e )
    {
      m_videoCorrectionDataContext.Rotation += Math.PI/2.0;
    }

    private void btnMirrorH_Click( object sender, RoutedEventArgs e )
    {
      // Toggles, so pressing twice restores the original state.
      m_videoCorrectionDataContext.IsMirrorH = !m_videoCorrectionDataContext.IsMirrorH;
    }

    private void btnMirrorV_Click( object sender, RoutedEventArgs e )
    {
      m_videoCorrectionDataContext.IsMirrorV = !m_videoCorrectionDataContext.IsMirrorV;
    }
  }
}
