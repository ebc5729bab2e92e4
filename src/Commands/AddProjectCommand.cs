/*
 * Adds a new project to an existing solution. HandleCommand checks that the folder holds the
 * solution file, capitalises and validates the name, and refuses an existing project folder.
 * CreateDirectoriesAndFiles then copies the installed project template, putting the full project
 * name into paths and text. UpdateSolutionFile then inserts a project entry into the solution
 * through WriteLinesToFile. With skipCreate only the target paths are printed.
 */
using System.CommandLine;
using System.Reflection;

namespace GrassFeederTool.Commands;
 
internal class AddProjectCommand : Command
{
    public AddProjectCommand(string name, string? description = null) : base(name, description) {}

    /// <summary>
    /// The parser calls this with the bound arguments; every failed check writes to stderr and
    /// returns without creating anything.
    /// </summary>
    internal void HandleCommand(string projectName, string solutionDir, bool force, bool skipCreate)
    {
        var debug = false;
        var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        var currentPath = Directory.GetCurrentDirectory();
        solutionDir = string.IsNullOrWhiteSpace(solutionDir) ? currentPath : solutionDir;
        var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var templatePath = debug
            ? Path.Join(currentPath, "/_Template/Project")
            : Path.Join(userProfilePath, $"/.dotnet/tools/.store/grassfeedertool/{version}/grassfeedertool/{version}/tools/net7.0/any/_Template/Project");

        // Only the top level of solutionDir is searched, for that exact solution file name.
        var solutionFile = Directory.Exists(solutionDir)
            ? Directory.GetFiles(solutionDir, "GrassFeeder.sln", SearchOption.TopDirectoryOnly)
            : Array.Empty<string>();
        if (solutionFile.Length < 1 && debug == false)
        {
            Console.Error.WriteLine(
                "Invalid GrassFeeder path. Make sure to stand inside of a GrassFeeder project or specify path with option -p");
            return;
        }

        // Capitalises the first letter, e.g. "weather" becomes "Weather"; a blank name is left to
        // the check below.
        if (!string.IsNullOrWhiteSpace(projectName))
        {
            projectName = char.ToUpper(projectName[0]) + projectName.Substring(1);
        }
        var loweredName = projectName.ToLower();
        if (!force)
        {
            // --force skips this whole check, so even an empty name gets through.
            if (string.IsNullOrWhiteSpace(loweredName) || !loweredName.IsOnlyLetters() || loweredName.Contains("grassfeeder"))
            {
                Console.Error.WriteLine(
                    "Invalid name. Project name should only contain letters and not contain \"GrassFeeder\"");
                return;
            }
        }

        var completeProjectName = $"GrassFeeder.{projectName}";
        // Only the folder named after the full project name is checked; leftover files elsewhere
        // do not stop the run.
        if (Directory.Exists(Path.Join(solutionDir, completeProjectName)))
        {
            Console.Error.WriteLine("Project already exists.");
            return;
        }

        var templateDirectories = Directory.GetDirectories(templatePath, "*", SearchOption.AllDirectories);
        CreateDirectoriesAndFiles(completeProjectName, templatePath, templateDirectories, solutionDir, skipCreate);

        Console.WriteLine($"\nSuccessfully created {completeProjectName}!");
    }

