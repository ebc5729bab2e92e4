/*
 * Empty storage class, copied per feed and registered in AddStorages.
 */
namespace GrassFeeder.ProjectName.Storages
{
    public class FeedNameStorage
    {
    }
}
