using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The titles of the saved layouts for the save layout dialog's spinner. The first entry is
    /// empty: the spinner starts on it, so picking a real title is always a change of selection.
    /// </summary>
    public class SavedLayoutsSpinnerAdapter : ArrayAdapter<string>
    {
        public SavedLayoutsSpinnerAdapter(Context context, int textViewResourceId, IList<string> titles)
            : base(context, textViewResourceId, WithEmptyFirst(titles))
        {
        }

        private static IList<string> WithEmptyFirst(IList<string> titles)
        {
            var items = new List<string> { string.Empty };
            items.AddRange(titles);
            return items;
        }
    }
}
