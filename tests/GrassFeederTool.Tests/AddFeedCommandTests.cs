/*
 * End-to-end tests of the installed tool's add feed command against a fresh project made by add
 * project weather. Each test runs the real executable through the shared InstalledTool fixture,
 * then reads the generated files as plain text. The first test checks the copied files,
 * namespaces, registrations, the -m and -e options, and that list then finds both feeds. The
 * second checks where registration lines are inserted and that repeating a feed changes nothing.
 */
using Xunit;

namespace GrassFeederTool.Tests;

[Collection(InstalledToolCollection.Name)]
public class AddFeedCommandTests
{
    private readonly InstalledTool _tool;

    public AddFeedCommandTests(InstalledTool tool) => _tool = tool;

    /// <summary>
    /// Builds a solution with one existing project, adds the weather project, and returns its
    /// folder; add project turns the lowercase name into GrassFeeder.Weather.
    /// </summary>
    private string NewProject()
    {
        var solution = InstalledTool.NewSolution();
        _tool.Run(solution, "add", "project", "weather");
        return Path.Join(solution, "GrassFeeder.Weather");
    }

    private static string Read(string project, string file) => File.ReadAllText(Path.Join(project, file));

    [Fact]
    public void CopiesTheTemplateAndRegistersTheFeed()
    {
        var project = NewProject();

        // Rain is added from inside the project with media (-m) and a cron expression (-e). Snow
        // is added from an unrelated scratch folder, so -p must point the tool at the project.
        Assert.Contains("Successfully created RainFeed!", _tool.Run(project, "add", "feed", "rain", "-m", "-e", "0 */5 * * *").Out);
        Assert.Contains("Successfully created SnowFeed!", _tool.Run(InstalledTool.Scratch(), "add", "feed", "snow", "-p", project).Out);

        foreach (var feed in new[] { "Rain", "Snow" })
        {
            var files = new[]
            {
                $"Data/Models/{feed}Model/{feed}.cs", $"Storages/Interfaces/I{feed}Storage.cs", $"Storages/{feed}Storage.cs",
                $"Downloaders/{feed}Downloader/Interfaces/I{feed}ApiService.cs", $"Downloaders/{feed}Downloader/Services/{feed}ApiService.cs",
                $"Downloaders/{feed}Downloader/{feed}Downloader.cs", $"Feeders/{feed}Feeder.cs"
            };
            // Every copied file must carry the project's namespace in place of the template's
            // GrassFeeder.ProjectName.
            Assert.All(files, file => Assert.Contains("namespace GrassFeeder.Weather.", Read(project, file)));
            Assert.Contains($"using GrassFeeder.Weather.Data.Models.{feed}Model;", Read(project, "Data/GrassFeederContext.cs"));
            Assert.Contains($"services.AddScoped<I{feed}Storage, {feed}Storage>();", Read(project, "Storages/StorageConfiguration.cs"));
            Assert.Contains($"using GrassFeeder.Weather.Downloaders.{feed}Downloader.Interfaces;", Read(project, "Extensions/ServicesExtensions.cs"));
        }
        Assert.DoesNotContain("REMOVE", Read(project, "Data/GrassFeederContext.cs"));
        var rainDownloader = Read(project, "Downloaders/RainDownloader/RainDownloader.cs");
        // Only rain was added with -m, so only its downloader keeps the media container, named
        // after the lowercase feed, and the media and blob constructor parameters.
        Assert.Contains("_mediaContainer = \"rain\";", rainDownloader);
        Assert.Contains(", IMediaDownloader media, IBlobStorage blob", rainDownloader);
        var snowDownloader = Read(project, "Downloaders/SnowDownloader/SnowDownloader.cs");
        Assert.DoesNotContain("_mediaContainer", snowDownloader);
        Assert.DoesNotContain("media", snowDownloader);
        Assert.Contains("\"0 */5 * * *\"", Read(project, "Feeders/RainFeeder.cs"));

        // List with an empty query must show every feed, each on its own line.
        var list = _tool.Run(project, "list", "").Out;
        Assert.Contains("Found 2 feeds", list);
        Assert.Contains("\nRain\n", list);
        Assert.Contains("\nSnow\n", list);
    }

    [Fact]
    public void InsertsAfterTheLastEntryAndLeavesExistingFeedsAlone()
    {
        var project = NewProject();
        _tool.Run(project, "add", "feed", "rain");
        _tool.Run(project, "add", "feed", "snow");

        // The new line goes after the last one, inside the class or method, whatever usings go in above.
        Assert.Contains("""
                {
                    public DbSet<Rain> Rains { get; set; }
                    public DbSet<Snow> Snows { get; set; }
                }
            """, Read(project, "Data/GrassFeederContext.cs"));
        Assert.Contains("""
                    {
                        services.AddScoped<IRainStorage, RainStorage>();
                        services.AddScoped<ISnowStorage, SnowStorage>();
                    }
            """, Read(project, "Storages/StorageConfiguration.cs"));
        Assert.Contains("""
                    {
                        services.AddScoped<IRainApiService, RainApiService>();
                        services.AddScoped<ISnowApiService, SnowApiService>();
                    }
            """, Read(project, "Extensions/ServicesExtensions.cs"));

        // Adding rain a second time must fail with the error and leave every file exactly as it
        // was.
        var before = InstalledTool.Snapshot(project);
        var (output, error) = _tool.Run(project, "add", "feed", "rain");
        Assert.Contains("Feed already exists.", error);
        Assert.DoesNotContain("Successfully", output);
        Assert.Equal(before, InstalledTool.Snapshot(project));

        // Even with snow's storage file deleted, adding snow again must still report that the feed
        // exists and write nothing.
        File.Delete(Path.Join(project, "Storages/SnowStorage.cs"));
        before = InstalledTool.Snapshot(project);
        (output, error) = _tool.Run(project, "add", "feed", "snow");
        Assert.Contains("Feed already exists.", error);
        Assert.DoesNotContain("Created", output);
        Assert.Equal(before, InstalledTool.Snapshot(project));
    }
}
