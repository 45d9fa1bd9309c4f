// Stand-in for the maker's UI framework (ACL.MUI.Form): the checks a field runs on its value.
using System.Numerics;

namespace ACL.MUI.Form;

/// <summary>Whether a value is wrong, and what the user is told about it.</summary>
public record ErroneousState(bool IsErroneous, string? ErrorText = null)
{
	public static readonly ErroneousState False = new(false);
	public static readonly ErroneousState NoError = False;
	public static readonly ErroneousState True = new(true, T.InvalidValue);

	public static ErroneousState NoWhiteSpaceString(string? s) => string.IsNullOrWhiteSpace(s) ? new(true, T.MustNotBeEmpty) : False;
	public static ErroneousState NoLower1Number<TNumber>(TNumber n) where TNumber : INumber<TNumber> => n < TNumber.One ? new(true, T.MustBeAtLeast1) : False;
	public static ErroneousState NoNegativeNumber<TNumber>(TNumber n) where TNumber : INumber<TNumber> => n < TNumber.Zero ? new(true, T.MustNotBeNegative) : False;
	public static ErroneousState NoLowerOrEqual0Number<TNumber>(TNumber n) where TNumber : INumber<TNumber> => n <= TNumber.Zero ? new(true, T.MustBeGreaterThan0) : False;
	public static ErroneousState NotZeroOrNegativeTimeSpan(TimeSpan t) => t <= TimeSpan.Zero ? new(true, T.MustBeGreaterThan0) : False;
	public static ErroneousState NoInvalidEmail(string? s) =>
		string.IsNullOrWhiteSpace(s) || !System.Net.Mail.MailAddress.TryCreate(s.Trim(), out _) ? new(true, T.InvalidEmail) : False;
	/// <summary>Named after what the date must be, as the callers use them: a date of birth in the past (today allowed) ...</summary>
	public static ErroneousState DateInPast(DateOnly d) => d > Sys.Time.Today ? new(true, T.DateInPast) : False;
	/// <summary>... and an expiration date in the future (today allowed).</summary>
	public static ErroneousState DateInFuture(DateOnly d) => d < Sys.Time.Today ? new(true, T.DateInFuture) : False;
}
