/*
 * End-to-end tests of the add project command, run through the installed tool against scratch
 * solutions. They check the copied template with renamed namespaces and PathBase, and the Project
 * entry appended to GrassFeeder.sln. They also check placement before Global when the solution has
 * no project yet, and refusals that must leave the folder unchanged.
 */
using Xunit;

namespace GrassFeederTool.Tests;

[Collection(InstalledToolCollection.Name)]
public class AddProjectCommandTests
{
    private readonly InstalledTool _tool;

    public AddProjectCommandTests(InstalledTool tool) => _tool = tool;

    [Fact]
    public void CopiesTheTemplateAndAddsItToTheSolution()
    {
        var solution = InstalledTool.NewSolution();

        // Run from the solution folder itself, with no -p option.
        var output = _tool.Run(solution, "add", "project", "weather").Out;

        Assert.Contains("Successfully created GrassFeeder.Weather!", output);
        var project = Path.Join(solution, "GrassFeeder.Weather");
        Assert.True(File.Exists(Path.Join(project, "GrassFeeder.Weather.csproj")));
        // The lowercase name given on the command line becomes the PathBase setting.
        Assert.Contains("\"PathBase\": \"weather\",", File.ReadAllText(Path.Join(project, "appsettings.json")));
        Assert.Contains("namespace GrassFeeder.Weather.Data", File.ReadAllText(Path.Join(project, "Data", "GrassFeederContext.cs")));
        Assert.Contains("namespace GrassFeeder.Weather.Storages", File.ReadAllText(Path.Join(project, "Storages", "StorageConfiguration.cs")));
        Assert.Contains("namespace GrassFeeder.Weather.Extensions", File.ReadAllText(Path.Join(project, "Extensions", "ServicesExtensions.cs")));
        // GrassFeeder.WeatherStation, already in the solution, contains the new name but is another project.
        Assert.Matches(
            @"Project\(""\{9A19103F-16F7-4668-BE54-9A1E7A4F7556\}""\) = ""GrassFeeder.Weather"", ""GrassFeeder.Weather\\GrassFeeder.Weather.csproj"", ""\{[0-9a-f-]+\}""\r?\nEndProject",
            File.ReadAllText(Path.Join(solution, "GrassFeeder.sln")));
    }

    [Fact]
    public void AddsTheFirstCSharpProjectBeforeTheGlobalSection()
    {
        var solution = InstalledTool.Scratch();
        // A minimal solution without any Project entry; the new entry must land directly before
        // Global.
        File.WriteAllText(Path.Join(solution, "GrassFeeder.sln"), "Microsoft Visual Studio Solution File, Format Version 12.00\nGlobal\nEndGlobal\n");

        Assert.Contains("Successfully created GrassFeeder.Weather!", _tool.Run(solution, "add", "project", "weather").Out);
        Assert.Matches(
            @"= ""GrassFeeder.Weather"", .*\r?\nEndProject\r?\nGlobal\r?\nEndGlobal",
            File.ReadAllText(Path.Join(solution, "GrassFeeder.sln")));
    }

    [Fact]
    public void RefusesBlankNamesAndExistingProjects()
    {
        var solution = InstalledTool.NewSolution();
        var before = InstalledTool.Snapshot(solution);
        // An empty name is rejected before anything is written, so the snapshot stays equal.
        Assert.Contains("Invalid name", _tool.Run(solution, "add", "project", "").Err);
        Assert.Equal(before, InstalledTool.Snapshot(solution));

        _tool.Run(solution, "add", "project", "weather");
        before = InstalledTool.Snapshot(solution);
        // Run from an unrelated folder with -p pointing at the solution, a repeat of weather must
        // fail without changing any file.
        var (output, error) = _tool.Run(InstalledTool.Scratch(), "add", "project", "weather", "-p", solution);
        Assert.Contains("Project already exists.", error);
        Assert.DoesNotContain("Created", output);
        Assert.Equal(before, InstalledTool.Snapshot(solution));
    }
}