    private static void CreateDirectoriesAndFiles(string completeProjectName, string templatePath, string[] templateDirectories, string solutionDir, bool skipCreate)
    {
        // Strips the prefix to get the bare name, e.g. "Weather", for the namespace replacement
        // below.
        var projectName = completeProjectName.Replace("GrassFeeder.", string.Empty);
        foreach (var templateDirectory in templateDirectories)
        {
            var dirToCreate = templateDirectory.Replace(templatePath, solutionDir);
            // The placeholder in paths includes the prefix, so only folder and file names holding
            // the full "GrassFeeder.ProjectName" are renamed.
            dirToCreate = dirToCreate.Replace("GrassFeeder.ProjectName", completeProjectName);
            if (!skipCreate)
            {
                Directory.CreateDirectory(dirToCreate);
            }

            foreach (var file in Directory.GetFiles(templateDirectory, "*.*", SearchOption.TopDirectoryOnly))
            {
                var fileToPath = Path.Join(dirToCreate, Path.GetFileName(file)).Replace("GrassFeeder.ProjectName", completeProjectName);
                if (!skipCreate)
                {
                    // The file is copied with overwrite, then rewritten in place with the
                    // substituted text.
                    File.Copy(file, fileToPath, true);
                    
                    string text = File.ReadAllText(fileToPath);
                    text = text.Replace("GrassFeeder.ProjectName", completeProjectName);
                    text = text.Replace("namespace GrassFeeder.ProjectName", $"namespace GrassFeeder.{projectName}");
                    // Only file names containing "appsettings.json" match, so
                    // "appsettings.Development.json" is left alone. The value is the lower-cased
                    // bare name, e.g. "weather", and only a PathBase entry written exactly as
                    // empty is filled.
                    if (Path.GetFileName(fileToPath).Contains("appsettings.json"))
                    {
                        var projectLowerName = completeProjectName.Replace("GrassFeeder.", "").ToLower();
                        text = text.Replace("\"PathBase\": \"\",", $"\"PathBase\": \"{projectLowerName}\",");
                    }
                    File.WriteAllText(fileToPath, text);
                }

                Console.WriteLine($"Created {fileToPath}");
            }
        }

        if (!skipCreate)
        {
            UpdateSolutionFile(
                Directory.GetFiles(solutionDir, "GrassFeeder.sln", SearchOption.TopDirectoryOnly).First(), completeProjectName
            );
        }
    }

    /// <summary>
    /// Adds one Project/EndProject entry with a fresh GUID and the C# project type, pointing at
    /// "&lt;name&gt;\&lt;name&gt;.csproj" relative to the solution.
    /// </summary>
    private static void UpdateSolutionFile(string solutionFile, string completeProjectName)
    {
        // Generate GUID and the project entry
        string guid = Guid.NewGuid().ToString();
        string csProjectGuid = "9A19103F-16F7-4668-BE54-9A1E7A4F7556";
        // The entry's two lines form one list item joined by a bare "\n", which is written
        // unchanged whatever newline the platform uses.
        string projectEntry = $"Project(\"{{{csProjectGuid}}}\") = \"{completeProjectName}\", \"{completeProjectName}\\{completeProjectName}.csproj\", \"{{{guid}}}\"\nEndProject";
        
        int lastCsProjectGuidIndex = -1;
        var lines = new List<string>();
        // Read the existing solution file lines and find the index of the last line holding the C# project type GUID
        using (var reader = new StreamReader(solutionFile))
        {
            string? line;
            int index = 0;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains(csProjectGuid))
                {
                    lastCsProjectGuidIndex = index;
                }
                lines.Add(line);
                index++;
            }

            // Skips the insert when a line already holds the quoted project name.
            if (!lines.Any(l => l.Contains($"\"{completeProjectName}\"")))
            {
                // Insert the new project entry before the last C# project entry, or before the
                // Global section when the solution holds no C# project entry yet
                lines.Insert(lastCsProjectGuidIndex >= 0 ? lastCsProjectGuidIndex : lines.FindIndex(l => l.StartsWith("Global")), projectEntry);
            }
        }
        WriteLinesToFile(solutionFile, lines);
        Console.WriteLine("Updated solution file");
    }

    /// <summary>
    /// Overwrites the solution file and ends each list item with the platform newline.
    /// </summary>
    private static void WriteLinesToFile(string filePath, List<string> lines)
    {
        using StreamWriter writer = new StreamWriter(filePath);
        foreach (var line in lines)
        {
            writer.WriteLine(line);
        }
    }
}
