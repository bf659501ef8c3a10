/*
 * Holds small nullable data shapes: a meal, and settings whose optional Assist section holds an
 * executable path.
 */
namespace SyneDor;

internal sealed class AssistMealDto
{
    public int MealId { get; set; }
    public string? MealName { get; set; }
}

internal sealed class AssistSettingsEnvelope
{
    public AssistSettingsDto? Assist { get; set; }
}

internal sealed class AssistSettingsDto
{
    public string? ExecutablePath { get; set; }
}
