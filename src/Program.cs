/*
 * Builds the command tree and runs it: "list" and "add" sit under the root, with "feed" and
 * "project" under "add". Argument and option objects are created once and attached to several
 * commands. Each SetHandler binds them to a HandleCommand method by position, and the exit code of
 * the invocation is returned.
 */
using System.CommandLine;
using System.Reflection;
using GrassFeederTool.Commands;

namespace GrassFeederTool;

class Program
{
    static int Main(string[] args)
    {
        var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        // This is printed before parsing, so it appears on every run, help included.
        Console.WriteLine($"GrassFeeder Tool - {version}");
        // Both arguments share the name "*"; each command's handler tells them apart by the object
        // passed to SetHandler, not by name.
        Argument<string?> name = new Argument<string?>(
            name: "*",
            description: "Feed name. Should not contain \"Feed\" or \"Feeder\"");

        Argument<string?> project = new Argument<string?>(
            name: "*",
            description: "Project name. Should not contain \"GrassFeeder\"");

        Option<string?> projectDir = new Option<string?>(
            name: "-p",
            description: "GrassFeeder solution/project directory");

        // Without -e, the cron placeholder in templates is replaced by an empty string.
        Option<string?> cron = new Option<string?>(
            name: "-e",
            getDefaultValue: () => "",
            description: "Cron expression");

        Option<bool> skipCreateOption = new Option<bool>(
            "--skip-create",
            description: "Debug. Will not save any files or directories");

        Option<bool> forceFeedName = new Option<bool>(
            "--force",
            description: "Force feed name");

        Option<bool> mediaDownloader = new Option<bool>(
            "-m",
            description: "Include media downloader");

        var rootCommand = new RootCommand("GrassFeeder Tool")
        {
            Name = "grassfeeder"
        };

        var listCommand = new ListCommand("list", "List feeds");
        
        listCommand.Add(name);
        listCommand.Add(projectDir);
        
        var addCommand = new AddCommand("add", "Create a new project or feed");

        var addFeedCommand = new AddFeedCommand("feed", "Create a new feed");

        addFeedCommand.Add(name);
        addFeedCommand.Add(projectDir);
        addFeedCommand.Add(cron);
        addFeedCommand.Add(mediaDownloader);
        addFeedCommand.Add(forceFeedName);
        addFeedCommand.Add(skipCreateOption);
        
        var addProjectCommand = new AddProjectCommand("project", "Create a new project");
        
        addProjectCommand.Add(project);
        addProjectCommand.Add(projectDir);
        addProjectCommand.Add(forceFeedName);
        addProjectCommand.Add(skipCreateOption);
        
        
        rootCommand.AddCommand(listCommand);

        rootCommand.AddCommand(addCommand);
        
        addCommand.AddCommand(addFeedCommand);
        addCommand.AddCommand(addProjectCommand);
        
        // Symbols must follow the handler's parameter order, e.g. name then projectDir for
        // HandleCommand(feedNameQuery, projectDir); swapping two symbols of the same type would
        // still compile.
        listCommand.SetHandler(
            listCommand.HandleCommand,
            name,
            projectDir
        );
        
        addFeedCommand.SetHandler(
            addFeedCommand.HandleCommand,
            name,
            projectDir,
            cron,
            mediaDownloader,
            forceFeedName,
            skipCreateOption
        );
        
        addProjectCommand.SetHandler(
            addProjectCommand.HandleCommand,
            project,
            projectDir,
            forceFeedName,
            skipCreateOption
        );

        // Result blocks until the async invocation finishes, so Main stays synchronous and returns
        // its exit code.
        return rootCommand.InvokeAsync(args).Result;
    }
}
