using System;

namespace Common.Wizard
{
    /// <summary>
    /// Placed on a Storyboard property of a wizard page: the storyboard replaces the wizard's
    /// default one for the named page transition.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PageStoryboardAnnotation : Attribute
    {
        public enum StoryboardTypeEnum
        {
            NextIn,
            NextOut,
            PrevIn,
            PrevOut
        }

        public StoryboardTypeEnum StoryboardType { get; set; }

        public PageStoryboardAnnotation(StoryboardTypeEnum type)
        {
            this.StoryboardType = type;
        }
    }
}
