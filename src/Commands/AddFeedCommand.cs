/*
 * Scaffolds a new feed inside an existing project. HandleCommand checks the folder and the name,
 * refuses to run if any target file exists, and hands off to CreateDirectoriesAndFiles. That
 * method copies the installed template tree, putting the feed and project names into paths and
 * text. It then patches three existing source files: the data context, the storage configuration
 * and the services extension. Each patch finds the last registration line, inserts a new one after
 * it, prepends using lines, drops a placeholder line and writes back through WriteLinesToFile.
 * With skipCreate, paths are computed and printed but nothing is written.
 */
using System.CommandLine;
using System.Reflection;

namespace GrassFeederTool.Commands;
 
internal class AddFeedCommand : Command
{
    public AddFeedCommand(string name, string? description = null) : base(name, description) {}

    /// <summary>
    /// The parser calls this with arguments in the order bound in Program. On an invalid folder, a
    /// rejected name or an existing target file it writes to stderr and returns normally.
    /// </summary>
    internal void HandleCommand(string feedName, string projectDir, string cronExpression, bool includeMediaDownloader, bool force, bool skipCreate)
    {
        var debug = false;
        var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        var currentPath = Directory.GetCurrentDirectory();
        projectDir = string.IsNullOrWhiteSpace(projectDir) ? currentPath : projectDir;
        var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // The template folder is built from the informational version, which appears twice in the
        // path, so the template is found only if that version matches the installed tool's store
        // folder exactly.
        var templatePath = debug
            ? Path.Join(currentPath, "/_Template/Feed")
            : Path.Join(userProfilePath, $"/.dotnet/tools/.store/grassfeedertool/{version}/grassfeedertool/{version}/tools/net7.0/any/_Template/Feed");

        // Only the top level of projectDir is searched, case-insensitively, and the first matching
        // project file is taken; a missing folder counts as no match.
        var csproj = Directory.Exists(projectDir)
            ? Directory.GetFiles(projectDir, "grassfeeder*.csproj", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).FirstOrDefault()
            : null;
        if (csproj == null && debug == false)
        {
            Console.Error.WriteLine(
                "Invalid GrassFeeder path. Make sure to stand inside of a GrassFeeder project or specify path with option -p");
            return;
        }

        if (!string.IsNullOrWhiteSpace(feedName))
        {
            // Upper-cases only the first letter, e.g. "weather" becomes "Weather", so type and
            // file names built from it start with a capital; the rest is kept as typed.
            feedName = char.ToUpper(feedName[0]) + feedName.Substring(1);
        }

        // The project name is the second dot-separated part of the project file name, e.g.
        // "Prefix.Weather.csproj" gives "Weather".
        var projectName = Path.GetFileName(csproj).Split(".")[1];
        var loweredName = feedName.ToLower();
        if (!force)
        {
            // Empty names are rejected too, since IsOnlyLetters needs at least one letter; --force
            // skips this check, so digits or "Feed" then pass into type and file names.
            if (!feedName.IsOnlyLetters() || loweredName.Contains("feed") || loweredName.Contains("feeder"))
            {
                Console.Error.WriteLine(
                    "Invalid name. Feed name should only contain letters and not contain \"Feed\" or \"Feeder\"");
                return;
            }
        }

        // Every template file is checked before anything is created, so an existing or partly
        // existing feed is left as it is.
        var templateFiles = Directory.GetFiles(templatePath, "*.*", SearchOption.AllDirectories);
        // Each template path is mapped as in CreateDirectoriesAndFiles, e.g.
        // "<template>/A/FeedNameDownloader.cs" with feed "Weather" becomes
        // "<project>/A/WeatherDownloader.cs"; this check runs even with --skip-create.
        if (templateFiles.Any(f => File.Exists(f.Replace(templatePath, projectDir).Replace("FeedName", feedName))))
        {
            Console.Error.WriteLine("Feed already exists.");
            return;
        }

        // Lists subfolders of the template root at every depth; CreateDirectoriesAndFiles copies
        // the files found directly in each of them.
        var templateDirectories = Directory.GetDirectories(templatePath, "*", SearchOption.AllDirectories);
        CreateDirectoriesAndFiles(feedName, templatePath, templateDirectories, projectDir, projectName, cronExpression, includeMediaDownloader, skipCreate);
        
        Console.WriteLine($"\nSuccessfully created {feedName}Feed!");
    }

