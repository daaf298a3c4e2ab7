/*
 * Reads brand-specific UI text from the given Context's string resources once, at construction,
 * and exposes it through IWhiteLabelStrings as get-only properties.
 */
using Android.Content;
using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Phone
{
    public class SollarelStrings : IWhiteLabelStrings
    {
        public string LabelCreateMobileKey { get; }
        public string LoginStateCannotContactServer { get; }
        public string LoginStateContacting { get; }
        public string MessageConfirmationExit { get; }
        public string SubjectEngLogsEmail { get; }
        public string TitleServerError { get; }

        public SollarelStrings(Context ctx)
        {
            // These are raw integer resource ids. If the resource table is regenerated and the ids
            // shift, these lookups return other strings or throw Resources.NotFoundException.
            LabelCreateMobileKey = ctx.Resources.GetString(2131427396);
            LoginStateContacting = ctx.Resources.GetString(2131427469);
            LoginStateCannotContactServer = ctx.Resources.GetString(2131427468);
            TitleServerError = ctx.Resources.GetString(2131427543);
            SubjectEngLogsEmail = ctx.Resources.GetString(2131427532);
            MessageConfirmationExit = ctx.Resources.GetString(2131427491);
        }
    }
}
