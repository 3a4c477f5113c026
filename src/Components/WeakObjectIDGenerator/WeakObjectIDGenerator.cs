namespace ZalbeLio.Components.WeakObjectIDGenerator
{
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Gives each object an id that stays the same while the object lives, without keeping the
	/// object alive.
	/// </summary>
	public class WeakObjectIDGenerator
	{
		private readonly ConditionalWeakTable<object, object> _ids = new ConditionalWeakTable<object, object>();
		private long _lastId;

		/// <summary>
		/// foundObj is true when the object had an id already.
		/// </summary>
		public long GetId(object obj, out bool foundObj)
		{
			lock (_ids)
			{
				foundObj = _ids.TryGetValue(obj, out var id);
				if (!foundObj)
				{
					id = ++_lastId;
					_ids.Add(obj, id);
				}
				return (long)id;
			}
		}
	}
}
