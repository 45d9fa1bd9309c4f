namespace BC.Webshop
{
	/// <summary>Which neighbouring slots an <see cref="AutomaticEnableRule"/> looks at: the earlier ones, the later ones or both.</summary>
	public enum Direction
	{
		Earlier = 1,
		Later = 2,
		Bidirectional = 3
	}

	/// <summary>A disabled slot opens by itself when, in <see cref="Direction"/>, less than <see cref="MinimumSpaceAvailable"/> places are left,
	/// or no slot has <see cref="MinimumSmallestSpaceInSlotAvailable"/> places left.</summary>
	public record AutomaticEnableRule(Direction Direction, int MinimumSpaceAvailable, int MinimumSmallestSpaceInSlotAvailable);

	/// <summary>A planned time slot of a day; a <see cref="Duration"/> of zero means the day's default slot duration.</summary>
	public abstract record Slot(TimeOnly StartTime, TimeSpan Duration)
	{
		public TimeOnly GetEndTime() => StartTime.Add(Duration);
	}

	/// <summary>A tandem slot: the number of tandems it takes (<see cref="Capacity"/>), whether it is open for booking, and the rule that opens it.</summary>
	public record TandemSlot(TimeOnly StartTime, TimeSpan Duration, AutomaticEnableRule AutomaticEnableRule, bool IsDisabled, bool IsManuallyDisabled, int Capacity)
		: Slot(StartTime, Duration);
}

namespace BC.Webshop
{
	/// <summary>The time of a tunnel day that first-time flyers are booked into.</summary>
	public record FirstTimerSlot(TimeOnly StartTime, TimeSpan Duration) : Slot(StartTime, Duration);

	/// <summary>A tunnel time for proflyers; <see cref="MaxProFlyerTime"/>, when set, limits the flying time one proflyer may book in it.</summary>
	public record ProflyerSlot(TimeOnly StartTime, TimeSpan Duration, TimeSpan? MaxProFlyerTime, AutomaticEnableRule AutomaticEnableRule, bool IsDisabled, bool IsManuallyDisabled)
		: Slot(StartTime, Duration);

	/// <summary>A busy (peak) time of a tunnel day.</summary>
	public record OnPeakSlot(TimeOnly StartTime, TimeSpan Duration) : Slot(StartTime, Duration);
}
