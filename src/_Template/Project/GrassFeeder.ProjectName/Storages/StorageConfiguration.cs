/*
 * Registration hook where add feed appends one AddScoped line per feed's storage, after the last
 * entry.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GrassFeeder.ProjectName.Storages
{
    public static class StorageConfiguration
    {
        public static void AddStorages(this IServiceCollection services)
        {
            //services.AddScoped<REMOVE>
        }
    }
}
