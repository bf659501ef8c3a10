/*
 * Declares asynchronous reads, saves and removals for diets, meals, diet menus, menu details, menu
 * schedules and parameters; each save and remove returns a list of the same model type as its
 * read.
 */
using GalsaTo.Models;

namespace GalsaTo.Interfaces.ASSIST;

public interface IAssist
{
    Task<List<OrderDto>> ReadOrdersFromAlmaterDb(string filter = "", bool all = false);

    Task<List<AssistDiet>> ReadDietsAsync();
    Task<List<AssistDiet>> SaveUpdateDietAsync(AssistDiet assistDiet);
    Task<List<AssistDiet>> RemoveDietAsync(int uniqueid);

    Task<List<AssistMeal>> ReadMealsAsync();
    Task<List<AssistMeal>> SaveUpdateMealAsync(AssistMeal assistMealTime);
    Task<List<AssistMeal>> RemoveMealAsync(int uniqueid);

    Task<List<AssistDietMenu>> ReadDietMenusAsync(string uniqueid = "");
    Task<List<AssistDietMenu>> SaveDietMenuAsync(AssistDietMenu assistDietMenu);
    Task<List<AssistDietMenu>> RemoveDietMenuAsync(int uniqueid);
    
    /// <summary>
    /// The three filters are strings defaulting to empty, while RemoveDietMenuDetailAsync
    /// identifies a detail by the same three ids as ints.
    /// </summary>
    Task<List<AssistDietMenuDetail>> ReadDietMenuDetailsAsync(string uniquedietmenuid = "", string uniquedietid = "", string uniquemealid = "");
    Task<List<AssistDietMenuDetail>> SaveDietMenuDetailsAsync(AssistDietMenuDetail assistDietMenuDetail, string updatedBy = null);
    Task<List<AssistDietMenuDetail>> RemoveDietMenuDetailAsync(int uniquedietmenuid, int uniquedietid, int uniquemealid);
    
    Task<List<AssistDietMenuSchedule>> ReadDietMenuSchedulesAsync();
    Task<List<AssistDietMenuSchedule>> SaveDietMenuScheduleAsync(AssistDietMenuSchedule assistDietMenuSchedule);
    Task<List<AssistDietMenuSchedule>> RemoveDietMenuScheduleAsync(int uniqueid);
    /// <summary>
    /// The parameter named datestring is a DateOnly, not a string.
    /// </summary>
    Task<List<AssistDietMenuSchedule>> ReadActiveDietMenuScheduleAsync(DateOnly datestring);
    /// <summary>
    /// Returns only a bool, unlike the list-returning members around it.
    /// </summary>
    Task<bool> CleanupDietMenusAsync();
    
    /// <summary>
    /// Guarda un reporte de dieta generado para impresión en pdv.
    /// </summary>
    Task<int?> SaveDietSheetToPdvAsync(DietSheetToPdvReport report);

    Task<List<AssistParameters>> ReadAssistParametersAsync();

    Task<List<AssistParameters>> SaveAssistParametersAsync(AssistParameters assistParameters);
}
