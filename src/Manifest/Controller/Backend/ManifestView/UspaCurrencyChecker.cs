/*
 * Finds a person's USPA currency permit and, if it exists, checks how many days have passed since
 * the person's last jump against the limit set for their license level. It also checks the reserve
 * parachute repack date against a configured number of days. The overloads fill in the person and
 * permit from projections, and the two results are combined with &. A failed check gives a warning
 * text and usually marks the person as not manifestable.
 */
using ACL.ES;
using BC;
using BC.License;
using BC.Manifest.Config;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Permit;
using BC.Person;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

/// <summary>
/// Pure read-only check of UspaCurrency gear permits against the manifest config.
/// No side effects — no email, no logging, no commands.
/// </summary>
public static class UspaCurrencyChecker
{
   public static PermitCheckResult Check(AggregateID<Person> personID, DateOnly date)
   {
      var person = Projection<PersonProjection>.Instance[personID];
      return Check(person, date);
   }

   public static PermitCheckResult Check(PersonProjection.PersonEntry person, DateOnly date)
   {
      // A null person is looked up under the default ID.
      var permits     = Projection<PermitProjection>.Instance[person?.PersonID ?? default];
      var permit      = permits?.GetPermit(PermitType.UspaCurrency);
      return Check(person, permit, date);
   }

   public static PermitCheckResult Check(PersonProjection.PersonEntry person, PermitProjection.PermitEntry permit, DateOnly date)
   {
      var uspa = CheckUspa(person, permit, date);
      // The reserve check runs even when the USPA check returned early.
      var rpd = CheckReserveParachute(person, date);
      return uspa & rpd;
   }

   public static PermitCheckResult CheckUspa(PersonProjection.PersonEntry person, PermitProjection.PermitEntry permit, DateOnly date)
   {
      // Without a UspaCurrency permit, the license and currency check is skipped entirely.
      if (permit == null) return PermitCheckResult.Default;

      var licenseConfigInfo = Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig;
      // A license counts as required if at least one license level has a nonzero currency limit in
      // the config.
      var needsUspaLicense  = Enum.GetValues<UspaLicenseLevel>().Select(licenseConfigInfo.GetJumpPermissionCurrency).Any(i => i > 0);

      if (person == null)
         return NoUspaLicenseResult(needsUspaLicense);

      var license = Projection<LicenseProjection>.Instance[person.PersonID]?.GetLicense(LicenseType.Uspa);

      if (license == null)
         return NoUspaLicenseResult(needsUspaLicense);

      // The license info must be a UspaLicenseInfo, or the cast throws.
      var maxDaysSinceLastJump = licenseConfigInfo.GetJumpPermissionCurrency(((UspaLicenseInfo)license.LicenseInfo.AdditionalInfo).Level);
      // A limit of zero for this level means there is no currency requirement.
      if (maxDaysSinceLastJump == 0) return PermitCheckResult.Default;

      var daysSinceLastJump = person.GetDaysSinceLastJump(Projection<LoadSheetProjection>.Instance, date);
      // When there is no last jump date, a warning is given but the person can still be
      // manifested.
      if (daysSinceLastJump == null) return new PermitCheckResult(false, true, Tr.NoLastJumpDate, true);

      // With a limit of 60, a gap of 60 days passes and a gap of 61 days blocks manifesting.
      if (daysSinceLastJump.Value <= maxDaysSinceLastJump) return PermitCheckResult.Default;

      return new PermitCheckResult(false, true, Tr.DaysSinceLastJump(daysSinceLastJump.Value), false);
   }

   public static PermitCheckResult CheckReserveParachute(PersonProjection.PersonEntry person, DateOnly date)
   {
      var configDays = Projection<ConfigProjection>.Instance.ManifestConfig.Expiration.ReserveParachute;
      // A configured value of zero turns off the reserve check.
      if (configDays == 0) return PermitCheckResult.Default;

      var gear = Projection<GearProjection>.Instance[person?.PersonID ?? default];
      if (gear == null) return new PermitCheckResult(false, true, Tr.ReservePackingDateNotFoundOrExpired, false);

      // Any rental item with a nonzero payment type makes the person exempt from the repack check.
      var rented = gear.Any(g => g.GearInfo is RentalInfo { PaymentType: not 0 });
      if (rented) return PermitCheckResult.Default;

      // A repack exactly configDays before the date still passes; one day earlier fails.
      var parachute = gear.Any(g => g.GearInfo is ParachuteInfo pi && pi.ReserveRepackDate >= date.AddDays(-configDays));
      if (parachute) return PermitCheckResult.Default;

      return new PermitCheckResult(false, true, Tr.ReservePackingDateNotFoundOrExpired, false);
   }

   /// <summary>
   /// Missing license or person blocks manifesting only when some level requires currency.
   /// </summary>
   private static PermitCheckResult NoUspaLicenseResult(bool needsUspaLicense)
   {
      if (needsUspaLicense) return new PermitCheckResult(false, true, Tr.NoUspaLicense, false);
      return PermitCheckResult.Default;
   }
}
