namespace Billing.Client.Helpers
{
    /// <summary>
    /// The role names as they appear in the role claims of the JWT.
    /// </summary>
    public static class UserAuthHelper
    {
        public const string AdministratorRole = "Administrator";
        public const string KYDAdminRole = "kyd_admin";
        public const string KYDEmployeeRole = "kyd_employee";
        public const string PELMELORAdminRole = "pelmelor_admin";
        public const string PELMELOREmployeeRole = "pelmelor_employee";
    }
}
