using System.Collections;
using System.Reflection;
using System.Resources;

namespace Dyno.Tests;

public class ThemeTests
{
    /// <summary>
    /// ApplicationService.SetTheme loads \Styles\DarkTheme.xaml and \Styles\LightTheme.xaml; the built
    /// UI assembly (next to this one's bin folder) must hold them under those names.
    /// </summary>
    [Fact]
    public void UiAssemblyHoldsTheThemesUnderTheNamesSetThemeLoads()
    {
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = testBin.Parent!.Name;
        var root = testBin.Parent.Parent!.Parent!.Parent!.Parent!.FullName;
        var ui = Assembly.LoadFile(Path.Combine(root, "Dyno.UI", "bin", configuration, "net10.0-windows", "Dyno.UI.dll"));

        using var reader = new ResourceReader(ui.GetManifestResourceStream("Dyno.UI.g.resources")!);
        var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();

        Assert.Contains("styles/darktheme.baml", names);
        Assert.Contains("styles/lighttheme.baml", names);
    }
}
