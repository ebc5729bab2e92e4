/*
 * Tests of the list command on a hand-made project folder whose files are all empty, so only file
 * names and paths are there to go by.
 */
using Xunit;

namespace GrassFeederTool.Tests;

[Collection(InstalledToolCollection.Name)]
public class ListCommandTests
{
    private readonly InstalledTool _tool;

    public ListCommandTests(InstalledTool tool) => _tool = tool;

    [Fact]
    public void ListsFeedsOfTheProjectOnce()
    {
        var project = InstalledTool.Scratch();
        foreach (var file in new[] { "GrassFeeder.Weather.csproj", "Feeders/RainFeeder.cs", "Feeders/SnowFeeder.cs", "Downloaders/RainDownloader/RainDownloader.cs" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Join(project, file))!);
            File.WriteAllText(Path.Join(project, file), "");
        }

        // Rain has both a feeder and a downloader, yet must be listed once; the empty query
        // matches every feed.
        var all = _tool.Run(project, "list", "").Out;
        Assert.Contains("Found 2 feeds", all);
        Assert.Single(all.Split('\n'), line => line == "Rain");
        Assert.Contains("\nSnow\n", all);

        // The query ai matches Rain but not Snow, and -p lets the command run from another folder.
        var query = _tool.Run(InstalledTool.Scratch(), "list", "ai", "-p", project).Out;
        Assert.Contains("Found 1 feeds", query);
        Assert.Contains("\nRain\n", query);
        Assert.DoesNotContain("Snow", query);
    }

    [Fact]
    public void OutsideAProjectSaysTheRightPathIsNeeded()
    {
        // A scratch folder with no project must give the path error and no listing.
        var (output, error) = _tool.Run(InstalledTool.Scratch(), "list", "");
        Assert.Contains("Invalid GrassFeeder path", error);
        Assert.DoesNotContain("Found", output);
    }
}
