/*
 * Test fixture that installs and runs the tool as a separate process, isolated under its own HOME.
 * xUnit shares one instance with every test class in the installed tool collection. Tests call Run
 * for the tool's output and error text, and use the static helpers to prepare folders and compare
 * them before and after a command.
 */
using System.Diagnostics;
using Xunit;

namespace GrassFeederTool.Tests;

/// <summary>
/// Packs src once, installs the package as a global tool under a scratch HOME, and runs the
/// installed grassfeeder command the way its users do.
/// </summary>
public sealed class InstalledTool
{
    private readonly string _home = Scratch();

    public InstalledTool()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder until the repository root holding
        // src/GrassFeederTool.csproj is found; reaching the filesystem root throws.
        while (!File.Exists(Path.Join(root, "src", "GrassFeederTool.csproj")))
        {
            root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("src/GrassFeederTool.csproj not found");
        }
        var packages = Scratch();
        Start("dotnet", root, "pack", Path.Join(root, "src"), "-o", packages);
        // Installing with -g while HOME and DOTNET_CLI_HOME point at the scratch home puts the
        // command under its .dotnet/tools folder, where Run looks for it.
        Start("dotnet", root, "tool", "install", "-g", "grassfeedertool", "--add-source", packages);
    }

    public static string Scratch()
    {
        // A random name keeps each call's folder apart, so tests never share files.
        var dir = Path.Join(Path.GetTempPath(), "grassfeeder-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// A folder with a GrassFeeder.sln that holds one C# project, GrassFeeder.WeatherStation.
    /// </summary>
    public static string NewSolution()
    {
        var dir = Scratch();
        File.WriteAllText(Path.Join(dir, "GrassFeeder.sln"), """
            Microsoft Visual Studio Solution File, Format Version 12.00
            Project("{9A19103F-16F7-4668-BE54-9A1E7A4F7556}") = "GrassFeeder.WeatherStation", "GrassFeeder.WeatherStation\GrassFeeder.WeatherStation.csproj", "{E5886649-1311-4B06-8AE7-7E3E9699793A}"
            EndProject
            Global
            EndGlobal
            """);
        return dir;
    }

    /// <summary>
    /// Every file below the folder with its text, to tell whether a command changed anything.
    /// </summary>
    public static Dictionary<string, string> Snapshot(string dir) =>
        Directory.GetFiles(dir, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllText);

    public (string Out, string Err) Run(string workDir, params string[] args) =>
        Start(Path.Join(_home, ".dotnet", "tools", "grassfeeder"), workDir, args);

    private (string Out, string Err) Start(string command, string workDir, params string[] args)
    {
        var info = new ProcessStartInfo(command)
        {
            WorkingDirectory = workDir,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        info.Environment["HOME"] = _home;
        info.Environment["DOTNET_CLI_HOME"] = _home;
        info.Environment["DOTNET_NOLOGO"] = "1";
        using var process = Process.Start(info)!;
        // Standard error is read in the background while standard output is read to the end, so a
        // process filling either pipe can't block.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Only dotnet failures throw; the tool's own exit code is ignored so tests can assert on
        // its error text.
        if (command == "dotnet" && process.ExitCode != 0)
        {
            throw new InvalidOperationException($"dotnet {string.Join(" ", args)} failed:\n{output}{error.Result}");
        }
        return (output, error.Result);
    }
}

[CollectionDefinition(Name)]
public class InstalledToolCollection : ICollectionFixture<InstalledTool>
{
    public const string Name = "installed tool";
}
