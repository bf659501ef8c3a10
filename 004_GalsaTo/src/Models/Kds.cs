namespace GalsaTo.Models
{
    /// <summary>
    /// Represents a KDS printer.
    /// </summary>
    public class KdsPrinter
    {
        /// <summary>
        /// Display key.
        /// </summary>
        public string DisplayId { set; get; }

        /// <summary>
        /// Printer description text.
        /// </summary>
        public string Description { set; get; }

        /// <summary>
        /// Screen format configured for the KDS client.
        /// </summary>
        public int ScreenFormat { set; get; }

        /// <summary>
        /// Indicates whether order blink is enabled.
        /// </summary>
        public int EnableBlink { set; get; }

        /// <summary>
        /// Number of minutes after which an order should blink.
        /// </summary>
        public int BlinkMinutes { set; get; }

        /// <summary>
        /// Indicates whether sound notification is enabled.
        /// </summary>
        public int EnableSound { set; get; }

        /// <summary>
        /// Sound file used by the KDS client.
        /// </summary>
        public string SoundFile { set; get; }
    }

    /// <summary>
    /// KDS order with its PLU lines. Plus has no initializer, so it is null until assigned.
    /// </summary>
    public class KdsOrderDetail
    {
        public int OrderId { set; get; }
        public string Order { set; get; }
        public string Pos { set; get; }
        public string DisplayId { set; get; }
        /// <summary>
        /// Blink settings copied onto the order, matching the fields on KdsPrinter.
        /// </summary>
        public int EnableBlink { set; get; }
        public int BlinkMinutes { set; get; }
        /// <summary>
        /// Both times are nullable; a null BumpDateTime shows the order has no bump time.
        /// </summary>
        public DateTime? OrderDateTime { set; get; }
        public DateTime? BumpDateTime { set; get; }
        public int Status { set; get; }
        /// <summary>
        /// Int flag rather than a bool.
        /// </summary>
        public int IsVoid { set; get; }
        public string Hour { set; get; }
        public int SalesType { set; get; }
        public int SoundStatus { set; get; }
        public string SoundFile { set; get; }
        public string Employee { set; get; }
        public string EmployeeName { set; get; }
        public string ClientName { set; get; }
        public DateTime SalesDate { set; get; }
        /// <summary>
        /// Nullable, so an order may carry no Ptr value.
        /// </summary>
        public int? Ptr { set; get; }
        public List<KdsPluDetail> Plus { set; get; }
    }

    /// <summary>
    /// One PLU line of a KDS order, with its own bump times and sold-out state.
    /// </summary>
    public class KdsPluDetail
    {
        public int PluId { set; get; }
        public string Plu { set; get; }
        public string PluName { set; get; }
        public decimal PluQty { set; get; }
        public int PluIsMod { set; get; }
        public int PluIsVoid { set; get; }
        public int PluUsesOnlineInventory { set; get; }
        /// <summary>
        /// Decimal, so a fractional amount can be stored; PluUsesOnlineInventory is the matching
        /// int flag.
        /// </summary>
        public decimal PluOnlineInventory { set; get; }
        public int PluIsSoldOut { set; get; }
        public int PluStatus { set; get; }
        /// <summary>
        /// Both bump times are nullable; a line may have neither.
        /// </summary>
        public DateTime? PluBumpDateTime { set; get; }
        public DateTime? PluLastBumpDateTime { set; get; }
        public DateTime PluSalesDate { set; get; }
    }

    /// <summary>
    /// Holds only a status code.
    /// </summary>
    public class KdsOrderStatus
    {
        public int Status { set; get; }
    }
}
