/*
 * A plain named command with no options of its own; Program nests "feed" and "project" under it.
 */
using System.CommandLine;

namespace GrassFeederTool.Commands;

internal class AddCommand: Command
{
    public AddCommand(string name, string? description = null) : base(name, description) {}

    // ReSharper disable once UnusedMember.Local
    internal void HandleCommand()
    {
    }
}
