/*
 * Lookup key pairing an order with its point-of-sale folio; the Description attribute is metadata
 * only.
 */
namespace GalsaTo.Models;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

public class PdvOrderQueryData
{
    public string Order { get; set; }

    [Description("Folio asignado en el sistema PDV.")]
    public int Folio { get; set; }
}
