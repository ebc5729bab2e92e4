/*
 * Registration hook where add feed appends one AddScoped line per feed's API service, after the
 * last entry.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GrassFeeder.ProjectName.Extensions
{
    public static class ServicesExtensions
    {
        public static void AddApiServices(this IServiceCollection services)
        {
            //services.AddScoped<REMOVE>
        }
    }
}
