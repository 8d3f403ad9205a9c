// Stand-in for Ash_Lang2 (Ash_Lang2.Interop.dll), the language manager: live translations in WPF; see README.md.
using System;
using System.Windows;
using System.Windows.Markup;
using Ash_Lang2.Interop;

namespace Ash_Lang2.Interop
{
    /// <summary>
    /// A translated text that shows as its text and writes the new text into target's property
    /// whenever the language changes.
    /// </summary>
    public class TranslationObject
    {
        private readonly string key;
        private readonly string defaultText;
        private readonly DependencyObject target;
        private readonly DependencyProperty property;

        public TranslationObject(string key, string defaultText, DependencyObject target, DependencyProperty property)
        {
            this.key = key;
            this.defaultText = defaultText;
            this.target = target;
            this.property = property;
            AshLangManager.LanguageChanged += OnLanguageChanged;
        }

        public string Text { get { return Lang._(key, defaultText); } }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            if (target != null && property != null)
                target.Dispatcher.Invoke(new Action(() => target.SetValue(property, Text)));
        }

        public override string ToString() { return Text; }
    }
}

namespace Ash_Lang2
{
    /// <summary>XAML: {ash:Language key, default text}</summary>
    public class LanguageExtension : MarkupExtension
    {
        private readonly string key;
        private readonly string defaultText;

        public LanguageExtension(string key, string defaultText)
        {
            this.key = key;
            this.defaultText = defaultText;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target != null && target.TargetObject is DependencyObject && target.TargetProperty is DependencyProperty)
                new TranslationObject(key, defaultText, (DependencyObject)target.TargetObject, (DependencyProperty)target.TargetProperty);
            return Lang._(key, defaultText);
        }
    }
}
