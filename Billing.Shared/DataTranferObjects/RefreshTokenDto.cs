namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Token refresh request: the expiring token and its refresh token.</summary>
    public class RefreshTokenDto
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }
}
