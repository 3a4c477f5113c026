/*
 * Maps keys to values through weak references on top of a ConcurrentDictionary, so stored values
 * can be garbage-collected while their keys remain. Reads resolve each weak reference on the spot
 * and treat a collected target like a missing entry. Purge drops keys whose targets are gone and
 * runs before Add, CopyTo and enumeration. The extension class supplies the IsAlive and GetTarget
 * helpers that these reads use.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZalbeLio.Annotations;

namespace ZalbeLio.Components.Dictionary
{
	public class WeakConcurrentDictionary<TKey, TValue> : IDictionary<TKey, TValue>
		where TValue : class
	{
		private readonly ConcurrentDictionary<TKey, WeakReference<TValue>>
			_internalDictionary = new ConcurrentDictionary<TKey, WeakReference<TValue>>();

		public TValue this[TKey key]
		{
			get
			{
				if (_internalDictionary.TryGetValue(key, out var weakReference))
				{
					if (weakReference.TryGetTarget(out TValue value))
					{
						return value;
					}
				}

				return default(TValue);
			}
			// Stores only a weak reference, so the dictionary does not keep the value alive; an
			// existing key is overwritten.
			set => _internalDictionary[key] = new WeakReference<TValue>(value);
		}

		public ICollection<TKey> Keys => _internalDictionary.Keys;

		public ICollection<TValue> Values => _internalDictionary.Values.Select(a => a.GetTarget())
			.Where(a => a != null).ToList();

		/// <summary>
		/// Counts every stored key, including keys whose target was collected but not yet purged.
		/// </summary>
		public int Count => _internalDictionary.Count;

		public bool IsReadOnly => false;

		public void Add(TKey key, TValue value)
		{
			Purge();

			// Purging first lets a key whose value was collected be added again; a key with a live
			// value makes TryAdd fail and throws.
			if (!_internalDictionary.TryAdd(key, new WeakReference<TValue>(value)))
				throw new InvalidOperationException("Key already existing");
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			_internalDictionary.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			WeakReference<TValue> value;
			if (_internalDictionary.TryGetValue(item.Key, out value))
			{
				// For a class-constrained type, == compares references, so only the same instance
				// matches.
				return value.GetTarget() == item.Value;
			}

			return false;
		}

		public bool ContainsKey(TKey key)
		{
			WeakReference<TValue> value;
			return _internalDictionary.TryGetValue(key, out value) && value.IsAlive();
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			Purge();
			_internalDictionary.Select(a => new KeyValuePair<TKey, TValue>(a.Key, a.Value.GetTarget()))
				.Where(a => a.Value != null).ToList().CopyTo(array, arrayIndex);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			Purge();
			return _internalDictionary.Select(a => new KeyValuePair<TKey, TValue>(a.Key, a.Value.GetTarget()))
				.Where(a => a.Value != null).GetEnumerator();
		}

		public bool Remove(TKey key)
		{
			return _internalDictionary.TryRemove(key, out _);
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			throw new NotSupportedException();
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			value = default(TValue);
			WeakReference<TValue> tValue;
			if (_internalDictionary.TryGetValue(key, out tValue))
			{
				value = tValue.GetTarget();
			}

			// A key whose target was collected reports false with a null value, the same as a
			// missing key.
			return value != null;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			Purge();
			return GetEnumerator();
		}

		public void Purge()
		{
			// ConcurrentDictionary's enumerator tolerates removals, so dead keys are removed
			// during the loop; a target collected after its check stays until the next purge.
			foreach (KeyValuePair<TKey, TValue> dead in _internalDictionary
				.Select(a => new KeyValuePair<TKey, TValue>(a.Key, a.Value.GetTarget()))
				.Where(a => a.Value == null))
			{
				_internalDictionary.TryRemove(dead.Key, out _);
			}
		}
	}

	public static class WeakReferenceExtensions
	{
		public static bool IsAlive<T>([NotNull] this WeakReference<T> weakReference) where T : class
		{
			return weakReference.TryGetTarget(out T _);
		}

		public static T GetTarget<T>([NotNull] this WeakReference<T> weakReference, T defaultValue = null)
			where T : class
		{
			// Returns defaultValue, which is null unless given, once the target has been
			// collected.
			return weakReference.TryGetTarget(out T value) ? value : defaultValue;
		}
	}
}
