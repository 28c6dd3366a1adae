namespace Billing.Shared.UserParticipationsRights
{
    /// <summary>Names of the rights' region codes and the prefix of the totals row.</summary>
    public static class RightsHelper
    {
        public const string Synolo = "ΣΥΝΟΛΟ";

        public static readonly Dictionary<string, RightsInfoItem> RightsInfo = new()
        {
            ["ΠΕ1"] = new RightsInfoItem { Name = "Περιφέρεια Ενιαίας Ενίσχυσης 1" },
            ["ΠΕ2"] = new RightsInfoItem { Name = "Περιφέρεια Ενιαίας Ενίσχυσης 2" },
            ["ΠΕ3"] = new RightsInfoItem { Name = "Περιφέρεια Ενιαίας Ενίσχυσης 3" },
            ["ΠΕ4"] = new RightsInfoItem { Name = "Περιφέρεια Ενιαίας Ενίσχυσης 4" },
            [Synolo] = new RightsInfoItem { Name = "Σύνολο" }
        };
    }

    /// <summary>Display data of one rights region code.</summary>
    public class RightsInfoItem
    {
        public string Name { get; set; }
    }
}
