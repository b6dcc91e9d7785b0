/*
 * Plain data holders for schedule status: the last and next run times, the last update time, and
 * whether the run is past due.
 */
namespace DordaNix.Library.BackgroundTasks;

public class MyInfo
{
    public MyScheduleStatus ScheduleStatus { get; set; }
    public bool IsPastDue { get; set; }
}

public class MyScheduleStatus
{
    public DateTime Last { get; set; }       
    public DateTime Next { get; set; }      
    public DateTime LastUpdated { get; set; }
}