    private static void CreateDirectoriesAndFiles(string feedName, string templatePath, string[] templateDirectories, string workingDir, string projectName, string cronExpression, bool includeMediaDownloader, bool skipCreate)
    {
        foreach (var templateDirectory in templateDirectories)
        {

            // Both the template root and any "FeedName" in folder names are replaced, so a folder
            // named after the placeholder is renamed after the feed.
            string dirToCreate = templateDirectory.Replace(templatePath, workingDir);
            dirToCreate = dirToCreate.Replace("FeedName", feedName);
            if (!skipCreate)
            {
                Directory.CreateDirectory(dirToCreate);
            }

            string[] files = Directory.GetFiles(templateDirectory, "*.*", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var fileToPath = Path.Join(dirToCreate, Path.GetFileName(file)).Replace("FeedName", feedName);
                if (!skipCreate)
                {
                    // The template file is copied first, overwriting any file already at the
                    // target, and then rewritten in place with the substituted text.
                    File.Copy(file, fileToPath, true);
                    
                    string text = File.ReadAllText(fileToPath);
                    // Replace is case-sensitive, so "FeedName" and "feedname" are separate
                    // placeholders, filled with e.g. "Weather" and "weather"; without -e,
                    // "CronExpression" becomes an empty string.
                    text = text.Replace("FeedName", feedName);
                    text = text.Replace("ProjectName", projectName);
                    text = text.Replace("feedname", feedName.ToLower());
                    text = text.Replace("CronExpression", cronExpression);
                    
                    // Stripping runs after the substitutions, so the field line is matched with
                    // the feed name already lower-cased; each removal needs the exact text,
                    // indentation included, or that text stays.
                    if (file.Contains("FeedNameDownloader.cs") && !includeMediaDownloader)
                    {
                        text = text.Replace(
                            $"        private readonly string _mediaContainer = \"{feedName.ToLower()}\";", 
                            "");
                        
                        // Removes the two extra parameters here and, below, the matching
                        // arguments, so the signature and the call stay in step.
                        text = text.Replace(
                            ", IMediaDownloader media, IBlobStorage blob", 
                            "");
                        text = text.Replace(
                            ", media, blob", 
                            "");
                    }

                    File.WriteAllText(fileToPath, text);
                }

                Console.WriteLine($"Created {fileToPath}");
            }
        }

        if (!skipCreate)
        {
            // Each target is the first match under workingDir; First throws if one is missing,
            // after the feed files have already been written.
            UpdateContext(
                Directory.GetFiles(workingDir, "Data/GrassFeederContext.cs", SearchOption.AllDirectories).First(), 
                feedName, 
                projectName);
        
            UpdateStorageConfiguration(
                Directory.GetFiles(workingDir, "Storages/StorageConfiguration.cs", SearchOption.AllDirectories).First(), 
                feedName, 
                projectName);
        
            UpdateApiServices(
                Directory.GetFiles(workingDir, "Extensions/ServicesExtensions.cs", SearchOption.AllDirectories).First(), 
                feedName, 
                projectName);
        }
    }

    /// <summary>
    /// Adds a DbSet for the feed's model and its using line. The table name gets an "s" unless it
    /// already ends in one, so "Weather" gives "Weathers" and "News" stays "News".
    /// </summary>
    private static void UpdateContext(string contextFile, string feedName, string projectName)
    {
        string dbSetMatch = "public DbSet";
        string usingText = $"using GrassFeeder.{projectName}.Data.Models.{feedName}Model;";
        string tableName = feedName.EndsWith("s") ? feedName : feedName + "s";
        string dbSetText = $"        public DbSet<{feedName}> {tableName} {{ get; set; }}";
        
        int lastDbSetIndex = -1;
        var lines = new List<string>();
        // Read the existing file lines and find the index of the last occurrence of "public DbSet"
        using (var reader = new StreamReader(contextFile))
        {
            string? line;
            int index = 0;
            while ((line = reader.ReadLine()) != null)
            {
                // Contains also matches the "//public DbSet<REMOVE>" placeholder, so in a context
                // with no real DbSet the new line goes right after the placeholder, which is
                // removed below.
                if (line.Contains(dbSetMatch))
                {
                    lastDbSetIndex = index;
                }
                lines.Add(line);
                index++;
            }
        }
        // Duplicates are caught only by an exact whole-line match, indentation included; with no
        // match anywhere lastDbSetIndex stays -1 and the line goes to the top.
        if (!lines.Contains(dbSetText))
        {
            lines.Insert(lastDbSetIndex + 1, dbSetText);
        }
        // The using line goes in at the top only after the DbSet, so it does not shift the saved
        // index.
        if (!lines.Contains(usingText))
        {
            lines.Insert(0, usingText);
        }
        // Only the first placeholder line is removed.
        var removableLine = lines.Where(l => l.Contains("//public DbSet<REMOVE>")).FirstOrDefault();
        if (removableLine != null)
        {
            lines.Remove(removableLine);
        }
        
        WriteLinesToFile(contextFile, lines);
        Console.WriteLine("Updated context");
    }
    
