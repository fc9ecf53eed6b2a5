/*
 * Finds DayZ installs and Steam Workshop content folders on disk and reports facts about them.
 * SteamLibraryFolders is the base: it gathers known Steam roots plus library paths read from each
 * root's libraryfolders.vdf, and the install candidates and workshop content roots are built from
 * those libraries. Workshop items are recognized as all-digit folder names directly under a
 * content root, deduplicated by id across libraries. The size, free-space and last-change probes
 * catch IO errors and return zero or null instead of throwing.
 */
using System.Text.RegularExpressions;

namespace Launcher.GameAdapters.DayZ;

public static class DayZPaths
{
    /// <summary>
    /// Library-based paths come first, then two fixed fallbacks; existence is not checked here, and
    /// a path can repeat when a library is the default Steam folder.
    /// </summary>
    public static IEnumerable<string> CandidateInstallDirectories()
    {
        foreach (var library in SteamLibraryFolders())
        {
            yield return Path.Combine(library, "steamapps", "common", "DayZ");
        }

        yield return @"C:\Program Files (x86)\Steam\steamapps\common\DayZ";
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam", "steamapps", "common", "DayZ");
    }

    /// <summary>
    /// When no content root holds a folder for the id, the id itself comes back, so callers get
    /// either a full path or the bare id.
    /// </summary>
    public static string ResolveWorkshopContentPath(string workshopId)
    {
        foreach (var root in WorkshopContentRoots())
        {
            var candidate = Path.Combine(root, workshopId);
            if (Directory.Exists(candidate)) return candidate;
        }

        return workshopId;
    }

    public static IEnumerable<string> WorkshopContentRoots()
    {
        foreach (var library in SteamLibraryFolders())
        {
            yield return Path.Combine(library, "steamapps", "workshop", "content", DayZSteamworksSession.DayZAppId.ToString());
        }
    }

    /// <summary>
    /// Only the drive root of the preferred content root is used, so that folder need not exist
    /// yet; any failure from GetFullPath or DriveInfo gives null.
    /// </summary>
    public static long? GetWorkshopAvailableDiskBytes()
    {
        var root = PreferredWorkshopContentRoot();
        if (string.IsNullOrWhiteSpace(root)) return null;

        try
        {
            var qualifiedRoot = Path.GetPathRoot(Path.GetFullPath(root));
            return string.IsNullOrWhiteSpace(qualifiedRoot) ? null : new DriveInfo(qualifiedRoot).AvailableFreeSpace;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// From an existing install such as X\steamapps\common\DayZ, two parents up is X\steamapps, and
    /// workshop\content\&lt;app id&gt; is appended there. Without an install it falls back to the
    /// first content root, or null when there are no libraries.
    /// </summary>
    private static string? PreferredWorkshopContentRoot()
    {
        foreach (var installDir in CandidateInstallDirectories())
        {
            if (!Directory.Exists(installDir)) continue;
            try
            {
                var library = Directory.GetParent(installDir)?.Parent;
                if (library is not null) return Path.Combine(library.FullName, "workshop", "content", DayZSteamworksSession.DayZAppId.ToString());
            }
            catch
            {
                // Try next candidate.
            }
        }

        return WorkshopContentRoots().FirstOrDefault();
    }

    public static IEnumerable<(string WorkshopId, string ContentPath)> InstalledWorkshopContentDirectories()
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var root in WorkshopContentRoots())
        {
            if (!Directory.Exists(root)) continue;

            IEnumerable<string> entries;
            try
            {
                // An unreadable root is skipped so the other libraries are still listed.
                entries = Directory.GetDirectories(root);
            }
            catch
            {
                continue;
            }

            foreach (var entry in entries)
            {
                var id = Path.GetFileName(entry);
                if (string.IsNullOrWhiteSpace(id) || !id.All(char.IsDigit)) continue;
                // The first library in SteamLibraryFolders order wins when an id exists in
                // several.
                if (!seen.Add(id)) continue;
                yield return (id, entry);
            }
        }
    }

