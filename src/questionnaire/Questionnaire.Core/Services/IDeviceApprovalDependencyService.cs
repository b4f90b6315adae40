/*
 * Declares one RequestCamera call for a platform to implement.
 */
namespace Questionnaire.Core.Services
{
    public interface IDeviceApprovalDependencyService
    {
        void RequestCamera();
    }
}
