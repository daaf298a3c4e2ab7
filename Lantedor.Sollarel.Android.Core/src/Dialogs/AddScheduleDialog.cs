using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Lantedor.Sollarel.Android.Core.CompatibilityExtensions;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;

namespace Lantedor.Sollarel.Android.Core.Dialogs
{
    /// <summary>
    /// Custom layout/dialog for the Add Schedule message of the application.
    /// </summary>
    public class AddScheduleDialog : DialogFragment
    {
        #region Delegates

        /// <summary>
        /// Delegate to Create/Update action on notification schedule.
        /// </summary>
        /// <param name="notificationSchedule">Notification's schedule new values.</param>
        /// <param name="isDeleted">true if message is to be deleted.</param>
        public delegate void ScheduleCreatedUpdatedDelegate(NotificationSchedule notificationSchedule, bool isDeleted);

        #endregion

        #region Public Events

        /// <summary>
        /// Event triggered on create or update.
        /// </summary>
        public event ScheduleCreatedUpdatedDelegate ScheduleCreatedUpdated;

        #endregion

        #region Fields

        /// <summary>
        /// Add or update button.
        /// </summary>
        private Button m_addButton;

        /// <summary>
        /// Cancel button.
        /// </summary>
        private Button m_cancelButton;

        /// <summary>
        /// Delete button control.
        /// </summary>
        private ImageButton m_deleteButton;

        /// <summary>
        /// Time picker for end.
        /// </summary>
        private TimePicker m_endPicker;

        /// <summary>
        /// Friday Toggle.
        /// </summary>
        private ToggleButton m_fridayButton;

        /// <summary>
        /// Info detail text.
        /// </summary>
        private TextView m_infoDetailText;

        /// <summary>
        /// Determine if dialog is in edit mode. (True / False)
        /// </summary>
        private bool m_isEditMode;

        /// <summary>
        /// Monday Toggle.
        /// </summary>
        private ToggleButton m_mondayButton;

        /// <summary>
        /// Notification schedule.
        /// </summary>
        private NotificationSchedule m_notificationSchedule;

        /// <summary>
        /// Saturday Toggle.
        /// </summary>
        private ToggleButton m_saturdayButton;

        /// <summary>
        /// Time picker for start.
        /// </summary>
        private TimePicker m_startPicker;

        /// <summary>
        /// Sunday Toggle.
        /// </summary>
        private ToggleButton m_sundayButton;

        /// <summary>
        /// Thursday Toggle.
        /// </summary>
        private ToggleButton m_thursdayButton;

        /// <summary>
        /// Tuesday Toggle.
        /// </summary>
        private ToggleButton m_tuesdayButton;

        /// <summary>
        /// Wednesday Toggle.
        /// </summary>
        private ToggleButton m_wednesdayButton;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AddScheduleDialog" /> class.
        /// </summary>
        public AddScheduleDialog()
        {
            // A new schedule starts with no days and enabled, so the add button stays disabled
            // until at least one day is toggled.
            m_notificationSchedule = new NotificationSchedule();
            m_notificationSchedule.Days = new List<DayOfWeek>();
            m_notificationSchedule.IsEnabled = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddScheduleDialog" /> class.
        /// </summary>
        /// <param name="schedule">Notification schedule to load.</param>
        public AddScheduleDialog(NotificationSchedule schedule)
        {
            // Edit mode works on a copy, so the caller's schedule is untouched until the event
            // hands back the new values; Cancel leaves it unchanged.
            m_notificationSchedule = new NotificationSchedule();
            m_notificationSchedule.IsEnabled = schedule.IsEnabled;
            m_notificationSchedule.StartTime = schedule.StartTime;
            m_notificationSchedule.EndTime = schedule.EndTime;
            // The day list is copied so that toggling days never changes the list of the schedule
            // that was passed in.
            m_notificationSchedule.Days = new List<DayOfWeek>(schedule.Days);
            m_isEditMode = true;
        }

        #endregion

        #region Other Methods

        /// <inheritdoc />
        public override void OnCreate(Bundle savedInstanceState)
        {
            // SetStyle must run before base.OnCreate so that the style is applied when the dialog
            // is built.
            SetStyle(StyleNoTitle, Resource.Style.Lantedor_Styles_Dialog);
            base.OnCreate(savedInstanceState);
        }

        /// <inheritdoc />
        public override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Event triggered upon add/update button click.
        /// </summary>
        /// <param name="sender">SUnused.</param>
        /// <param name="e">Unused.</param>
        private void OnButtonAddUpdateClicked(object sender, EventArgs e)
        {
            // Listeners get the working copy, not the schedule given to the constructor; they must
            // match it themselves to replace or delete the stored entry.
            if (m_notificationSchedule != null)
            {
                ScheduleCreatedUpdated?.Invoke(m_notificationSchedule, false);
            }

            Dismiss();
        }

        /// <summary>
        /// Event triggered upon cancel button click.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnButtonCancelClicked(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Event triggered when change of state for day button.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnButtonDayClicked(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The whole day list is rebuilt from the toggles on every change, so it is always
            // ordered Monday to Sunday and has no duplicates.
            m_notificationSchedule.Days = GetDaysOfWeekSelected();
            ValidateSchedule();
        }

