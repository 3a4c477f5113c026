// Stand-in for Behavior<T> of the Microsoft.Xaml.Behaviors package, which is not served here. It
// holds only what ZalbeLio uses: AssociatedObject, OnAttached, OnDetaching, and Attach and Detach
// that call them. WPF does not run on this machine; this lets UserSelectionChangedBehavior build.
namespace Microsoft.Xaml.Behaviors
{
	using System.Windows;

	/// <summary>
	/// A behavior attached to one object of type T.
	/// </summary>
	public abstract class Behavior<T> : DependencyObject where T : DependencyObject
	{
		protected T AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			AssociatedObject = (T)dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			OnDetaching();
			AssociatedObject = null;
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}
	}
}
