/*
 * Extension that maps each transfer finish state to its translated label. Values outside the four
 * listed cases go to Log.MissingTranslation.
 */
using BC;
using BC.Manifest.Transfer;
using ACL.Sys;

namespace MainApp.Manifest.TranslationExtensions
{
    static class TransferFinishTypeTranslation
    {
        public static ACL.Sys.InternationalString T(this TransferFinishType type) => type switch
        {
            TransferFinishType.Pending => Tr.Pending,
            TransferFinishType.Cancelled => Tr.Cancelled,
            TransferFinishType.Rejected => Tr.Rejected,
            TransferFinishType.Completed => Tr.Completed,
            _ => Log.MissingTranslation(),
        };
    }
}
