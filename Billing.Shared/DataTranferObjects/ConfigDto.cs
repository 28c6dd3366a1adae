namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Server settings as key/value strings; the constants are the keys.</summary>
    public class ConfigDto
    {
        public const string config_ECO61_min = "config_ECO61_min";
        public const string config_ECO61_max = "config_ECO61_max";
        public const string config_ECO74_min = "config_ECO74_min";
        public const string config_ECO74_max = "config_ECO74_max";

        public Dictionary<string, string> Config { get; set; } = new();
    }
}
