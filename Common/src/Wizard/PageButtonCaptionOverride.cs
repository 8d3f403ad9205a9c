using System;

namespace Common.Wizard
{
    /// <summary>
    /// Ermoeglicht das Ueberschreiben der Buttontexte in den Wizardpages.
    /// 
    /// Damit kann auf Properties die das Interface IWizardPage implementieren
    /// Attribute vergeben werden um die Captions der Controllbuttons (Next/Prev/Finish)
    /// anzupassen.
    /// 
    /// Handwerklich Umsetzung von PageStoryboardAnnotation
    /// 
    /// Fuer Doku siehe dort.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=true, Inherited=true)]
    public class PageButtonCaptionOverride : Attribute
    {
        /// <summary>
        /// Welcher Button soll ueberschrieben werden?
        /// </summary>
        public PageButtonTypeEnum ButtonType { get; set; }

        /// <summary>
        /// Only Prev and Next are listed; there is no separate Finish entry.
        /// </summary>
        public enum PageButtonTypeEnum
        {
            ButtonPrev,
            ButtonNext,
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="type">Annotation-Typ, also welcher Button ist betroffen.</param>
        public PageButtonCaptionOverride(PageButtonTypeEnum type)
        {
            // AllowMultiple lets one property carry an override for each button type.
            this.ButtonType = type;
        }
    }
}
