using BC.Manifest.Person;

namespace BC.Manifest.LoadSheet
{
	/// <summary>How long ago a person last jumped (for the currency checks), from the loads that took off and the dates set by hand.</summary>
	public static class PersonJumpCurrency
	{
		/// <summary>Days from the person's last jump (on a load that took off, or set by hand) up to <paramref name="date"/>; null if none is known.</summary>
		public static int? GetDaysSinceLastJump(this PersonProjection.PersonEntry person, LoadSheetProjection loadSheets, DateOnly date) =>
			DaysSince(LastFlown(person, loadSheets, date, _ => true), person?.ManualLastJumpDate ?? default, date);

		/// <summary>Days from the person's last jump as tandem instructor (or the date set by hand) up to <paramref name="date"/>; null if none is known.</summary>
		public static int? GetDaysSinceLastTandemInstructor(this PersonProjection.PersonEntry person, LoadSheetProjection loadSheets, DateOnly date) =>
			DaysSince(LastFlown(person, loadSheets, date, j => j.JumperType == JumperType.TandemInstructor), person?.ManualLastTandemInstructorDate ?? default, date);

		static DateOnly? LastFlown(PersonProjection.PersonEntry person, LoadSheetProjection loadSheets, DateOnly date, Func<JumperEntry, bool> role) =>
			person == null ? null : loadSheets.GetJumps(person.PersonID)
				.Where(w => w.LoadSheet.ManualState is LoadSheetState.Takeoff or LoadSheetState.Landed && w.LoadSheet.Info.Date <= date && role(w.Jumper))
				.Select(w => (DateOnly?)w.LoadSheet.Info.Date)
				.Max();

		static int? DaysSince(DateOnly? flown, DateOnly manual, DateOnly date)
		{
			var last = manual != default && manual <= date && (flown == null || manual > flown) ? manual : flown;
			return last == null ? null : date.DayNumber - last.Value.DayNumber;
		}
	}
}
