using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Animation;

namespace Common.Wizard
{
    /// <summary>
    /// Reads the override attributes (PageButtonCaptionOverride, PageButtonEnableOverride,
    /// PageStoryboardAnnotation) from the properties of a wizard page.
    /// </summary>
    public static class AnnotationOverrideHandler
    {
        /// <summary>
        /// the value of the first page property carrying a matching attribute; false if there is none
        /// </summary>
        private static bool TryGetAnnotatedValue<TAttribute>(IWizardPage page, Func<TAttribute, bool> matches, out object value)
            where TAttribute : Attribute
        {
            value = null;
            if (page == null)
                return false;

            foreach (PropertyInfo property in page.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (property.GetCustomAttributes(typeof(TAttribute), true).Cast<TAttribute>().Any(matches))
                {
                    value = property.GetValue(page, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// the caption for the button, or string.Empty when the page does not override it
        /// </summary>
        public static string TryGetOverrideButtonCaption(IWizardPage page, PageButtonCaptionOverride.PageButtonTypeEnum buttonType)
        {
            object value;
            if (TryGetAnnotatedValue<PageButtonCaptionOverride>(page, a => a.ButtonType == buttonType, out value) && value != null)
                return value.ToString();
            return string.Empty;
        }

        /// <summary>
        /// true and the enabled state in value when the page overrides it by a bool property
        /// </summary>
        public static bool TryGetOverrideButtonEnabled(IWizardPage page, PageButtonEnableOverride.PageButtonTypeEnum buttonType, ref bool value)
        {
            object enabled;
            if (TryGetAnnotatedValue<PageButtonEnableOverride>(page, a => a.ButtonType == buttonType, out enabled) && enabled is bool)
            {
                value = (bool)enabled;
                return true;
            }
            return false;
        }

        /// <summary>
        /// the page's storyboard for entering (bIn) or leaving it forward (bNext) or back, or null for the default
        /// </summary>
        public static Storyboard TryGetOverrideStoryboard(IWizardPage page, bool bIn, bool bNext)
        {
            PageStoryboardAnnotation.StoryboardTypeEnum type = bNext
                ? (bIn ? PageStoryboardAnnotation.StoryboardTypeEnum.NextIn : PageStoryboardAnnotation.StoryboardTypeEnum.NextOut)
                : (bIn ? PageStoryboardAnnotation.StoryboardTypeEnum.PrevIn : PageStoryboardAnnotation.StoryboardTypeEnum.PrevOut);
            object storyboard;
            TryGetAnnotatedValue<PageStoryboardAnnotation>(page, a => a.StoryboardType == type, out storyboard);
            return storyboard as Storyboard;
        }
    }
}
