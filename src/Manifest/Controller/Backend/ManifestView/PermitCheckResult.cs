/*
 * Holds the result of one permit check and combines results with &. The flags are ORed,
 * manifestability is ANDed and attention texts are joined with commas.
 */
using ACL.ES;
using BC.License;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Permit;
using BC.Person;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

/// <summary>
/// Pure data result of a manifest permit/currency check. No side effects — no email, no logging.
/// </summary>
public record PermitCheckResult(bool IsMismatched, bool HasCurrencyWarning, string AttentionText, bool IsManifestable)
{
   /// <summary>
   /// Neutral for &amp;: Default &amp; x gives back x, since the null text merges away and true
   /// ANDs through.
   /// </summary>
   public static PermitCheckResult Default => new(false, false, null, true);

   public static PermitCheckResult operator &(PermitCheckResult a, PermitCheckResult b) =>
      new(a.IsMismatched || b.IsMismatched,
          a.HasCurrencyWarning || b.HasCurrencyWarning,
          Merge(a.AttentionText, b.AttentionText),
          a.IsManifestable && b.IsManifestable);

   /// <summary>
   /// Merge("A", "B") gives "A, B"; a null or whitespace-only side is dropped, not joined.
   /// </summary>
   internal static string Merge(string a, string b)
   {
      if (string.IsNullOrWhiteSpace(a)) return b;
      if (string.IsNullOrWhiteSpace(b)) return a;
      return a + ", " + b;
   }
}
