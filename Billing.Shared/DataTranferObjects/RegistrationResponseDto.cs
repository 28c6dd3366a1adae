namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Result of a registration request.</summary>
    public class RegistrationResponseDto
    {
        public bool IsSuccessfulRegistration { get; set; }
        public IEnumerable<string> Errors { get; set; }
    }
}
