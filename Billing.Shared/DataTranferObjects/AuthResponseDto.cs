namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Answer of sign-in and token refresh: the tokens and the signed-in user.</summary>
    public class AuthResponseDto
    {
        public bool IsAuthSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string OrganizationName { get; set; }
    }
}
