/*
 * Declares one Close call for a platform to implement.
 */
namespace Questionnaire.Core.Services
{
    public interface ICloseApplication
    {
        void Close();
    }
}
