/*
 * Empty storage contract that add feed registers against its matching class.
 */
namespace GrassFeeder.ProjectName.Storages.Interfaces
{
    public interface IFeedNameStorage
    {
    }
}
