namespace Lantedor.ScMobile.Android.Core
{
    using System.Collections.Generic;

    using global::Android.Content;
    using global::Android.Widget;

    /// <summary>
    /// This class represents the Array Adapter that wraps items into the combo box/spinner widget.
    /// Here the specialization is a placeholder string with no preset, appended after the presets and hidden from the item list.
    /// </summary>
    public class PtzPresetsArrayAdapter : ArrayAdapter<string>
    {
        #region Constants

        private const string SelectionPlaceholder = "No Selection";

        #endregion

        #region Constructors

        public PtzPresetsArrayAdapter(Context context, int textViewResourceId, IList<string> objects) 
            : base(context, textViewResourceId, objects)
        {
            // The placeholder goes after the presets, at position objects.Count. The provider's
            // OnItemSelected treats that position as empty.
            this.Insert(PtzPresetsArrayAdapter.SelectionPlaceholder, objects.Count);
        }

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Overridable method from the base class Adapter.
        /// This method returns the number of items stored in the adapter.
        /// Because the placeholder item is included in that list, we need to override the Count property to make sure it only returns the number of presets.
        /// </summary>
        public override int Count
        {
            get
            {
                // Hiding the last item keeps the placeholder out of the drop-down while its
                // position stays in the underlying list.
                return base.Count - 1;
            }
        }
        #endregion

        #endregion
    }
}
