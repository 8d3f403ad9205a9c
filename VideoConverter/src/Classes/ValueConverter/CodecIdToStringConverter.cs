/*
 * A WPF binding converter that turns a boxed codec identifier into a short display name such as
 * "H.264". Null, any value that is not exactly this enum type, and any identifier without a case
 * all show the localized "unknown" text. The codec names themselves are returned as fixed strings,
 * not through Lang.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ash_Lang2.Interop;

namespace VideoConverter.Classes.ValueConverter
{
    public class CodecIdToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Lang._("VideoConverter.Classes.ValueConverter.CodecIdToStringConverter.unknown", "unknown");
            }

            // The type test is exact, so only a boxed CodecIDs value passes; an int that holds the
            // same number falls back to unknown.
            if (value.GetType() != typeof (Amf2_Mediainfo.Interop.Stream.CodecIDs))
            {
                return Lang._("VideoConverter.Classes.ValueConverter.CodecIdToStringConverter.unknown", "unknown");
            }

            var codecId = (Amf2_Mediainfo.Interop.Stream.CodecIDs) value;

            switch (codecId)
            {
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.H264:
                    return "H.264";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.AAC:
                    return "AAC";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.PCM:
                    return "PCM";
                // Mpeg1 and Mpeg2 both show as "Mpeg", so the two cannot be told apart in the UI.
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.Mpeg1:
                    return "Mpeg";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.Mpeg2:
                    return "Mpeg";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.Vc1:
                    return "VC1";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.WMA:
                    return "WMA";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.AC3:
                    return "AC3";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.Mpeg4:
                    return "Mpeg4";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.FLAC:
                    return "FLAC";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.Vorbis:
                    return "Vorbis";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.MP3:
                    return "MP3";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.MP2:
                    return "MP2";
                case Amf2_Mediainfo.Interop.Stream.CodecIDs.AMR:
                    return "AMR";
                // A codec identifier without its own case here shows as unknown.
                default:
                    return Lang._("VideoConverter.Classes.ValueConverter.CodecIdToStringConverter.unknown",
                                   "unknown");
            }
        }

        /// <summary>
        /// The conversion works one way only; a binding that writes back through this converter
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
