// Stand-in for the outside EH.Opc.AboutBox library: a plain About window showing the name and
// version of the program that opens it.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace EH.Opc.AboutBox
{
    /// <summary>
    /// Builds a fixed-size About window showing the entry assembly's name and version, closed by
    /// its OK button.
    /// </summary>
    public class AboutBox : Window
    {
        public AboutBox()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            Title = "About";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(0, 12, 0, 0) };
            ok.Click += (s, e) => Close();
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = name.Name, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = "Version " + name.Version });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
