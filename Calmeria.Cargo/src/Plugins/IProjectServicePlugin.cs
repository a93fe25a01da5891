/*
 * Validation hooks, plain and transactional, run before a job is added to an employee's project
 * allocation.
 */
namespace Calmeria.Cargo.Plugins
{
    public interface IProjectServicePlugin : IWintidPlugin
    {
        void ValidateBeforeAddingJobToProjectAllocation(long employeeNr, long jobNr);
        void ValidateBeforeAddingJobToProjectAllocationTransaction(long employeeNr, long jobNr);
    }
}
