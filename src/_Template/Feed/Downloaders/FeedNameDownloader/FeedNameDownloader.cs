/*
 * Downloader template that add feed copies with FeedName replaced by the feed's name. A feed added
 * without -m loses the media container and media parameters.
 */
using GrassFeeder.ProjectName.Downloaders.FeedNameDownloader.Interfaces;

namespace GrassFeeder.ProjectName.Downloaders.FeedNameDownloader
{
    public class FeedNameDownloader : Downloader
    {
        private readonly string _mediaContainer = "feedname";

        public FeedNameDownloader(IFeedNameApiService apiService, IMediaDownloader media, IBlobStorage blob)
            : base(apiService, media, blob)
        {
        }
    }
}
