using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Android.Mvvm
{
	/// <summary>
	///		Provides bindings for a source to its targets.
	/// </summary>
	internal class BindingSet<T> : IBindingSet<T>, IDisposable where T : class
	{
		#region Public Members

		public IMessageBus PropertiesEventBus { get; private set; }

		/// <summary>
		/// One undo action per event hooked up by a Bind method. Dispose runs each one once and
		/// then clears the list, so a second Dispose finds nothing to remove.
		/// </summary>
		public List<Action> m_unregisterEventsActions = new List<Action>();

		#endregion

		#region Private Fields

		private bool m_disposed;

		private T m_source;

		private Action<Action> m_uiThreadActionRunner;

		/// <summary>
		/// Each handler is also held in this list while its token is live. Clearing the list on
		/// dispose drops that reference, so the handler can be collected.
		/// </summary>
		public List<SubscriptionReferenceHandler<PropertyChangedMessage>> m_updateTargetActions = new List<SubscriptionReferenceHandler<PropertyChangedMessage>>();

		public List<SubscriptionToken> m_updateTargetTokens = new List<SubscriptionToken>();

		#endregion

		#region Constructors

		/// <summary>
		///		Initializes a new instance of the <see cref="BindingSet{T}"/> class.
		/// </summary>
		public BindingSet(IMessageBus propertiesEventBus, T source, Action<Action> uiThreadActionRunner)
		{
			if (propertiesEventBus == null)
				throw new ArgumentNullException(nameof(propertiesEventBus));

			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (uiThreadActionRunner == null)
				throw new ArgumentNullException(nameof(uiThreadActionRunner));

			PropertiesEventBus = propertiesEventBus;
			m_source = source;
			m_uiThreadActionRunner = uiThreadActionRunner;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		///		Disposes all binding watchers.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Source-to-target subscriptions are removed before the view events are
					// unhooked, so a late property change cannot start a new target update during
					// teardown.
					foreach (var token in m_updateTargetTokens)
					{
						PropertiesEventBus.Unsubscribe<PropertyChangedMessage>(token);
						token.Dispose();
					}

					foreach (var unregisterEvent in m_unregisterEventsActions)
					{
						// A failure while unhooking one view must not stop the others from being
						// unhooked, so exceptions are dropped here.
						try
						{
							unregisterEvent();
						}
						catch
						{
						}
					}
				}

				// The lists are cleared even when called from the finalizer, where no
				// unsubscribing or unhooking is done.
				m_unregisterEventsActions.Clear();

				m_updateTargetTokens.Clear();
				m_updateTargetActions.Clear();

				// Handlers that are already queued on the UI thread check this flag and return, so
				// nothing is written to a view after disposal.
				m_disposed = true;
			}
		}

		~BindingSet()
		{
			Dispose(false);
			// This call comes from inside the finalizer, after the finalizer has already begun to
			// run.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IBindingSet<T> Members

		/// <summary>
		///		Register a view to the target action.
		///		When the property is changed the action is called.
		/// </summary>
		public void BindAction<TProp>(Action<TProp> action, Expression<Func<T, TProp>> sourcePropertyPath, Func<bool> isInValidState)
		{
			// Only a plain member access such as x => x.Name is supported. Any other body makes
			// this call return quietly without binding.
			var sourceMemberExpression = sourcePropertyPath.Body as MemberExpression;
			if (sourceMemberExpression == null)
				return;

			//When the property changes, get the latest value
			var subscriptionHandler = new SubscriptionReferenceHandler<PropertyChangedMessage>(x =>
			{
				var sourcePropertyInfo = sourceMemberExpression.Member as PropertyInfo;
				if (sourcePropertyInfo == null)
					return;

				// The bus carries every property change. Handlers only act on the one name they
				// were registered for, raised by their own source.
				if (sourceMemberExpression.Member.Name != x.PropertyName || x.Sender != (object)m_source)
					return;
				//Get the source's new value.
				var sourceNewValue = sourcePropertyInfo.GetValue(m_source);
				// This is a direct cast. If the value is null and TProp is a value type, the cast
				// throws on the publishing thread, outside the try block below.
				var newValue = (TProp)sourceNewValue;

				m_uiThreadActionRunner(() =>
				{
					try
					{
						// This is checked on the UI thread just before the call, so a view that
						// became invalid after the change was queued is skipped.
						if (isInValidState())
						{
							action(newValue);
						}
					}
					catch (Exception ex)
					{
						Logger.TraceError($"BindingSet - Error calling an action bound to a property: {sourceMemberExpression.Member.Name}, exception: {ex} ");
					}
				});
			});

			m_updateTargetActions.Add(subscriptionHandler);
			var token = PropertiesEventBus.Subscribe(subscriptionHandler);
			m_updateTargetTokens.Add(token);

			//First update.
			PropertiesEventBus.Publish(new PropertyChangedMessage(m_source, sourceMemberExpression.Member.Name));
		}

		/// <summary>
		///		Register a view to its target & bind the view's Click event to the source's target (which must be a RelayCommand).
		///		Warning: make sure the command is not null!
		/// </summary>
		public void BindClickCommand<TTarget>(TTarget target, Expression<Func<T, IViewCommand>> sourcePropertyPath) where TTarget : global::Android.Views.View
		{
			// The command is read once, at bind time. If the source later replaces the property
			// with a new command, this binding keeps calling the old one.
			var command = sourcePropertyPath.Compile().Invoke(m_source);

			EventHandler action = (e, t) => command.Execute();
			target.Click += action;
			m_unregisterEventsActions.Add(() => target.Click -= action);
		}

		public void BindCompoundButton<TTarget>(TTarget target, Expression<Func<T, bool>> sourcePropertyPath, bool twoWay = true) where TTarget : global::Android.Widget.CompoundButton
		{
			MemberExpression sourceMemberExpression = sourcePropertyPath.Body as MemberExpression;
			if (sourceMemberExpression == null)
				return;

			//On UI changes, update the source.
			if (twoWay)
			{
				EventHandler<global::Android.Widget.CompoundButton.CheckedChangeEventArgs> action = (object e, global::Android.Widget.CompoundButton.CheckedChangeEventArgs t) =>
				{
					var sourcePropertyInfo = sourceMemberExpression.Member as PropertyInfo;
					if (sourcePropertyInfo != null)
					{
						// The source is only written when the value really differs. This stops the
						// write-back loop: source change, checkbox update, CheckedChange, source
						// write.
						if ((bool)sourcePropertyInfo.GetValue(m_source) == target.Checked)
							return;

						var sourceSetter = sourcePropertyInfo.GetSetMethod();
						// Builds an open-instance setter delegate. The property must be a public
						// bool with a public setter declared on T, or CreateDelegate throws inside
						// the event.
						var sourceSetAction = (Action<T, bool>)Delegate.CreateDelegate(typeof(Action<T, bool>), sourceSetter);
						sourceSetAction(m_source, target.Checked);
					}
				};
				target.CheckedChange += action;

				m_unregisterEventsActions.Add(() => target.CheckedChange -= action);
			}

			//Update target when source changes.
			RegisterTargetUpdateAction(target, t => t.Checked, sourceMemberExpression);
		}

		public void BindImeAction<TTarget>(TTarget target, global::Android.Views.InputMethods.ImeAction imeAction, Expression<Func<T, IViewCommand>> sourcePropertyPath) where TTarget : global::Android.Widget.TextView
		{
			var command = sourcePropertyPath.Compile().Invoke(m_source);

			EventHandler<global::Android.Widget.TextView.EditorActionEventArgs> action = (object sender, global::Android.Widget.TextView.EditorActionEventArgs args) =>
			{
				// The listener sees every editor action. Only the requested one runs the command,
				// and the event is left unhandled.
				if (args.ActionId == imeAction)
				{
					command.Execute();
				}
			};
			target.EditorAction += action;
			m_unregisterEventsActions.Add(() => target.EditorAction -= action);
		}

		public void BindLongClickCommand<TTarget>(TTarget target, Expression<Func<T, IViewCommand>> sourcePropertyPath) where TTarget : global::Android.Views.View
		{
			var command = sourcePropertyPath.Compile().Invoke(m_source);

			EventHandler<global::Android.Views.View.LongClickEventArgs> action = (object sender, global::Android.Views.View.LongClickEventArgs e) => command.Execute();
			target.LongClick += action;
			m_unregisterEventsActions.Add(() => target.LongClick -= action);
		}

		public void BindOneWay<TTarget, TProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, Expression<Func<T, TProp>> sourcePropertyPath) where TTarget : global::Android.Views.View
		{
			var sourceMemberExpression = sourcePropertyPath.Body as MemberExpression;
			if (sourceMemberExpression == null)
				return;

			RegisterTargetUpdateAction(target, targetPropertyPath, sourceMemberExpression);
		}

		public void BindOneWay<TTarget, TProp, TSourceProp>(
			TTarget target,
			Expression<Func<TTarget, TProp>> targetPropertyPath,
			Expression<Func<T, TSourceProp>> sourcePropertyPath,
			IBindingConverterAsync<TSourceProp, TProp> converter,
			Action<Exception> failureHandler) where TTarget : global::Android.Views.View
		{
			var sourceMemberExpression = sourcePropertyPath.Body as MemberExpression;
			if (sourceMemberExpression == null)
				return;

			RegisterTargetUpdateAction(target, targetPropertyPath, sourceMemberExpression, converter, failureHandler);
		}

		public void BindOneWay<TTarget, TProp, TSourceProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, Expression<Func<T, TSourceProp>> sourcePropertyPath, IBindingConverter<TSourceProp, TProp> converter) where TTarget : global::Android.Views.View
		{
			var sourceMemberExpression = sourcePropertyPath.Body as MemberExpression;
			if (sourceMemberExpression == null)
				return;

			RegisterTargetUpdateAction(target, targetPropertyPath, sourceMemberExpression, converter);
		}

		public void BindOneWay<TTarget, TProp, TSourceProp1, TSourceProp2>(
			TTarget target,
			Expression<Func<TTarget, TProp>> targetPropertyPath,
			Expression<Func<T, TSourceProp1>> sourcePropertyPath1,
			Expression<Func<T, TSourceProp2>> sourcePropertyPath2,
			IBindingConverter2<TSourceProp1, TSourceProp2, TProp> converter) where TTarget : global::Android.Views.View
		{
			var sourceMemberExpression1 = sourcePropertyPath1.Body as MemberExpression;
			if (sourceMemberExpression1 == null)
				return;

			var sourceMemberExpression2 = sourcePropertyPath2.Body as MemberExpression;
			if (sourceMemberExpression2 == null)
				return;

			RegisterTargetUpdateAction(target, targetPropertyPath, sourceMemberExpression1, sourceMemberExpression2, converter);
		}

		public void BindTextField<TTarget>(TTarget target, Expression<Func<T, string>> sourcePropertyPath, bool twoWay = true) where TTarget : global::Android.Widget.EditText
		{
			var sourceMemberExpression = sourcePropertyPath.Body as MemberExpression;
			if (sourceMemberExpression == null)
				return;

			//On UI changes, update the source.
			if (twoWay)
			{
				EventHandler<global::Android.Text.TextChangedEventArgs> action = (object sender, global::Android.Text.TextChangedEventArgs args) =>
				{
					var sourcePropertyInfo = sourceMemberExpression.Member as PropertyInfo;
					if (sourcePropertyInfo != null)
					{
						var sourceValue = sourcePropertyInfo.GetValue(m_source) as string;
						// The comparison with the source string is by value, and an equal string
						// ends the round trip.
						var targetText = target.Text;
						if (sourceValue == targetText)
							return;

						var sourceSetter = sourcePropertyInfo.GetSetMethod();
						var sourceSetAction = (Action<T, string>)Delegate.CreateDelegate(typeof(Action<T, string>), sourceSetter);
						sourceSetAction(m_source, targetText);
					}
				};
				target.TextChanged += action;

				m_unregisterEventsActions.Add(() => target.TextChanged -= action);
			}

			//Update target when source changes.
			RegisterTargetUpdateAction(target, t => t.Text, sourceMemberExpression);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// When no converter is given, object is used as the source type, so the value is applied
		/// only if it is already a TProp, or null when TProp accepts null.
		/// </summary>
		private void RegisterTargetUpdateAction<TTarget, TProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, MemberExpression sourceMemberExpression)
			=> RegisterTargetUpdateAction<TTarget, TProp, object>(target, targetPropertyPath, sourceMemberExpression, null);

		private void RegisterTargetUpdateAction<TTarget, TProp, TSourceProp>(TTarget target, Expression<Func<TTarget, TProp>> targetPropertyPath, MemberExpression sourceMemberExpression, IBindingConverter<TSourceProp, TProp> converter)
		{
			//When the property changes, get the latest value and apply it on the target's path.
			var subscriptionHandler = new SubscriptionReferenceHandler<PropertyChangedMessage>(x =>
			{
				//bail if there are no targets
				if (m_disposed)
					return;

				//Set the value on the target using the path.
				var targetMemberExpression = targetPropertyPath.Body as MemberExpression;

				if (targetMemberExpression == null)
					return;

				var sourcePropertyInfo = sourceMemberExpression.Member as PropertyInfo;
				if (sourcePropertyInfo == null)
					return;

				if (sourceMemberExpression.Member.Name != x.PropertyName || x.Sender != (object)m_source)
					return;

				//Get the source's new value.
				var sourceNewValue = sourcePropertyInfo.GetValue(m_source);

				//cast the new value to the target's type, or
				//convert it from the source.
				TProp newValue;
				// With no converter, a null source value is applied when TProp accepts null;
				// otherwise nothing is applied, so the target keeps its old value.
				if (converter == null && (sourceNewValue is TProp || (sourceNewValue == null && default(TProp) == null)))
				{
					newValue = (TProp)sourceNewValue;
				}
				else if (converter != null)
				{
					// The conversion runs on the publishing thread. Only the final write to the
					// view is moved to the UI thread.
					newValue = converter.Convert((TSourceProp)sourceNewValue);
				}
				else
				{
					return;
				}

				// Only properties are written. A target path that points to a field is ignored.
				if (targetMemberExpression.Member.MemberType == MemberTypes.Property)
				{
					var property = targetMemberExpression.Member as PropertyInfo;
					if (property != null)
					{
						// These throws happen on the publishing thread, outside the try block, so
						// they reach whoever called Publish.
						if (property.GetSetMethod() == null)
							throw new Exception($@"BindingSet reflection error: unable to access the setter method on property ""{property.Name}"".");
						if (property.GetGetMethod() == null)
							throw new Exception($@"BindingSet reflection error: unable to access the getter method on property ""{property.Name}"".");

						m_uiThreadActionRunner(() =>
						{
							//bail if there are no targets
							if (m_disposed)
								return;

							try
							{
								global::Android.Runtime.IJavaObject javaObject = target as global::Android.Runtime.IJavaObject;
								if (javaObject != null)
								{
									// A zero handle means the Java side of the view has already
									// been released. Touching it would throw, so the update is
									// skipped.
									if (javaObject.Handle == IntPtr.Zero)
										return;
								}

								// Writing only when the value differs avoids firing change events
								// on the view again, for example TextChanged, which would write
								// back to the source. Values that are not IComparable, or are
								// null, are always written.
								var currentValue = property.GetValue(target) as IComparable;
								if (currentValue != null)
								{
									if (currentValue.CompareTo(newValue) != 0)
									{
										property.SetValue(target, newValue);
									}
								}
								else
								{
									property.SetValue(target, newValue);
								}
							}
							catch (Exception ex) // some properties are not settable
							{
								Logger.TraceWarning("MVVM Binding Execution Exception: {0}", ex);
							}
						});
					}
				}
			});

			m_updateTargetActions.Add(subscriptionHandler);
			var token = PropertiesEventBus.Subscribe(subscriptionHandler);
			m_updateTargetTokens.Add(token);

			//First update.
			PropertiesEventBus.Publish(new PropertyChangedMessage(m_source, sourceMemberExpression.Member.Name));
		}

		private void RegisterTargetUpdateAction<TTarget, TProp, TSourceProp>(
			TTarget target,
			Expression<Func<TTarget, TProp>> targetPropertyPath,
			MemberExpression sourceMemberExpression,
			IBindingConverterAsync<TSourceProp, TProp> converter,
			Action<Exception> failureHandler)
		{
			//Continue on the main thread with the value returned by the converter
			Action<Task<TProp>> converterContinuation = t =>
			{
				// A cancelled conversion leaves the target unchanged and does not call the failure
				// handler.
				if (t.IsCanceled)
					return;

				if (t.IsFaulted)
				{
					// The AggregateException is handed to the caller's handler (if any) and is
					// also logged. The target is left unchanged.
					var exception = t.Exception;
					failureHandler?.Invoke(exception);
					Logger.TraceWarning("Async converter exception: {0}", exception);
					return;
				}

				TProp newValue = t.Result;

				var targetMemberExpression = targetPropertyPath.Body as MemberExpression;

				if (targetMemberExpression == null)
					return;

				if (targetMemberExpression.Member.MemberType == MemberTypes.Property)
				{
					var property = targetMemberExpression.Member as PropertyInfo;
					if (property != null)
					{
						if (property.GetSetMethod() == null)
							throw new Exception($@"BindingSet reflection error: unable to access the setter method on property ""{property.Name}"".");
						if (property.GetGetMethod() == null)
							throw new Exception($@"BindingSet reflection error: unable to access the getter method on property ""{property.Name}"".");

						m_uiThreadActionRunner(() =>
						{
							//bail if there are no targets
							if (m_disposed)
								return;

							try
							{
								global::Android.Runtime.IJavaObject javaObject = target as global::Android.Runtime.IJavaObject;
								if (javaObject != null)
								{
									if (javaObject.Handle == IntPtr.Zero)
										return;
								}

								var currentValue = property.GetValue(target) as IComparable;
								if (currentValue != null)
								{
									if (currentValue.CompareTo(newValue) != 0)
									{
										property.SetValue(target, newValue);
									}
								}
								else
								{
									property.SetValue(target, newValue);
								}
							}
							catch (Exception ex) // some properties are not settable
							{
								Logger.TraceWarning("MVVM Binding Execution Exception: {0}", ex);
							}
						});
					}
				}
			};

			//When the property changes, get the latest value and apply it on the target's path.
			var subscriptionHandler = new SubscriptionReferenceHandler<PropertyChangedMessage>(x =>
			{
				//bail if there are no targets
				if (m_disposed)
					return;

				//Set the value on the target using the path.
				var targetMemberExpression = targetPropertyPath.Body as MemberExpression;

				if (targetMemberExpression == null)
					return;

				var sourcePropertyInfo = sourceMemberExpression.Member as PropertyInfo;
				if (sourcePropertyInfo == null)
					return;

				if (sourceMemberExpression.Member.Name != x.PropertyName || x.Sender != (object)m_source)
					return;

				//Get the source's new value.
				var sourceNewValue = sourcePropertyInfo.GetValue(m_source);

				//cast the new value to the target's type, or
				//convert it from the source.
				if (converter == null && sourceNewValue is TProp)
				{
					var newValue = (TProp)sourceNewValue;

					// With no converter, a value that already has the target type goes through the
					// same continuation as a finished task, so both paths share one write path.
					converterContinuation(Task.FromResult(newValue));
				}
				else if (converter != null)
				{
					// Conversions for quick successive changes can finish in any order, and each
					// result is applied when it arrives. An older value can therefore land last.
					converter.ConvertAsync((TSourceProp)sourceNewValue)
							 .ContinueWith(converterContinuation);
				}
			});

			m_updateTargetActions.Add(subscriptionHandler);
			var token = PropertiesEventBus.Subscribe(subscriptionHandler);
			m_updateTargetTokens.Add(token);

			//First update.
			PropertiesEventBus.Publish(new PropertyChangedMessage(m_source, sourceMemberExpression.Member.Name));
		}

		private void RegisterTargetUpdateAction<TTarget, TProp, TSourceProp1, TSourceProp2>(
			TTarget target,
			Expression<Func<TTarget, TProp>> targetPropertyPath,
			MemberExpression sourceMemberExpression1,
			MemberExpression sourceMemberExpression2,
			IBindingConverter2<TSourceProp1, TSourceProp2, TProp> converter)
		{
			if (converter == null)
				return;

			//When the property changes, apply the convert to get the target value and apply it on the target's path.
			var subscriptionHandler = new SubscriptionReferenceHandler<PropertyChangedMessage>(x =>
			{
				//bail if there are no targets
				if (m_disposed)
					return;

				//Set the value on the target using the path.
				var targetMemberExpression = targetPropertyPath.Body as MemberExpression;

				if (targetMemberExpression == null)
					return;

				var sourcePropertyInfo = sourceMemberExpression1.Member as PropertyInfo;
				if (sourcePropertyInfo == null)
					return;

				var sourcePropertyInfo2 = sourceMemberExpression2.Member as PropertyInfo;
				if (sourcePropertyInfo2 == null)
					return;

				// A change to either source property recomputes the target from the current values
				// of both.
				if (sourceMemberExpression1.Member.Name != x.PropertyName &&
					sourceMemberExpression2.Member.Name != x.PropertyName || x.Sender != (object)m_source)
				{
					return;
				}
				//Get the source's new value.
				var sourceNewValue = sourcePropertyInfo.GetValue(m_source);
				var sourceNewValue2 = sourcePropertyInfo2.GetValue(m_source);

				// Direct casts: a null source value with a value-type parameter throws here, on
				// the publishing thread.
				var convertedValue = converter.Convert((TSourceProp1)sourceNewValue, (TSourceProp2)sourceNewValue2);

				if (targetMemberExpression.Member.MemberType == MemberTypes.Property)
				{
					var property = targetMemberExpression.Member as PropertyInfo;
					if (property != null)
					{
						if (property.GetSetMethod() == null)
							throw new Exception($@"BindingSet reflection error: unable to access the setter method on property ""{property.Name}"".");
						if (property.GetGetMethod() == null)
							throw new Exception($@"BindingSet reflection error: unable to access the getter method on property ""{property.Name}"".");

						m_uiThreadActionRunner(() =>
						{
							//bail if there are no targets
							if (m_disposed)
								return;

							try
							{
								global::Android.Runtime.IJavaObject javaObject = target as global::Android.Runtime.IJavaObject;
								if (javaObject != null)
								{
									if (javaObject.Handle == IntPtr.Zero)
										return;
								}

								var currentValue = property.GetValue(target) as IComparable;

								if (currentValue != null)
								{
									if (currentValue.CompareTo(convertedValue) != 0)
									{
										property.SetValue(target, convertedValue);
									}
								}
								else
								{
									property.SetValue(target, convertedValue);
								}
							}
							catch (Exception ex) // some properties are not settable
							{
								Logger.TraceWarning("MVVM Binding Execution Exception: {0}", ex);
							}
						});
					}
				}
			});

			m_updateTargetActions.Add(subscriptionHandler);
			var token = PropertiesEventBus.Subscribe(subscriptionHandler);
			m_updateTargetTokens.Add(token);

			//First update.
			PropertiesEventBus.Publish(new PropertyChangedMessage(m_source, sourceMemberExpression1.Member.Name));
		}
		#endregion
	}
}