    /// <summary>
    /// Registers the feed's storage as a scoped service. The using line names the project's shared
    /// interfaces namespace, so after the first feed it is already present and is not added again.
    /// </summary>
    private static void UpdateStorageConfiguration(string storageFile, string feedName, string projectName)
    {
        string usingText = $"using GrassFeeder.{projectName}.Storages.Interfaces;";
        string serviceMatch = "services.AddScoped";
        string serviceText = $"            services.AddScoped<I{feedName}Storage, {feedName}Storage>();";
        
        int lastServiceIndex = -1;
        var lines = new List<string>();
        // Read the existing file lines and find the index of the last occurrence
        using (var reader = new StreamReader(storageFile))
        {
            string? line;
            int index = 0;
            while ((line = reader.ReadLine()) != null)
            {
                // As in UpdateContext, the commented "//services.AddScoped<REMOVE>" placeholder
                // also counts as a match and can be the anchor.
                if (line.Contains(serviceMatch))
                {
                    lastServiceIndex = index;
                }
                lines.Add(line);
                index++;
            }
        }
        if (!lines.Contains(serviceText))
        {
            // As in the context: the service line goes in after the last AddScoped line, or at the
            // top if none is found, before the using line shifts the lines.
            lines.Insert(lastServiceIndex + 1, serviceText);
        }
        if (!lines.Contains(usingText))
        {
            lines.Insert(0, usingText);
        }
        var removableLine = lines.Where(l => l.Contains("//services.AddScoped<REMOVE>")).FirstOrDefault();
        if (removableLine != null)
        {
            lines.Remove(removableLine);
        }
        
        WriteLinesToFile(storageFile, lines);
        Console.WriteLine("Updated storage configuration");
    }
    
    /// <summary>
    /// Follows the same steps as UpdateStorageConfiguration but registers the feed's API service
    /// and adds two using lines, both in the feed's downloader namespace.
    /// </summary>
    private static void UpdateApiServices(string apiServiceFile, string feedName, string projectName)
    {
        List<string> usingTexts = new List<string>()
        {
            $"using GrassFeeder.{projectName}.Downloaders.{feedName}Downloader.Interfaces;",
            $"using GrassFeeder.{projectName}.Downloaders.{feedName}Downloader.Services;",
        };
        string serviceMatch = "services.AddScoped";
        string serviceText = $"            services.AddScoped<I{feedName}ApiService, {feedName}ApiService>();";
        
        int lastServiceIndex = -1;
        var lines = new List<string>();
        // Read the existing file lines and find the index of the last occurrence
        using (var reader = new StreamReader(apiServiceFile))
        {
            string? line;
            int index = 0;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains(serviceMatch))
                {
                    lastServiceIndex = index;
                }
                lines.Add(line);
                index++;
            }
        }

        if (!lines.Contains(serviceText))
        {
            lines.Insert(lastServiceIndex + 1, serviceText);
        }

        // Each using is inserted at index 0, after the service line, so the second one ends up
        // above the first.
        foreach (var usingText in usingTexts)
        {
            if (!lines.Contains(usingText))
            {
                lines.Insert(0, usingText);
            }
        }
        var removableLine = lines.Where(l => l.Contains("//services.AddScoped<REMOVE>")).FirstOrDefault();
        if (removableLine != null)
        {
            lines.Remove(removableLine);
        }
        
        WriteLinesToFile(apiServiceFile, lines);
        Console.WriteLine("Updated API services");
    }

    /// <summary>
    /// Overwrites the whole file and ends every line, the last included, with the platform's
    /// newline, so the original line endings are not kept.
    /// </summary>
    private static void WriteLinesToFile(string filePath, List<string> lines)
    {
        using var writer = new StreamWriter(filePath);
        foreach (string line in lines)
        {
            writer.WriteLine(line);
        }
    }
}
