/*
 * Store opening settings: an on/off switch, daily open and close times that are both zero by
 * default, and a list of open days.
 */
using System;
using System.Collections.Generic;

namespace GalsaTo.Models;

public class StoreHoursOptions
{
    public bool UseOpenCloseDaysHours { get; set; } = false;
    public TimeSpan OpenHours { get; set; } = new TimeSpan(0, 0, 0);
    public TimeSpan CloseHours { get; set; }
    public List<string> OpenDays { get; set; }
}
