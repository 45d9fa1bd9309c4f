/*
 * Copy source that holds one location day's plan info and dates it by the day's start.
 */
using BC.Location;

namespace MainApp.Webshop.Controller.Backend.Planning;

public class DayCopySource(DayPlanInfo dayInfo) : BaseDayCopySouce, ICopySource
{
    public DayPlanInfo DayInfo => dayInfo;
    public override DateOnly StartDate => DayInfo.Start.Date;
}
