using System.Reflection;
using System.Windows;

[assembly: AssemblyTitle("VideoConverter")]
[assembly: AssemblyProduct("Pelmerel Video Converter")]
[assembly: AssemblyVersion("1.0.0.44")]

// Themes/Generic.xaml holds the default styles of BaseDialog and MovieListBoxItem.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
