/*
 * Single-method contract for applying migrations, with no arguments or result.
 */
namespace Talneren.Loyalty.Core.DB.Interfaces
{
    public interface IMigrator
    {
        void ApplyMigrations();
    }
}
