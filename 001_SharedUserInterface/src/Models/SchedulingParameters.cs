/*
 * Holds when and how a listing is scheduled; the constructor sets a default start time and
 * FinalScheduledDate simply returns InitialScheduledDate.
 */
using DordaNix.Library.Types;

namespace SharedUserInterface.Models
{
	public class SchedulingParameters
	{
		public string SchedulingOption { get; set; } = $"{SchedulingType.WL}";
		public DateTime? InitialScheduledDate { get; set; }
		public int hours { get; set; }
		public int minutes { get; set; }
		public int seconds { get; set; }

		public DateTime? FinalScheduledDate
		{
			get { return InitialScheduledDate; }
		}

		public SchedulingParameters()
		{
			var now = DateTime.Now;
			now = now.AddMinutes(15);

			now = DateTime.SpecifyKind(now, DateTimeKind.Local);

			// Default is now plus 15 minutes with seconds dropped, then stored as UTC: local
			// 10:07:42 becomes 10:22:00 local before conversion.
			InitialScheduledDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Local);
			InitialScheduledDate = InitialScheduledDate.Value.ToUniversalTime();
		}
	}
}
