/*
 * Empty entity class that add feed copies and renames for each feed.
 */
namespace GrassFeeder.ProjectName.Data.Models.FeedNameModel
{
    public class FeedName
    {
    }
}
