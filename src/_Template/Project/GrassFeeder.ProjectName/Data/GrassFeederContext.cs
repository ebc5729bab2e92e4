/*
 * Context that add feed fills with one DbSet per feed, dropping the REMOVE placeholder.
 */
namespace GrassFeeder.ProjectName.Data
{
    public class GrassFeederContext
    {
        //public DbSet<REMOVE>
    }
}
