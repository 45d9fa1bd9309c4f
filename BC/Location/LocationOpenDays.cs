namespace BC.Location
{
	public partial record LocationEntry
	{
		/// <summary>The first day from <paramref name="from"/> on (at most <paramref name="maxDays"/> days later) that has slots; <paramref name="from"/> itself when none has.</summary>
		public DateOnly GetNextOpenDay(DateOnly from, int maxDays)
		{
			var open = GetAllDays().Where(d => d.Date >= from && d.Date.DayNumber - from.DayNumber <= maxDays && d.PlannedTimeSlots.Any())
				.Select(d => d.Date).DefaultIfEmpty().Min();
			// With no open day in range, Min gives default(DateOnly), which is read as none, so
			// from is returned.
			return open == default ? from : open;
		}
	}
}
