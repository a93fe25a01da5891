/*
 * Job plugin hooks that validate a job before creation, either plain or within a transaction.
 */
namespace Calmeria.Cargo.Plugins
{
    public interface IJobbServicePlugin : IWintidPlugin
    {
        void ValidateBeforeCreateNewJob(JobbCargo jobb);
        void ValidateBeforeCreateNewJobTransaction(JobbCargo jobb);
    }
}
