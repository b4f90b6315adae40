/*
 * Platform code supplies the app version, alone or together with device details.
 */
namespace Questionnaire.Core.Helper
{
    public interface IAppVersion
    {
        string GetVersion();
        string GetDeviceAndVersion();
    }
}
