/*
 * Plain data shapes for diet assistance: diets, meals and diet menus, a nested menu detail that
 * groups diets by meal with item lists per day, schedules that tie a menu to a date range, an
 * order record made only of text, and a set of order parameters. The types hold no logic.
 * DataAnnotations attributes mark the names that validation must find. Collection members start
 * empty, so callers can add to them without null checks.
 */
using System.ComponentModel.DataAnnotations;


namespace GalsaTo.Models
{
    public class AssistDiet
    {
        public int DietId { get; set; }

        [Required]
        public string DietName { set; get; }
        public string DietDescription { set; get; }
        public int DietIsEnabled { set; get; }

    }

    public class AssistMeal
    {
        public int MealId { set; get; }

        /// <summary>
        /// AllowEmptyStrings = true lets validation accept an empty meal name but still reject
        /// null, unlike the plain Required on the diet and menu names.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string MealName { set; get; }
        public string MealDescription { set; get; }
        public int MealUseTimeInterval { set; get; }
        /// <summary>
        /// Both bounds are nullable TimeSpan values, so a meal may have no start or end time, and
        /// nothing here checks that the start comes before the end.
        /// </summary>
        public TimeSpan? MealStartTime { set; get; }
        public TimeSpan? MealEndTime { set; get; }
        public int MealIsEnabled { set; get; }
    }

    public class AssistDietMenu
    {
        public int DietMenuId { set; get; }

        [Required]
        public string DietMenuName { set; get; }
        public string DietMenuDescription { set; get; }
        public int DietMenuIsEnabled { set; get; }
    }

    public class AssistDietMenuDetail
    {
        public int DietMenuId { set; get; }

        public string DietMenuIdName { get; set; } = string.Empty;

        public List<AssistDietMenuDetailDiet> Diets { get; set; } = new();
    }

    public class AssistDietMenuDetailDiet
    {
        public int Id { set; get; }
        public int DietId { set; get; }
        public int MealId { set; get; }

        public string DietIdName { get; set; } = string.Empty;

        public string MealIdName { get; set; } = string.Empty;

        // PLUs por día
        public Dictionary<string, List<AssistDietMenuDetailDietPlus>> PlusByDay { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }

    public class AssistDietMenuDetailDietPlus
    {
        /// <summary>
        /// This is nullable, so a line can be held before it has an Id value.
        /// </summary>
        public int? Id { set; get; }
        public int LineOrder { set; get; }

        public string Plu { get; set; } = string.Empty;

        public string PluName { get; set; } = string.Empty;

        public decimal Quantity { set; get; }
        public bool IsMod { set; get; }
    }

    public class AssistDietMenuSchedule
    {
        public int DietMenuScheduleId { set; get; }
        public string DietMenuScheduleName { set; get; }
        public int DietMenuId { set; get; }
        public string DietMenuName { set; get; }
        public DateTime StartDate { set; get; }
        public DateTime EndDate { set; get; }
        public int DietMenuScheduleIsEnabled { set; get; }
    }

    public class OrderDto
    {
        /// <summary>
        /// Every member is a string, including dates, times and age, so no format is parsed or
        /// checked when an instance is filled.
        /// </summary>
        public string Tipo { get; set; }
        public string Clave { get; set; }
        public string TipoManejo { get; set; }
        public string Codigo { get; set; }
        public string Status { get; set; }
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public string Cuarto { get; set; }
        public string FechaIndicacion { get; set; }
        public string Nombre { get; set; }
        public string FechaNacimiento { get; set; }
        public string Edad { get; set; }
        public string Sexo { get; set; }
        public string Expediente { get; set; }
        public string NomMedico { get; set; }
        public string TipoAlimento { get; set; }
        public string Descripcion { get; set; }
        public string Condiciones { get; set; }
    }

    public class AssistParameters
    {
        public string AssistOrderPrefix { get; set; }
        public string AssistOrderServer { get; set; }
        public string AssistOrderSalesType { get; set; }
        public string AssistOrderTerminal { get; set; }
        public int AssistOrderStatus { get; set; }
    }
}
