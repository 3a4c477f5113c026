namespace ZalbeLio.Manager
{
	using System;
	using ZalbeLio.Helpers;

	/// <summary>
	/// Base class of the managers; T is the manager itself.
	/// </summary>
	public abstract class BaseManager<T>
	{
		protected void RunInSynchronizationContext(Action action)
		{
			action.RunInSynchronizationContext();
		}
	}
}
