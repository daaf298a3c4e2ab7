using System;
using Android.App;
using Android.Content;

namespace Lantedor.Sollarel.Android.Core
{
	/// <summary>
	/// Helper class to create an AlertDialog and display a simple message using the built-in class AlertDialog.Builder.
	/// </summary>
	public static class MessageBox
	{
		#region Public Static Methods

		/// <summary>
		/// Creates an AlertDialog with a single button.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler)
		{
			// Every builder here sets SetCancelable(false), so back and outside taps never close
			// the dialog. Only a button click closes it, so callers must always supply a button.
			return new AlertDialog.Builder(context)
					.SetMessage(messageId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, int positiveButtonId,
			EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// Same as the single-button form, with a negative button added; both buttons close the
			// dialog after their handler runs.
			return new AlertDialog.Builder(context)
					.SetMessage(messageId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetNegativeButton(negativeButtonId, negativeButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, string message, int positiveButtonId,
			EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// The message is passed as text, for content that is not a resource, such as server
			// errors.
			return new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetNegativeButton(negativeButtonId, negativeButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with a single button and a title.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="title">The text of the title.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, string message, string title, int positiveButtonId,
			EventHandler<DialogClickEventArgs> positiveButtonHandler)
		{
			// Title and message are plain strings and the button text is a resource id, so mixed
			// sources are allowed.
			return new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetTitle(title)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with a single button, message and icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler)
		{
			// Both messageId and iconId are ints, so argument order decides meaning. Swapping them
			// still compiles but shows the wrong resources.
			return new AlertDialog.Builder(context)
					.SetMessage(messageId)
					.SetIcon(iconId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with a single button, message, title and icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="titleId">The resource id for the text of the title.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, int titleId, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler)
		{
			// The message is resolved to a string first, so this resolves to the overload with a
			// string message, int title and int icon. Changing parameter types there could
			// silently send this call to a different overload.
			return Create(context,
				context.Resources.GetString(messageId),
				titleId,
				iconId,
				positiveButtonId,
				positiveButtonHandler);
		}

		/// <summary>
		/// Creates an AlertDialog with a single button, message, title and icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="titleId">The resource id for the text of the title.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, string message, int titleId, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler)
		{
			// This is the single target that the int message overload forwards to.
			return new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetTitle(titleId)
					.SetIcon(iconId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons and an icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, string message, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// This is the target of the int message overload with two buttons and an icon and no
			// title.
			return new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetIcon(iconId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetNegativeButton(negativeButtonId, negativeButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons and an icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// Only the message is resolved here; the icon and button ids pass through unchanged.
			// With a string first argument, this resolves to the string-message overload with an
			// icon and two buttons.
			return Create(context,
				context.Resources.GetString(messageId),
				iconId,
				positiveButtonId,
				positiveButtonHandler,
				negativeButtonId,
				negativeButtonHandler);
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons, a title and an icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="titleId">The resource id for the text of the title.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, int titleId, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// Resolves only the title, so this call lands on the overload taking an int message
			// and a string title. Resolving both would route it to the all-string form instead.
			return Create(context,
				messageId,
				context.Resources.GetString(titleId),
				iconId,
				positiveButtonId,
				positiveButtonHandler,
				negativeButtonId,
				negativeButtonHandler);
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons, a title and an icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="titleId">The resource id for the text of the title.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, string message, int titleId, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// The title is resolved to a string, which selects the overload where message and
			// title are both strings.
			return Create(context,
				message,
				context.Resources.GetString(titleId),
				iconId,
				positiveButtonId,
				positiveButtonHandler,
				negativeButtonId,
				negativeButtonHandler);
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons, a title and an icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="messageId">The resource id for the text of the message.</param>
		/// <param name="title">The text of the title.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, int messageId, string title, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// This is the end point for calls with a message id and a title resolved to text.
			return new AlertDialog.Builder(context)
					.SetMessage(messageId)
					.SetTitle(title)
					.SetIcon(iconId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetNegativeButton(negativeButtonId, negativeButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		/// <summary>
		/// Creates an AlertDialog with 2 buttons, a title and an icon.
		/// </summary>
		/// <param name="context">The Activity or Service to use as the parent context.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="title">The text of the title.</param>
		/// <param name="iconId">The resource id for the icon.</param>
		/// <param name="positiveButtonId">The resource id for the text of the positive button.</param>
		/// <param name="positiveButtonHandler">The handler to invoke when the user clicks the positive button.</param>
		/// <param name="negativeButtonId">The resource id for the text of the negative button.</param>
		/// <param name="negativeButtonHandler">The handler to invoke when the user clicks the negative button.</param>
		/// <returns>An AlertDialog.</returns>
		public static AlertDialog Create(Context context, string message, string title, int iconId,
			int positiveButtonId, EventHandler<DialogClickEventArgs> positiveButtonHandler,
			int negativeButtonId, EventHandler<DialogClickEventArgs> negativeButtonHandler)
		{
			// This is the end point for calls where message and title are both already text; the
			// icon and buttons stay resource ids.
			return new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetTitle(title)
					.SetIcon(iconId)
					.SetPositiveButton(positiveButtonId, positiveButtonHandler)
					.SetNegativeButton(negativeButtonId, negativeButtonHandler)
					.SetCancelable(false)
					.Create();
		}

		#endregion
	}
}
