/*
 * Static helpers shared across the converter: a locked cache of frozen bitmaps loaded from pack
 * resources, unique output-file naming, per-user registry settings stored as text, a WPF
 * visual-tree ancestor search, and the maths that turns source resolutions and slider values into
 * encoder settings. Output naming checks both the disk and a process-wide reservation list, and a
 * name stays reserved until ClearOutputUris is called. The resolution helpers chain together:
 * GetTargetResolution dispatches on the format subtype and, for most subtypes, calls
 * GetBestProfileIndexForResolution. That search uses IsMostly169 and GetVideoAspect to compare
 * each profile's first video quality with the source size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls.Primitives;
using MovieStudio.Interop;
using MovieStudio.Interop.Profile;
using Peru;
using VideoConverter.Controls;
using VideoConverter.Interfaces;
using Size = System.Windows.Size;
using Uri = Peru.Uri;

namespace VideoConverter.Classes
{
    public class Utils
    {
        // Real lightweight images cache (is set to default singleton of WPF, if not completely freed, can lead to memory leaks)
        private static readonly Dictionary<string, System.Windows.Media.Imaging.BitmapImage> MapImageSources =
            new Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();

        /// <summary>
        /// Returns the cached image for a resource path, matching the path case-insensitively, and
        /// creates the image on first request. sResourceName is appended directly after
        /// ";component", so it must begin with its own slash, e.g. "/Images/a.png". With
        /// bCatchExceptions true, a load failure returns null instead of throwing; nothing is
        /// cached then, so a later call tries again.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage GetImageSourceFromResourceFile(string sResourceName,
                                                                                              bool bCatchExceptions = false
            )
        {
            // The whole lookup-and-load runs under the cache lock, so two threads asking for the
            // same new name create one image, not two.
            lock (MapImageSources)
            {
                string sNormalizedKeyName = sResourceName.ToLower();
                if (MapImageSources.ContainsKey(sNormalizedKeyName))
                {
                    return MapImageSources[sNormalizedKeyName];
                }
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    string sAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                    bmp.UriSource =
                        new System.Uri("pack://application:,,,/" + sAssemblyName + ";component" + sResourceName);
                    bmp.EndInit();
                    // Freezing makes the bitmap immutable and usable from threads other than the
                    // one that created it, which a static shared cache needs.
                    if (bmp.CanFreeze)
                    {
                        bmp.Freeze();
                    }
                    MapImageSources.Add(sNormalizedKeyName, bmp);
                    return bmp;
                }
                catch (Exception)
                {
                    if (bCatchExceptions)
                    {
                        return null;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Names handed out by GetOutputUri in this process; they stop a second job from getting
        /// the same name before the first job has created its file.
        /// </summary>
        private static readonly List<Uri> OutputUris = new List<Uri>();

        /// <summary>
        /// Drops every reservation; afterwards only files that exist on disk block a name.
        /// </summary>
        public static void ClearOutputUris()
        {
            OutputUris.Clear();
        }

        /// <summary>
        /// Finds the first free name in targetUri among label.extension, label(1).extension,
        /// label(2).extension and so on; e.g. "clip" and "mp4" give clip.mp4, or clip(1).mp4 if
        /// clip.mp4 exists or is reserved. Synchronized on a static method locks the class's type
        /// object, so concurrent callers read and extend OutputUris one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static Uri GetOutputUri(string label, string extension, Uri targetUri)
        {
            Uri outputUri;
            int counter = 0;
            bool bFound = false;
            do
            {
                var sb = new StringBuilder();
                sb.Append(label);
                if (counter > 0)
                {
                    sb.Append("(")
                        .Append(counter)
                        .Append(")");
                }
                sb.Append(".")
                    .Append(extension);

                // Building a path-only Uri from the name gives its escaped form, which is then
                // resolved against targetUri as a relative Uri.
                var res = new Uri("", sb.ToString(), null, null, null, null, null);

                outputUri = new Uri(targetUri, new Uri(res.EscapedPath));
                counter++;
                if (!Peru.System.FileExists(outputUri) && !OutputUris.Contains(outputUri))
                {
                    // found unused file!
                    bFound = true;
                }
            } while (!bFound);
            // The chosen name is reserved so that later calls skip it even though no file exists
            // yet.
            OutputUris.Add(outputUri);
            return outputUri;
        }

        /// <summary>
        /// Turns a native or forward-slash path into a Peru Uri, and returns null for null or empty
        /// input. Folders get a trailing backslash, e.g. "C:/Videos" becomes "C:\Videos\", so that
        /// the result names the folder itself.
        /// </summary>
        public static Uri GetRelativePeruUriFromString(string sPath, bool bIsFolder)
        {
            if (String.IsNullOrEmpty(sPath))
            {
                return null;
            }
            string sPathNormalized = sPath.Replace("/", "\\");
            if (bIsFolder && !sPathNormalized.EndsWith("\\"))
            {
                sPathNormalized = sPathNormalized + "\\";
            }
            return Pathes.NativePathToUri(sPathNormalized);
        }

        /// <summary>
        /// Writes a string value under the application's key in HKEY_CURRENT_USER and creates the
        /// key when it is absent; the double setter below also stores its value as text through
        /// here.
        /// </summary>
        public static void SetRegistryValue(string valueName, string value)
        {
            Microsoft.Win32.RegistryKey hkUser = Microsoft.Win32.Registry.CurrentUser;
            using Microsoft.Win32.RegistryKey hkAppKey = hkUser.CreateSubKey(Codeman.WindowsRegistryKey);
            if (hkAppKey != null)
            {
                hkAppKey.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Reads from the same key without creating it; a missing key or value returns
        /// defaultValue.
        /// </summary>
        public static string GetRegistryStringValue(string valueName, string defaultValue)
        {
            Microsoft.Win32.RegistryKey hkUser = Microsoft.Win32.Registry.CurrentUser;
            using Microsoft.Win32.RegistryKey hkAppKey = hkUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (hkAppKey != null)
            {
                return (string) (hkAppKey.GetValue(valueName, defaultValue));
            }
            return defaultValue;
        }

        /// <summary>
        /// The default is text and goes through Convert.ToBoolean just like a stored value, so it
        /// must be "True" or "False" in any letter case; other text throws FormatException.
        /// </summary>
        public static bool GetRegistryBooleanValue(string valueName, string defaultValue)
        {
            Microsoft.Win32.RegistryKey hkUser = Microsoft.Win32.Registry.CurrentUser;
            using Microsoft.Win32.RegistryKey hkAppKey = hkUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (hkAppKey != null)
            {
                return Convert.ToBoolean(hkAppKey.GetValue(valueName, defaultValue));
            }
            return Convert.ToBoolean(defaultValue);
        }

        public static double GetRegistryDoubleValue(string valueName, double fDefaultValue)
        {
            Microsoft.Win32.RegistryKey hkUser = Microsoft.Win32.Registry.CurrentUser;
            using Microsoft.Win32.RegistryKey hkAppKey = hkUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (hkAppKey != null)
            {
                double fRes;
                // The text "abc" never parses as a number, so a missing value falls through to
                // fDefaultValue just as an unparsable one does.
                var s = (string) (hkAppKey.GetValue(valueName, "abc"));
                // Invariant culture matches SetRegistryDoubleValue, so "1.5" reads back the same
                // whatever the user's locale.
                if (Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out fRes))
                {
                    return fRes;
                }
                return fDefaultValue;
            }
            return fDefaultValue;
        }

        public static void SetRegistryDoubleValue(string valueName, double fValue)
        {
            SetRegistryValue(valueName, fValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Walks up the visual tree from current and returns the nearest element of type T, or null
        /// when there is none. With bReturnTopMost, a match starts a further search above it, and
        /// the outermost T in the chain is returned instead.
        /// </summary>
        public static T FindAncestor<T>(System.Windows.DependencyObject current, bool bReturnTopMost = false)
            where T : class // no WPF type here, so Utils also loads where WPF doesn't (the tests)
        {
            while (current != null)
            {
                if (current is T)
                {
                    if (bReturnTopMost)
                    {
                        // The recursive call starts at the parent, so it returns null when no
                        // other T lies above, and the current match is kept.
                        var anc =
                        (System.Windows.DependencyObject)
                        (object)FindAncestor<T>(System.Windows.Media.VisualTreeHelper.GetParent(current), true);
                        if (anc != null)
                        {
                            return (T)(object) anc;
                        }
                    }
                    return (T)(object) current;
                }
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// True when width:height lies closer to 16:9 than to 4:3. 1280x720 gives 1.78 and counts
        /// as 16:9; 720x576 gives 1.25, which is 0.08 from 4:3 against 0.53 from 16:9, so it
        /// returns false. Equal distances and a zero height also return false.
        /// </summary>
        public static bool IsMostly169(int nWidth, int nHeight)
        {
            double fAspect = (double) nWidth/nHeight;
            double f169diff = Math.Abs(fAspect - (16d/9d));
            double f43diff = Math.Abs(fAspect - (4d/3d));
            return (f169diff < f43diff);
        }

        /// <summary>
        /// Prefers the aspect block that matches bIs169 and falls back to the other one when the
        /// preferred one is null; the result is null only if the video has neither.
        /// </summary>
        public static VideoAspect GetVideoAspect(Video video, bool bIs169)
        {
            VideoAspect aspect = (bIs169 ? video.Aspect169 : video.Aspect43);
            if (aspect != null)
            {
                return aspect;
            }
            if (!bIs169)
            {
                return video.Aspect169;
            }
            return video.Aspect43;
        }

        /// <summary>
        /// Returns the size of the item with the largest pixel area; on equal areas the first item
        /// wins. An empty collection, or one where every area is zero, throws.
        /// </summary>
        public static void GetMaxResolutionForMovieItems(ICollection<MovieItem> movieItems, out int nWidth,
                                                         out int nHeight)
        {
            int nMaxSquarePixels = 0;
            MovieItem maxRatedMovieItem = null;
            foreach (MovieItem movieItem in movieItems)
            {
                int nCurSquarePixels = movieItem.SquarePixelWidth*movieItem.SquarePixelHeight;
                if (nCurSquarePixels > nMaxSquarePixels)
                {
                    maxRatedMovieItem = movieItem;
                    nMaxSquarePixels = nCurSquarePixels;
                }
            }
            if (maxRatedMovieItem == null)
            {
                throw new Exception("movieitem can't be null!");
            }
            nWidth = maxRatedMovieItem.SquarePixelWidth;
            nHeight = maxRatedMovieItem.SquarePixelHeight;
        }

        /// <summary>
        /// Turns a percentage into a fraction, e.g. 50 becomes 0.5.
        /// </summary>
        public static double CalculateSharpness(int nValue)
        {
            return nValue/100d;
        }

        /// <summary>
        /// Maps a slider value to a correction amount, with 50 as full scale: negative values are
        /// scaled by -fMin and the rest by fMax. For gamma (fMin -1, fMax 2), -50 gives -1, 0 gives
        /// 0, 25 gives 1 and 50 gives 2; values beyond ±50 go past these bounds.
        /// </summary>
        private static double InterpolateDoubleValue(int nValue, double fMin, double fMax)
        {
            if (nValue < 0)
            {
                return (nValue/50d)*(-fMin);
            }
            return (nValue/50d)*(fMax);
        }

        public static double CalculateGamma(int nValue)
        {
            return InterpolateDoubleValue(nValue, -1, 2);
        }

        public static double CalculateBrightness(int nValue)
        {
            return InterpolateDoubleValue(nValue, -1, 1);
        }

        public static double CalculateContrast(int nValue)
        {
            return InterpolateDoubleValue(nValue, -1, 1);
        }

        public static double CalculateSaturation(int nValue)
        {
            return InterpolateDoubleValue(nValue, -1, 3);
        }

        /**
         * Retrieves the smallest profile that still is larger than the given resolution
         */

        public static int GetBestProfileIndexForResolution(MovieStudio.Interop.Profile.MediaFormat format, int nWidth, int nHeight)
        {
            // Profiles are compared by the first quality of the aspect block that matches the
            // shape of the source.
            bool bIs169 = IsMostly169(nWidth, nHeight);
            int nRes = 0;
            int nMinPixelDiff = int.MaxValue;
            for (int nProfileIndex = 0; nProfileIndex < format.ProfileCount; ++nProfileIndex)
            {
                // Each interop object is disposed at the end of its using block in every
                // iteration, including iterations cut short by continue.
                using (Profile profile = format.GetProfile(nProfileIndex))
                {
                    using (Video video = profile.Video)
                    {
                        using (VideoAspect aspect = GetVideoAspect(video, bIs169))
                        {
                            using (VideoQuality quality = aspect.GetVideoQuality(0))
                            {
                                // A profile smaller than the source in either dimension cannot be
                                // chosen.
                                if ((quality.Width < nWidth) || (quality.Height < nHeight))
                                {
                                    continue;
                                }
                                // Among the remaining profiles, the one with the least surplus
                                // area wins, and >= keeps the earlier profile on ties. For a
                                // 1280x720 source and profiles of 640x360, 1280x720 and 1920x1080,
                                // index 1 wins with a surplus of 0.
                                int nPixeldiff = (quality.Width*quality.Height) - (nWidth*nHeight);
                                if (nPixeldiff >= nMinPixelDiff)
                                {
                                    continue;
                                }
                                nRes = nProfileIndex;
                                nMinPixelDiff = nPixeldiff;
                            }
                        }
                    }
                }
            }
            // When no profile is large enough, this is still 0, so the first profile is used.
            return nRes;
        }

        /// <summary>
        /// Chooses the encode size by container subtype: Http keeps the source size rounded down to
        /// multiples of 4, Avi takes the first quality of the given profile, Flv reports 0x0, and
        /// every other subtype searches format for the best-fitting profile and ignores the profile
        /// argument.
        /// </summary>
        public static void GetTargetResolution(MovieStudio.Interop.Profile.MediaFormat format, Profile profile, int nWidth, int nHeight,
                                               out int nTargetWidth, out int nTargetHeight)
        {
            if (format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Http)
            {
                // Rounding down to a multiple of 4, e.g. 1282x722 becomes 1280x720.
                nTargetWidth = nWidth - (nWidth%4);
                nTargetHeight = nHeight - (nHeight%4);
                return;
            }
            if (format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Avi)
            {
                using (Video video = profile.Video)
                {
                    using (VideoAspect aspect = GetVideoAspect(video, IsMostly169(nWidth, nHeight)))
                    {
                        using (VideoQuality quality = aspect.GetVideoQuality(0))
                        {
                            nTargetWidth = quality.Width;
                            nTargetHeight = quality.Height;
                        }
                    }
                }
                return;
            }
            if (format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Flv)
            {
                nTargetWidth = 0;
                nTargetHeight = 0;
                return;
            }

            int nBestProfileIndex = GetBestProfileIndexForResolution(format, nWidth, nHeight);
            using (Profile bestProfile = format.GetProfile(nBestProfileIndex))
            {
                using (Video video = bestProfile.Video)
                {
                    using (VideoAspect aspect = GetVideoAspect(video, IsMostly169(nWidth, nHeight)))
                    {
                        using (VideoQuality quality = aspect.GetVideoQuality(0))
                        {
                            nTargetWidth = quality.Width;
                            nTargetHeight = quality.Height;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a quality fraction into an index by subtracting steps of 1/QualityCount and
        /// counting them until the running value turns negative. With 4 qualities, 0 gives 0 and
        /// 0.5 gives 2, because 0.5, 0.25 and 0 are all still non-negative; 1.0 counts to 4 and is
        /// clamped to 3. Negative input never enters the loop and is clamped to 0.
        /// </summary>
        public static int GetBestQualityIndexForAudio(Audio audio, double fSelectedQuality)
        {
            double fQualityDiff = 1d/audio.QualityCount;
            double fCurQuality = fSelectedQuality;
            int nSelectedQualityIndex = -1;
            while (fCurQuality >= 0)
            {
                fCurQuality -= fQualityDiff;
                nSelectedQualityIndex++;
            }
            if (nSelectedQualityIndex < 0)
            {
                nSelectedQualityIndex = 0;
            }
            if (nSelectedQualityIndex >= audio.QualityCount)
            {
                nSelectedQualityIndex = audio.QualityCount - 1;
            }
            return nSelectedQualityIndex;
        }
    }
}
