/*
 * Lists the feeds in a project folder. After checking that the folder holds a project file, it
 * searches it recursively for feeder and downloader source files whose names contain the query,
 * then prints each distinct feed name once.
 */
using System.CommandLine;

namespace GrassFeederTool.Commands;
 
internal class ListCommand : Command
{
    public ListCommand(string name, string? description = null) : base(name, description) {}

    internal void HandleCommand(string feedNameQuery, string projectDir)
    {
        var currentPath = Directory.GetCurrentDirectory();
        projectDir = string.IsNullOrWhiteSpace(projectDir) ? currentPath : projectDir;
        var csproj = Directory.Exists(projectDir)
            ? Directory.GetFiles(projectDir, "grassfeeder*.csproj", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive })
            : Array.Empty<string>();
        if (csproj.Length < 1)
        {
            Console.Error.WriteLine(
                "Invalid GrassFeeder path. Make sure to stand inside of a GrassFeeder project or specify path with option -p");
            return;
        }

        // A blank query leaves "**Feeder.cs", which matches every feeder file; name matching
        // follows the platform's default case rules.
        List<string> fileSearch = new List<string>
        {
            "*" + feedNameQuery + "*Feeder.cs",
            "*" + feedNameQuery + "*Downloader.cs"
        };

        List<string> feedNames = new List<string>();
        foreach (string pattern in fileSearch)
        {
            foreach (string file in Directory.GetFiles(projectDir, pattern, SearchOption.AllDirectories))
            {
                string fileName = Path.GetFileName(file).Replace(".cs", "");
                feedNames.Add(fileName);
            }
        }
        // Stripping both suffixes merges e.g. "WeatherFeeder" and "WeatherDownloader" into one
        // group "Weather", so the count is of distinct names, not files.
        var feedGroups = feedNames.GroupBy(f => f.Replace("Feeder", "").Replace("Downloader", "")).ToList();
        
        Console.WriteLine($"\nFound {feedGroups.Count} feeds\n------------------------------------");
        foreach (var feedGroup in feedGroups)
        {
            Console.WriteLine(feedGroup.Key);
        }
    }
}
