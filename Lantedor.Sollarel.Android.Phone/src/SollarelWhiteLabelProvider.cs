/*
 * Bundles this brand's constants, strings and drawables into one IWhiteLabelProvider, building all
 * three from the same Context.
 */
using Android.Content;
using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Phone
{
    public class SollarelWhiteLabelProvider : IWhiteLabelProvider
    {
        public IWhiteLabelConstants Constants { get; }
        public IWhiteLabelDrawables Drawables { get; }
        public IWhiteLabelStrings Strings { get; }

        public SollarelWhiteLabelProvider(Context ctx)
        {
            Constants = new SollarelConstants(ctx);
            // SollarelStrings reads resources immediately, so ctx must have usable Resources by
            // this point.
            Strings = new SollarelStrings(ctx);
            Drawables = new SollarelDrawables(ctx);
        }
    }
}
