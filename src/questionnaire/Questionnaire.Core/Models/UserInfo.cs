namespace Questionnaire.Core.Models
{
    // The sign-in server's JSON answer (LoginViewModel.AuthenticateUser); Name is null when sign-in failed.
    public class UserInfo
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public int InspectorId { get; set; }
        public bool IsManager { get; set; }
        public bool IsAdmin { get; set; }
        public string QueueName { get; set; }
        public int GatewayIndex { get; set; }
    }
}
