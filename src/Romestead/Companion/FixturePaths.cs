/*
 * Points HOME, XDG_CONFIG_HOME and XDG_DATA_HOME at fresh subfolders of a root, then checks that
 * .NET special-folder lookups land inside it. Apply creates one subfolder per folder, named after
 * the enum member, sets the variable, then reads every folder back and throws if any resolves
 * outside the root. VerifyMechanism runs Apply on a new temp directory and returns the root with
 * the results.
 */
namespace Romestead.Companion;

/// <summary>
/// Moves the folders where saves are resolved under a root, through the variables they come from on Linux.
/// </summary>
internal static class FixturePaths
{
    private static readonly (Environment.SpecialFolder Folder, string Variable)[] Folders =
    {
        (Environment.SpecialFolder.UserProfile, "HOME"),
        (Environment.SpecialFolder.ApplicationData, "XDG_CONFIG_HOME"),
        (Environment.SpecialFolder.LocalApplicationData, "XDG_DATA_HOME"),
    };

    internal static Dictionary<string, string> Apply(string root)
    {
        // Trimming the trailing separator keeps the prefix check exact: "/tmp/r/" becomes
        // "/tmp/r", so "/tmp/r/HOME" passes while "/tmp/rx" fails.
        root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        foreach (var (folder, variable) in Folders)
            Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(root, folder.ToString())).FullName);
        var resolved = new Dictionary<string, string>();
        foreach (var (folder, _) in Folders)
        {
            var path = Environment.GetFolderPath(folder);
            if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new InvalidOperationException($"{folder} still resolves outside {root}: {path}");
            resolved[folder.ToString()] = path;
        }
        return resolved;
    }

    internal static object VerifyMechanism()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        return new { root, folders = Apply(root) };
    }
}
