namespace Billing.Shared.DataTranferObjects
{
    /// <summary>A price list with its cost rules.</summary>
    public class PriceListModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsTemplate { get; set; }
        public int UserId { get; set; }
        public BillingInfo BillingInfo { get; set; } = new();
    }

    /// <summary>The cost blocks of a price list.</summary>
    public class BillingInfo
    {
        public BillingCost Cost { get; set; } = new();
        public BillingRights Rights { get; set; } = new();
        public BillingGeoSpatial GeoSpatial { get; set; } = new();
        public BillingLiveStock LiveStock { get; set; } = new();
        public BillingOptionalItem Measures { get; set; } = new();
        public BillingOptionalItem Documents { get; set; } = new();
    }

    /// <summary>Basic, minimum and maximum cost of a price list.</summary>
    public class BillingCost
    {
        public bool UseBasicCost { get; set; }
        public decimal BasicCost { get; set; }
        public bool UseMinCost { get; set; }
        public decimal MinCost { get; set; }
        public bool UseMaxCost { get; set; }
        public decimal MaxCost { get; set; }
    }

    /// <summary>Cost on the rights value: a percentage or a band table.</summary>
    public class BillingRights
    {
        public bool UsePercent { get; set; }
        public decimal Percent { get; set; }
        public List<BillingItem> Items { get; set; } = new();
    }

    /// <summary>Cost on parcels: count, hectares and stables.</summary>
    public class BillingGeoSpatial
    {
        public BillingOptionalItem FieldCount { get; set; } = new();
        public BillingOptionalItem FieldsSize { get; set; } = new();
        public BillingOptionalItem Stables { get; set; } = new();
        public bool CommunityField { get; set; }
    }

    /// <summary>Cost on livestock: animal units, cattle and sheep/goats.</summary>
    public class BillingLiveStock
    {
        public bool UseWithoutMMZ { get; set; }
        public decimal WithoutMMZValue { get; set; }
        public bool IsEnabled { get; set; }
        public List<BillingItem> Items { get; set; } = new();
        public bool WithCattle { get; set; }
        public bool CattleIsUnitValue { get; set; }
        public List<BillingItem> CattleItems { get; set; } = new();
        public bool WithAigoprovata { get; set; }
        public bool AigoprovataIsUnitValue { get; set; }
        public List<BillingItem> AigoprovataItems { get; set; } = new();
    }
}
