/*
 * Empty API service contract that add feed copies and registers in AddApiServices.
 */
namespace GrassFeeder.ProjectName.Downloaders.FeedNameDownloader.Interfaces
{
    public interface IFeedNameApiService
    {
    }
}
