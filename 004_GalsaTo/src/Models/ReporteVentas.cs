/*
 * Sales report payload. SalesData wraps the report's status, timing and location along with the
 * SaleTotals figures and the detailed rows, held either as a DataSet or as text in Data64.
 * SaleTotals holds the amounts, counts, averages and first and last order times as plain stored
 * values. Nothing here derives one value from another.
 */
using System;
using System.Data;
using Newtonsoft.Json;

namespace GalsaTo.Models;

public class SalesData
{
    public int Status { get; set; }
    public string Msg { get; set; }
    /// <summary>
    /// JsonProperty and JsonIgnore are Newtonsoft.Json attributes and take effect only when that
    /// serializer handles this type.
    /// </summary>
    [JsonProperty("creationDateTimeUtc")]
    public DateTime CreationDateTimeUtc { get; set; }
    /// <summary>
    /// SalesDate is never written out; its date part leaves through SalesDateFormatted instead.
    /// That property is read-only and this one is ignored, so reading the JSON back leaves
    /// SalesDate at its default.
    /// </summary>
    [JsonIgnore]
    public DateTime SalesDate { get; set; }
    /// <summary>
    /// The pattern uses literal hyphens and zero-pads month and day to two digits, and it drops the
    /// time of day entirely.
    /// </summary>
    [JsonProperty("salesDate")]
    public string SalesDateFormatted => SalesDate.ToString("yyyy-MM-dd");
    public int Now { get; set; }
    public int Compressed { get; set; }
    public long ElapsedTime { get; set; }
    public int Location { get; set; }     // 0 API/ 1 Local
    public SaleTotals SalesTotals { get; set; }
    /// <summary>
    /// Data and Data64 are separate slots for the detail rows; nothing here fills one from the
    /// other.
    /// </summary>
    public DataSet Data { get; set; }
    public string Data64 { get; set; }
}

public class SaleTotals
{
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public decimal TotalSales { get; set; }
    public decimal Ieps { get; set; }
    public decimal CashCollected { get; set; }
    public decimal Change { get; set; }
    public decimal CashReceived { get; set; }
    public decimal Tips { get; set; }
    public decimal NetCash { get; set; }
    public decimal Cards { get; set; }
    public decimal Deposit { get; set; }
    public decimal HouseCharges { get; set; }
    public int AdjustmentsCount { get; set; }
    public decimal Adjustments { get; set; }
    public decimal GiftCards { get; set; }
    public decimal Rewards { get; set; }
    public decimal RoomService { get; set; }
    public decimal Vouchers { get; set; }
    public decimal Documents { get; set; }
    public decimal TotalCharged { get; set; }
    public decimal CashInOut { get; set; }
    public decimal Charged { get; set; }
    public decimal Open { get; set; }
    public decimal NetSales { get; set; }

    public decimal PlusCount { get; set; }
    public decimal OpenPlusCount { get; set; }
    public int PersonsCount { get; set; }
    public int ActualPersonsCount { get; set; }
    public int ClosedOrdersCount { get; set; }
    public int OpenOrdersCount { get; set; }
    public decimal AverageTotalPerPerson { get; set; }
    public decimal AverageTotalPerOrder { get; set; }
    public decimal AverageMinutesPerOrder { get; set; }
    public decimal ExchangeRate { get; set; }
    public decimal Voids { get; set; }
    public int VoidsCount { get; set; }
    public int MaximumOcuppancy { get; set; }
    public DateTime FirstOrder { get; set; }
    public DateTime LastOrder { get; set; }
}
