using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// This class could serve the purpose of supporting multiple Ptz Preset Adapters
    /// Right now the only adapter used is <see cref="PtzPresetsArrayAdapter"/>
    /// </summary>
    public class PtzPresetsAdapterProvider : Java.Lang.Object, IPtzPresetsAdapterProvider, AdapterView.IOnItemSelectedListener
    {
        #region Fields

        private readonly IPtzPresetsCommandListener m_commandListener;
        private readonly List<string> m_presetOptions;

        #endregion

        #region Constructors

        public PtzPresetsAdapterProvider(IPtzPresetsCommandListener commandListener)
        {
            if (commandListener == null)
            {
                throw new ArgumentNullException("commandListener");
            }

            this.m_commandListener = commandListener;
            
            this.m_presetOptions = new List<string>();
            // Labels are added in ascending numeric order of the enum values, so list positions
            // follow that order rather than declaration order.
            var presetIndexes = Enum.GetValues(typeof(PtzPreset)).Cast<int>().ToList();
            presetIndexes.Sort();
            foreach (int index in presetIndexes)
            {
                string presetLabel = ((PtzPreset)index).GetMenuTitle();
                this.m_presetOptions.Add(presetLabel);
            }
        }

        #endregion

        #region Event Handler Methods

        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            // Positions at or past the preset count belong to the placeholder that
            // PtzPresetsArrayAdapter appends after the presets.
            if (position >= this.m_presetOptions.Count)
            {
                // This is an empty item, do nothing
                return;
            }

            var preset = (PtzPreset)Enum.GetValues(typeof(PtzPreset)).Cast<int>().OrderBy(v => v).ElementAt(position);
            // The listener call runs on a thread-pool task, so selection handling returns at once.
            Task clickPresetTask = Task.Factory.StartNew(() =>
                    {
                        return this.m_commandListener.OnPtzPresetClicked(preset);
                    });
        }

        public void OnNothingSelected(AdapterView parent)
        {
        }
        #endregion

        #region Public Methods

        public ArrayAdapter<string> CreateAdapter(Context context)
        {
            // The methods returns a specialized Array Adapter for handling how items are displayed in the combo box when active. 
            // It includes one more placeholder item after the presets.
            return new PtzPresetsArrayAdapter(context, global::Android.Resource.Layout.SimpleSpinnerItem, this.m_presetOptions);
        }

        #endregion
    }
}
