/*
 * Declares a single parameterless database clean-up operation.
 */
namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ICleanUpRepository
    {
        Task CleanUpDatabase();
    }
}
