/*
 * Turns jump-type and payment-target-group enum values into localized display strings through
 * extension methods named T. Each known value maps to a shared Tr entry, and any other value falls
 * through to Log.MissingTranslation().
 */
using ACL.Sys;
using BC;
using BC.Manifest;
using MainApp.Manifest.Controller.Backend;

namespace MainApp.Manifest.TranslationExtensions;


internal static class JumpTypeTranslation
{
	public static InternationalString T( this LoadSheet.JumpType mode )
	{
		// Fun is shown with the sport-jump text. NoRental is the only case built inline from an
		// English and German pair rather than a shared Tr entry.
		return mode switch
		{
			LoadSheet.JumpType.AffJump    => Tr.AffJump,
			LoadSheet.JumpType.CourseJump => Tr.CourseJump,
			LoadSheet.JumpType.Fun        => Tr.SportJump,
			LoadSheet.JumpType.Observer   => Tr.Observer,
			LoadSheet.JumpType.Speciality => Tr.SpecialtyJump,
			LoadSheet.JumpType.Tandem     => Tr.TandemJump,
			LoadSheet.JumpType.Team       => Tr.TeamJump,
			LoadSheet.JumpType.NoRental   => InternationalString.T("Without rental", "Ohne Leihausrüstung"),
			_                             => Log.MissingTranslation()
		};
	}
}

internal static class PaymentApplicationTargetGroupTranslation
{
	/// <summary>
	/// Values not listed, including integers cast to the enum, reach the default arm.
	/// </summary>
	public static InternationalString T(this WorkCompensationController.PaymentApplicationTargetGroup group) => group switch
	{
		WorkCompensationController.PaymentApplicationTargetGroup.Everybody     => Tr.Everybody,
		WorkCompensationController.PaymentApplicationTargetGroup.Group          => Tr.GroupNoun,
		WorkCompensationController.PaymentApplicationTargetGroup.SinglePerson  => Tr.SinglePerson,
		_                                                                      => Log.MissingTranslation()
	};
}
