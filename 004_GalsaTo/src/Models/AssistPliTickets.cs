/*
 * Immutable report records for a diet sheet for one meal: a header with the report date and meal
 * name, and one row of patient and order text for each entry. The date is written through a custom
 * JSON converter when serialized.
 */
using System.Text.Json.Serialization;
using GalsaTo.Classes;

namespace GalsaTo.Models
{
    public sealed record DietSheetToPdvReport(
        [property: JsonConverter(typeof(DateOnlyJsonConverter))]
        DateOnly GeneratedReportDate,
        string MealName,
        IReadOnlyList<DietSheetToPdvRow> Rows
    );

    public sealed record DietSheetToPdvRow(
        string Room,
        string IndicationDate,
        string IndicationTime,
        string PatientName,
        string BirthDate,
        string Age,
        string Sex,
        string MedicalRecordNumber,
        string DoctorName,
        string MealType,
        string DietDescription,
        string Conditions,
        string Allergies,
        string ResponsibleNurse
    );
}
