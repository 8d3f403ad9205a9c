using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: AssemblyTitle("VideoConverter")]
[assembly: AssemblyProduct("Pelmerel Video Converter")]
[assembly: AssemblyVersion("1.0.0.44")]
[assembly: InternalsVisibleTo("Tests")]

// Themes/Generic.xaml holds the default styles of BaseDialog and MovieListBoxItem.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
