/*
 * Client record whose flag fields are mapped to integer columns through the Column attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace GalsaTo.Models
{
    public class Client
    {
        [Column(TypeName = "integer")]
        public int ClientId { get; set; }
        public string? FiscalName { get; set; }
        public string? Name { get; set; }
        public string? Rfc { get; set; }
        public string? Zone { get; set; }
        public string? Office { get; set; }
        public int DebugMode { get; set; }

        [Column(TypeName = "integer")]
        public int EnableDashboard { get; set; }

        /// <summary>
        /// New instances start enabled with statistics on, since both default to 1.
        /// </summary>
        [Column(TypeName = "integer")]
        public int Enabled { get; set; } = 1; // 1=Activo, 0=Desactivado

        [Column(TypeName = "integer")]
        public int EnableStats { get; set; } = 1; // 1=Activo, 0=Desactivado
    }
}