        /// <summary>
        /// Event triggered upon delete button click.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnButtonDeleteClicked(object sender, EventArgs e)
        {
            if (m_notificationSchedule != null)
            {
                // A delete passes the edited values, not the values first loaded, so a listener
                // that matches by value may not find the stored entry.
                ScheduleCreatedUpdated?.Invoke(m_notificationSchedule, true);
            }

            Dismiss();
        }

        /// <summary>
        /// Triggered when end time value changed.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnEndTimeValueChanged(object sender, EventArgs e)
        {
            // Seconds are always zero, so times differ only by hour and minute.
            m_notificationSchedule.EndTime = new TimeSpan(m_endPicker.GetCompatHour(), m_endPicker.GetCompatMinute(), 0);
            ShowHideInfoLabel();
            ValidateSchedule();
        }

        /// <summary>
        /// Event triggered when start time value changed.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnStartTimeValueChanged(object sender, EventArgs e)
        {
            m_notificationSchedule.StartTime = new TimeSpan(m_startPicker.GetCompatHour(), m_startPicker.GetCompatMinute(), 0);
            ShowHideInfoLabel();
            ValidateSchedule();
        }

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            //Creation of the custom layout, Cancelable=false to disable tap outside dialog
            var dialogView = inflater.Inflate(Resource.Layout.addSchedule_dialog, container, false);
            // With Cancelable false, tapping outside or pressing back does not close the dialog;
            // only the buttons do.
            Cancelable = false;
            SetBindings(dialogView);
            return dialogView;
        }

        /// <summary>
        /// Retrieve selected days.
        /// </summary>
        /// <returns>List of dayOfWeek selected.</returns>
        private List<DayOfWeek> GetDaysOfWeekSelected()
        {
            var days = new List<DayOfWeek>();
            if (m_mondayButton.Checked)
            {
                days.Add(DayOfWeek.Monday);
            }

            if (m_tuesdayButton.Checked)
            {
                days.Add(DayOfWeek.Tuesday);
            }

            if (m_wednesdayButton.Checked)
            {
                days.Add(DayOfWeek.Wednesday);
            }

            if (m_thursdayButton.Checked)
            {
                days.Add(DayOfWeek.Thursday);
            }

            if (m_fridayButton.Checked)
            {
                days.Add(DayOfWeek.Friday);
            }

            if (m_saturdayButton.Checked)
            {
                days.Add(DayOfWeek.Saturday);
            }

            if (m_sundayButton.Checked)
            {
                days.Add(DayOfWeek.Sunday);
            }

            return days;
        }

