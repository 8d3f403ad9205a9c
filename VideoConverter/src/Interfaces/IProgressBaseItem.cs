/*
 * Declares an item whose conversion progress, phase, preview picture and error state can be bound,
 * with change notification from INotifyPropertyChanged, alongside its movie items and two Convert
 * overloads that report success as a bool.
 */
using System.ComponentModel;
using System.Collections.Generic;
using VideoConverter.Interfaces;
using VideoConverter.Classes;
using Peru;
using System.Windows.Media.Imaging;
using static VideoConverter.Enumerations.EncoderPhases;
using VideoConverter.Enumerations;


namespace VideoConverter.Interfaces
{
    public interface IProgressBaseItem : INotifyPropertyChanged
    {
        FormatProfile Profile { get; }

        double Progress { get; set; }

        string ProgressString { get; }

        string Label { get; set; }

        double ItemDuration { get; }

        BitmapSource ProgressPicture { get; set; }

        EncoderPhase Phase { get; set; }

        bool IsActiveProgress { get; set; }

        bool IsProgressIndeterminate { get; set; }

        string ItemFinished { get; }

        List<MovieItem> MovieItems { get; set; }

        int IndexPriority { get; set; }

        /// <summary>
        /// Beyond the plain overload, the output location comes back through sOutUri, and the audio
        /// quality defaults to -1 when omitted.
        /// </summary>
        bool Convert(FormatProfile selectedProfile, Uri targetUri, out string sOutUri, int nSelectedAudioQuality = -1);

        bool Convert(FormatProfile selectedProfile, Uri targetUri);

        void RunFinish();

        bool HasError { get; set; }
    }
}
