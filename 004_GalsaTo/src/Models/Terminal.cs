/*
 * Configuration for one terminal as plain settable properties: text settings as strings, ports and
 * types as integers, and the order limit as a decimal. The strings have no initializers, so any
 * that are never assigned stay null.
 */
namespace GalsaTo.Models
{
    public class Terminal
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string InitialPreset { get; set; }
        public string PaymentsPreset { get; set; }
        public string State { get; set; }
        public string Vector { get; set; }
        public string Localization { get; set; }
        public string CommercialName { get; set; }
        public string PrinterPath { get; set; }
        public string NotesFormat { get; set; }
        /// <summary>
        /// Port and type values default to 0 when not set.
        /// </summary>
        public int CustomerDisplayPort { get; set; }
        public int ScalePort { get; set; }
        public int ScaleType { get; set; }
        public string Ip { get; set; }
        public int Section { get; set; }
        public string PriceStrategy { get; set; }
        public decimal OrderLimit { get; set; }
        public string Tip { get; set; }
        public int SalesType { get; set; }
        public string Cashier1 { get; set; }
        public string Cashier2 { get; set; }
    }
}
