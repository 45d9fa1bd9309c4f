/*
 * Pairs a modifier's localizable title with its preformatted currency difference for display.
 */
using ACL.Sys;

namespace MainApp;

public record ModificationWrapper(LocalizableString Name, string ModificationAmount);
