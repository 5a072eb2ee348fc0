/*
 * Turns on automatic Entity Framework migrations for the model of Context.
 */
using System.Data.Entity.Migrations;

namespace Priletra.update.data.Migrations
{
    public sealed class Configuration : DbMigrationsConfiguration<Context>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
        }
    }
}
