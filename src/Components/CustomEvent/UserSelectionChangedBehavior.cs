/*
 * Re-raises each SelectionChanged of an attached WPF Selector as a bubbling UserSelectionChanged
 * routed event whose args say whether user input caused it. Preview key and left-button handlers
 * set a flag before the selector reacts to the input. Release handlers also queue a dispatcher
 * callback that clears the flag afterwards, and OnSelectionChanged reads the flag at the moment of
 * the change.
 */
namespace ZalbeLio.Components.CustomEvent
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using Microsoft.Xaml.Behaviors;

	/// <summary>
	/// Marks a selection change as user-made when it comes from a mouse or key press or release on
	/// the selector.
	/// </summary>
	public class UserSelectionChangedBehavior : Behavior<Selector>
	{
		/// <summary>
		/// The Add and Remove handler methods follow the attached-event pattern so XAML can
		/// subscribe on a Selector. They cast their target, so any other element type throws
		/// InvalidCastException.
		/// </summary>
		public static readonly RoutedEvent UserSelectionChangedEvent =
			EventManager.RegisterRoutedEvent("UserSelectionChanged", RoutingStrategy.Bubble,
				typeof(UserSelectionChangedEventHandler), typeof(Selector));

		/// <summary>
		/// Set on button or key press and release, and cleared once a release has been handled, so a
		/// change raised after that counts as code-made.
		/// </summary>
		private bool m_expectingSelectionChanged;

		public static void AddUserSelectionChangedHandler(DependencyObject d, UserSelectionChangedEventHandler handler)
		{
			((Selector)d).AddHandler(UserSelectionChangedEvent, handler);
		}

		public static void RemoveUserSelectionChangedHandler(DependencyObject d, UserSelectionChangedEventHandler handler)
		{
			((Selector)d).RemoveHandler(UserSelectionChangedEvent, handler);
		}

		private void RaiseUserSelectionChangedEvent(UserSelectionChangedEventArgs args)
		{
			AssociatedObject.RaiseEvent(args);
		}

		protected override void OnAttached()
		{
			AssociatedObject.PreviewKeyDown += OnKeyDown;
			AssociatedObject.PreviewKeyUp += OnKeyUp;
			AssociatedObject.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
			AssociatedObject.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
			AssociatedObject.SelectionChanged += OnSelectionChanged;
			base.OnAttached();
		}

		protected override void OnDetaching()
		{
			AssociatedObject.PreviewKeyDown -= OnKeyDown;
			AssociatedObject.PreviewKeyUp -= OnKeyUp;
			AssociatedObject.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
			AssociatedObject.PreviewMouseLeftButtonUp -= OnMouseLeftButtonUp;
			AssociatedObject.SelectionChanged -= OnSelectionChanged;
			base.OnDetaching();
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			m_expectingSelectionChanged = true;
			// BeginInvoke defers the reset until the current input has been processed. A change
			// made while this release is handled still sees true, and a later change made by code
			// sees false.
			Dispatcher.BeginInvoke(new Action(() => m_expectingSelectionChanged = false));
		}


		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Press handlers set the flag without a reset, so it stays true until the next release
			// has been processed.
			m_expectingSelectionChanged = true;
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			m_expectingSelectionChanged = true;
			Dispatcher.BeginInvoke(new Action(() => m_expectingSelectionChanged = false));
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			m_expectingSelectionChanged = true;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			RaiseUserSelectionChangedEvent(new UserSelectionChangedEventArgs(UserSelectionChangedEvent, e,
				m_expectingSelectionChanged));
		}
	}
}
