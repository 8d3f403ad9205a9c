using System;

namespace Common.Wizard
{
    /// <summary>
    /// Attribute placed on properties, naming the page button whose
    /// enabled state the property overrides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class PageButtonEnableOverride : Attribute
    {
        public enum PageButtonTypeEnum
        {
            ButtonHelp,
            ButtonPrev,
            ButtonNext,
            ButtonAbort
        };

        public PageButtonTypeEnum ButtonType
        {
            get;
            set;
        }

        public PageButtonEnableOverride(PageButtonTypeEnum type)
        {
            ButtonType = type;
        }
    }
}
