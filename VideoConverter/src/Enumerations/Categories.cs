/*
 * Maps media-format subtypes from the MovieStudio interop profile onto the converter's own
 * Category values, and declares that Category enum plus an UploadType enum. DVD and Blu-ray fold
 * into one category, and any subtype without a case throws.
 */
namespace VideoConverter.Enumerations
{
  public static class Categories
  {
    #region Helper methods

    /// <summary>
    /// This method converts the categories from the manager-dll to the Video Converter specific categories.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static Category GetCategoryFromMovieStudioCategory( MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum type )
    {
      // Both msb_BluRay and msb_DVD return msb_DVD_BluRay, so the result cannot be mapped back to
      // a single subtype. Any value without a case, including one added to the interop enum later,
      // throws ArgumentOutOfRangeException carrying that value.
      switch( type )
      {
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_None:
          return Category.msb_None;
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Convert:
          return Category.msb_Convert;
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Upload:
          return Category.msb_Upload;
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_BluRay:
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_DVD:
          return Category.msb_DVD_BluRay;
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Device:
          return Category.msb_Devices;
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert:
          return Category.msb_AudioConvert;
        case MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Gaming:
          return Category.msb_Gaming;
        default:
          throw new System.ArgumentOutOfRangeException( "type", type, null );
      }
    }
    #endregion

    /// <summary>
    /// Only msb_None has an explicit value; the rest count up from 0, so msb_Gaming is 6, and
    /// reordering members changes their numbers.
    /// </summary>
    public enum Category
    {
      msb_None = 0,
      msb_Convert,
      msb_AudioConvert,
      msb_DVD_BluRay,
      msb_Devices,
      msb_Upload,
      msb_Gaming
    }

    /// <summary>
    /// No explicit values, so msb_only_convert is 0 and is the default of an unset field.
    /// </summary>
    public enum UploadType
    {
      msb_only_convert,
      msb_upload_YouTube,
      msb_upload_Dailymotion
    }
  }
}