    public static bool TryGetInstalledWorkshopContentDirectory(string workshopId, out string path)
    {
        foreach (var entry in InstalledWorkshopContentDirectories())
        {
            if (!string.Equals(entry.WorkshopId, workshopId, StringComparison.Ordinal)) continue;
            path = entry.ContentPath;
            return true;
        }

        // An empty path on a miss satisfies the out parameter; check the return value.
        path = "";
        return false;
    }

    /// <summary>
    /// Accepts only an existing all-digit directory exactly one level below an existing content
    /// root. With root R, R\123 gives relative "123", one part, true; R\123\456 gives "123\456",
    /// two parts, false.
    /// </summary>
    public static bool IsSafeWorkshopContentPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) return false;
        var full = Path.GetFullPath(path);
        var name = Path.GetFileName(full);
        if (string.IsNullOrWhiteSpace(name) || !name.All(char.IsDigit)) return false;

        foreach (var root in WorkshopContentRoots())
        {
            if (!Directory.Exists(root)) continue;
            var rootFull = Path.GetFullPath(root);
            var relative = Path.GetRelativePath(rootFull, full);
            // The root's last segment is the numeric app id, so without this the root itself would
            // pass the digit check.
            if (relative == ".") return false;
            // Paths outside this root ("..\x") or on another drive come back rooted or with "..",
            // so the next root is tried.
            if (relative.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relative)) continue;
            var parts = relative.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The first root that contains the path decides; later roots are not consulted.
            return parts.Length == 1;
        }

        return false;
    }

    /// <summary>
    /// Files that cannot be read are left out, and a missing directory or failed enumeration gives
    /// 0, so 0 does not separate empty from failed.
    /// </summary>
    public static long DirectorySizeBytes(string path)
    {
        try
        {
            if (!Directory.Exists(path)) return 0;
            long total = 0;
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    total += new FileInfo(file).Length;
                }
                catch
                {
                    // Size probe only: skip unreadable files.
                }
            }

            return total;
        }
        catch
        {
            return 0;
        }
    }

    public static DateTimeOffset? DirectoryLastChangedAt(string path)
    {
        try
        {
            if (!Directory.Exists(path)) return null;
            // The directory's own write time is the baseline, so an empty folder still reports a
            // time.
            DateTime latest = Directory.GetLastWriteTimeUtc(path);
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    var changed = File.GetLastWriteTimeUtc(file);
                    if (changed > latest) latest = changed;
                }
                catch
                {
                    // Freshness probe only: skip unreadable files.
                }
            }

            // A result of DateTime.MinValue is reported as null.
            return latest > DateTime.MinValue ? new DateTimeOffset(latest, TimeSpan.Zero) : null;
        }
        catch
        {
            return null;
        }
    }

    public static IEnumerable<string> SteamLibraryFolders()
    {
        var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var programFilesSteam = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam");
        if (Directory.Exists(programFilesSteam)) result.Add(programFilesSteam);

        // Linux and macOS Steam install roots.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!string.IsNullOrEmpty(home))
        {
            // These are added without an existence check; the vdf test below skips them when
            // absent.
            result.Add(Path.Combine(home, ".steam", "steam"));
            result.Add(Path.Combine(home, "Library", "Application Support", "Steam"));
        }

        // A snapshot is iterated because the loop adds to the set; libraries found in a vdf are
        // not scanned for vdf files of their own.
        foreach (var root in result.ToList())
        {
            var vdf = Path.Combine(root, "steamapps", "libraryfolders.vdf");
            if (!File.Exists(vdf)) continue;

            try
            {
                var matches = Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s+\"([^\"]+)\"");
                foreach (Match match in matches)
                {
                    // The vdf stores backslashes doubled, so the text D:\\SteamLibrary becomes
                    // D:\SteamLibrary.
                    var raw = match.Groups[1].Value.Replace(@"\\", @"\");
                    if (Directory.Exists(raw)) result.Add(raw);
                }
            }
            catch
            {
                // Keep the deterministic fallback list if Steam's metadata is unreadable.
            }
        }

        return result;
    }
}
