/*
 * Feeder template whose Cron value add feed replaces with the -e expression.
 */
namespace GrassFeeder.ProjectName.Feeders
{
    public class FeedNameFeeder
    {
        public const string Cron = "CronExpression";
    }
}
