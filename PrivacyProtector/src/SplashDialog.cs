using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivacyProtector
{
    /// <summary>
    /// Start-up splash: a borderless window with the program's name that fades in, reports the end
    /// of the fade-in and is hidden and closed by the application.
    /// </summary>
    public class SplashDialog : Window
    {
        public delegate void FadeInCompleteHandler(object sender);

        public event FadeInCompleteHandler OnFadeInComplete;

        public SplashDialog(bool bOemVariant, bool bTopmost)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = bTopmost;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;
            Opacity = 0;
            // The OEM variant shows no product name.
            Content = new TextBlock
            {
                Text = bOemVariant ? "" : Codeman.ApplicationName + " " + Codeman.DisplayVersionShort,
                FontSize = 20,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        public void ShowSplash()
        {
            Show();
            DoubleAnimation fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
            fadeIn.Completed += (s, e) =>
            {
                if (OnFadeInComplete != null)
                    OnFadeInComplete(this);
            };
            BeginAnimation(OpacityProperty, fadeIn);
        }

        public void HideSplash()
        {
            Hide();
        }
    }
}