        /// <summary>
        /// Load schedule if edit mode.
        /// </summary>
        private void LoadSchedule()
        {
            // m_mondayButton is checked twice and m_cancelButton and m_addButton are not checked
            // here.
            if (m_startPicker == null || m_endPicker == null || m_mondayButton == null || m_mondayButton == null ||
                m_tuesdayButton == null || m_wednesdayButton == null || m_thursdayButton == null || m_fridayButton == null ||
                m_saturdayButton == null || m_sundayButton == null)
            {
                throw new ArgumentNullException(@"controls not initialized");
            }

            // This runs before the change handlers are attached in SetBindings, so loading values
            // does not overwrite the schedule or run validation.
            m_startPicker.SetCompatHour(m_notificationSchedule.StartTime.Hours);
            m_startPicker.SetCompatMinute(m_notificationSchedule.StartTime.Minutes);
            m_endPicker.SetCompatHour(m_notificationSchedule.EndTime.Hours);
            m_endPicker.SetCompatMinute(m_notificationSchedule.EndTime.Minutes);

            // Only checks toggles and never clears one; a day value outside the seven cases is
            // ignored.
            foreach (var day in m_notificationSchedule.Days)
            {
                switch (day)
                {
                    case DayOfWeek.Monday:
                        m_mondayButton.Checked = true;
                        break;
                    case DayOfWeek.Tuesday:
                        m_tuesdayButton.Checked = true;
                        break;
                    case DayOfWeek.Wednesday:
                        m_wednesdayButton.Checked = true;
                        break;
                    case DayOfWeek.Thursday:
                        m_thursdayButton.Checked = true;
                        break;
                    case DayOfWeek.Friday:
                        m_fridayButton.Checked = true;
                        break;
                    case DayOfWeek.Saturday:
                        m_saturdayButton.Checked = true;
                        break;
                    case DayOfWeek.Sunday:
                        m_sundayButton.Checked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Initialization of the dialog bindings.
        /// </summary>
        /// <param name="dialogView">Dialog View.</param>
        private void SetBindings(View dialogView)
        {
            m_mondayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.MondayButton);
            m_tuesdayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.TuesdayButton);
            m_wednesdayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.WednesdayButton);
            m_thursdayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.ThursdayButton);
            m_fridayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.FridayButton);
            m_saturdayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.SaturdayButton);
            m_sundayButton = dialogView.FindViewById<ToggleButton>(Resource.Id.SundayButton);
            m_cancelButton = dialogView.FindViewById<Button>(Resource.Id.DiscardButton);
            m_cancelButton.Click += OnButtonCancelClicked;
            m_addButton = dialogView.FindViewById<Button>(Resource.Id.AddButton);
            m_addButton.Click += OnButtonAddUpdateClicked;
            // Stays disabled until a day toggle or time change runs ValidateSchedule, even in edit
            // mode with a valid schedule loaded.
            m_addButton.Enabled = false;
            m_deleteButton = dialogView.FindViewById<ImageButton>(Resource.Id.DeleteButton);
            m_deleteButton.Click += OnButtonDeleteClicked;
            m_startPicker = dialogView.FindViewById<TimePicker>(Resource.Id.StartPicker);
            m_endPicker = dialogView.FindViewById<TimePicker>(Resource.Id.EndPicker);
            m_infoDetailText = dialogView.FindViewById<TextView>(Resource.Id.ScheduleTextDetail);
            m_infoDetailText.Visibility = ViewStates.Gone;

            if (m_isEditMode)
            {
                m_addButton.Text = Context.GetString(Resource.String.LabelUpdate);
                LoadSchedule();
            }
            else
            {
                m_addButton.Text = Context.GetString(Resource.String.LabelAdd);
                m_deleteButton.Visibility = ViewStates.Gone;
                // In add mode the schedule takes the pickers' initial values, so an untouched
                // picker still gives a real time.
                m_notificationSchedule.StartTime = new TimeSpan(m_startPicker.GetCompatHour(), m_startPicker.GetCompatMinute(), 0);
                m_notificationSchedule.EndTime = new TimeSpan(m_endPicker.GetCompatHour(), m_endPicker.GetCompatMinute(), 0);
            }

            // Handlers are attached last so that LoadSchedule and the initial time reads above do
            // not fire them.
            m_startPicker.TimeChanged += OnStartTimeValueChanged;
            m_endPicker.TimeChanged += OnEndTimeValueChanged;
            m_mondayButton.CheckedChange += OnButtonDayClicked;
            m_tuesdayButton.CheckedChange += OnButtonDayClicked;
            m_wednesdayButton.CheckedChange += OnButtonDayClicked;
            m_thursdayButton.CheckedChange += OnButtonDayClicked;
            m_fridayButton.CheckedChange += OnButtonDayClicked;
            m_saturdayButton.CheckedChange += OnButtonDayClicked;
            m_sundayButton.CheckedChange += OnButtonDayClicked;
        }

        /// <summary>
        /// Show or hide information label.
        /// </summary>
        private void ShowHideInfoLabel()
        {
            // The label shows only when start is after end, for example 22:00 to 06:00, which
            // means the range crosses midnight; equal times hide it.
            m_infoDetailText.Visibility = m_notificationSchedule.StartTime.CompareTo(m_notificationSchedule.EndTime) == 1 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Validates/invalidates dialog schedule.
        /// </summary>
        private void ValidateSchedule()
        {
            // Needs at least one day and different start and end times; an overnight range such as
            // 22:00 to 06:00 is allowed.
            m_addButton.Enabled = m_notificationSchedule.Days.Any() && m_notificationSchedule.StartTime != m_notificationSchedule.EndTime;
        }

        #endregion
    }
}
