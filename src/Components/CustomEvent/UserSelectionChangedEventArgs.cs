namespace ZalbeLio.Components.CustomEvent
{
	using System.Collections;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Carries the removed and added items of a SelectionChanged event plus whether user input
	/// caused it.
	/// </summary>
	public class UserSelectionChangedEventArgs : RoutedEventArgs
	{
		public UserSelectionChangedEventArgs(RoutedEvent id, SelectionChangedEventArgs args, bool changedByUser) : base(id)
		{
			// True when a mouse or key press or release on the selector came just before the change.
			SelectionChangedByUser = changedByUser;
			RemovedItems = args.RemovedItems;
			AddedItems = args.AddedItems;
		}

		public bool SelectionChangedByUser { get; set; }
		public IList RemovedItems { get; set; }
		public IList AddedItems { get; set; }
	}

	public delegate void UserSelectionChangedEventHandler(object sender, UserSelectionChangedEventArgs e);
}
