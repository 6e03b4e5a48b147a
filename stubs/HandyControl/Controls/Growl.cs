// Stand-in for HandyControl's Growl: a panel registers under a token through the attached property
// Token, and Info, Success and Warning add the message to that panel for WaitTime seconds. Callers
// may be on any thread.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public static class Growl
    {
        private static readonly Dictionary<string, Panel> panels = new Dictionary<string, Panel>();

        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Growl), new PropertyMetadata(null, OnTokenChanged));

        public static void SetToken(DependencyObject element, string value)
        {
            element.SetValue(TokenProperty, value);
        }

        public static string GetToken(DependencyObject element)
        {
            return (string)element.GetValue(TokenProperty);
        }

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Panel panel && e.NewValue is string token)
            {
                lock (panels)
                {
                    panels[token] = panel;
                }
            }
        }

        public static void Info(GrowlInfo growlInfo)
        {
            Show(growlInfo, Brushes.SteelBlue);
        }

        public static void Success(GrowlInfo growlInfo)
        {
            Show(growlInfo, Brushes.SeaGreen);
        }

        public static void Warning(GrowlInfo growlInfo)
        {
            Show(growlInfo, Brushes.DarkOrange);
        }

        private static void Show(GrowlInfo growlInfo, Brush brush)
        {
            Panel panel;
            lock (panels)
            {
                if (growlInfo.Token == null || !panels.TryGetValue(growlInfo.Token, out panel))
                    return;
            }
            panel.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A message here is a plain text block that leaves only when its timer fires;
                // HandyControl's growls also carry a close button.
                TextBlock text = new TextBlock
                {
                    Text = growlInfo.Message,
                    Foreground = Brushes.White,
                    Background = brush,
                    Padding = new Thickness(6, 2, 6, 2),
                    Margin = new Thickness(2, 0, 2, 0)
                };
                panel.Children.Add(text);
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(growlInfo.WaitTime) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    panel.Children.Remove(text);
                };
                timer.Start();
            }));
        }
    }
}
