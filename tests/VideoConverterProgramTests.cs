using System;
using System.IO;
using Peru;
using VideoConverter.Classes;
using VideoConverter.Enumerations;
using Xunit;
using SubType = MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum;
using Uri = Peru.Uri;

namespace Tests
{
    /// <summary>
    /// Rules of VideoConverter's own code that run without WPF.
    /// </summary>
    public class VideoConverterProgramTests
    {
        /// <summary>
        /// The checks TargetFolderPage makes on a typed folder name: an empty name is refused,
        /// invalid characters are found, and a nested name becomes a folder below the target.
        /// </summary>
        [Fact]
        public void NewFolderNameRules()
        {
            Assert.Null(Utils.GetRelativePeruUriFromString("", true));

            using (Uri invalid = Utils.GetRelativePeruUriFromString("a|b", true))
            {
                Assert.NotEqual(invalid.ToString(), Peru.System.FixInvalidCharsInPath(invalid.ToString(), "_", false));
            }

            using (Uri target = Pathes.NativePathToUri(Path.Combine(Path.GetTempPath(), "target") + Path.DirectorySeparatorChar))
            using (Uri name = Utils.GetRelativePeruUriFromString("clips/new", true))
            using (Uri newFolder = new Uri(target, name))
            {
                Assert.Equal(name.ToString(), Peru.System.FixInvalidCharsInPath(name.ToString(), "_", false));
                Assert.True(newFolder.IsFolder);
                Assert.True(newFolder.IsChildOf(target));
            }
        }

        /// <summary>
        /// The engine's format subtypes map onto the categories of the format page (the last
        /// selected format is restored into its category this way); DVD and Blu-ray share one
        /// category, and a subtype without a category is refused.
        /// </summary>
        [Fact]
        public void FormatSubtypesMapOntoFormatPageCategories()
        {
            Assert.Equal(Categories.Category.msb_Convert, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_Convert));
            Assert.Equal(Categories.Category.msb_AudioConvert, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_AudioConvert));
            Assert.Equal(Categories.Category.msb_Devices, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_Device));
            Assert.Equal(Categories.Category.msb_Upload, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_Upload));
            Assert.Equal(Categories.Category.msb_Gaming, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_Gaming));
            Assert.Equal(Categories.Category.msb_DVD_BluRay, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_DVD));
            Assert.Equal(Categories.Category.msb_DVD_BluRay, Categories.GetCategoryFromMovieStudioCategory(SubType.msb_BluRay));
            Assert.Throws<ArgumentOutOfRangeException>(() => Categories.GetCategoryFromMovieStudioCategory(SubType.Avi));
        }

        /// <summary>
        /// The movie editor's values (-50..50, sharpness 0..100) become the colour-correction
        /// parameters of the preview and the encoder, linear on each side of zero.
        /// </summary>
        [Fact]
        public void EditorValuesBecomeEffectParameters()
        {
            Assert.Equal(1.0, Utils.CalculateGamma(25), 9);
            Assert.Equal(-0.5, Utils.CalculateGamma(-25), 9);
            Assert.Equal(3.0, Utils.CalculateSaturation(50), 9);
            Assert.Equal(-1.0, Utils.CalculateBrightness(-50), 9);
            Assert.Equal(0.0, Utils.CalculateContrast(0), 9);
            Assert.Equal(0.25, Utils.CalculateSharpness(25), 9);
        }
    }
}
