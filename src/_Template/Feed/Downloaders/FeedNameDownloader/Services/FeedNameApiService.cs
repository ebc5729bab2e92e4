/*
 * Empty API service class, copied per feed and registered against its interface.
 */
namespace GrassFeeder.ProjectName.Downloaders.FeedNameDownloader.Services
{
    public class FeedNameApiService
    {
    }
}
