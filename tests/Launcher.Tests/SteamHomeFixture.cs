using Steamworks;

namespace Launcher.Tests;

[CollectionDefinition("Steam home", DisableParallelization = true)]
public sealed class SteamHomeCollection : ICollectionFixture<SteamHomeFixture>;

/// <summary>
/// Points HOME at a temporary folder with a Steam root whose libraryfolders.vdf names a second
/// library, a DayZ install in that library and Workshop folders in both.
/// </summary>
public sealed class SteamHomeFixture : IDisposable
{
    private readonly string? _previousHome = Environment.GetEnvironmentVariable("HOME");

    public SteamHomeFixture()
    {
        Home = Directory.CreateTempSubdirectory("steam-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", Home);
        Directory.CreateDirectory(Path.Combine(SteamRoot, "steamapps"));
        File.WriteAllText(Path.Combine(SteamRoot, "steamapps", "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{SteamRoot}\"\n\t}}\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{SecondLibrary}\"\n\t}}\n}}\n");
        Directory.CreateDirectory(Path.Combine(SecondLibrary, "steamapps", "common", "DayZ"));
        WriteMod(Path.Combine(RootContent, "1559212036"), 100);
        WriteMod(Path.Combine(SecondContent, "2289456201"), 250);
        WriteMod(Path.Combine(SecondContent, "1559212036"), 1);
        Directory.CreateDirectory(Path.Combine(RootContent, "notes"));
    }

    public string Home { get; }
    public string SteamRoot => Path.Combine(Home, ".steam", "steam");
    public string SecondLibrary => Path.Combine(Home, "SteamLibrary2");
    public string RootContent => Path.Combine(SteamRoot, "steamapps", "workshop", "content", "221100");
    public string SecondContent => Path.Combine(SecondLibrary, "steamapps", "workshop", "content", "221100");

    public static void WriteMod(string folder, int bytes)
    {
        Directory.CreateDirectory(Path.Combine(folder, "addons"));
        File.WriteAllBytes(Path.Combine(folder, "addons", "mod.pbo"), new byte[bytes]);
    }

    public void Dispose()
    {
        SteamStandIn.Reset();
        Environment.SetEnvironmentVariable("HOME", _previousHome);
        Directory.Delete(Home, recursive: true);
    }
}
