using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZalbeLio.Components.WeakObjectIDGenerator;
using ZalbeLio.Helpers;

namespace ZalbeLio.Extensions {
  /// <summary>
  /// Registrations are kept in a static table keyed by property, object id and calling file and
  /// line, so repeating the same call from the same line adds no second handler.
  /// </summary>
  public static class NotifyPropertyChangedExtensions {
    private static readonly Dictionary<string, EventHandler<PropertyChangedEventArgs>> RegisteredActions = new Dictionary<string, EventHandler<PropertyChangedEventArgs>>();

    private static readonly WeakObjectIDGenerator IdGenerator = new WeakObjectIDGenerator();

    /// <summary>Reregister an property updater for a property, and get back a unique key that you can use to unregister (optionally)
    /// Use: string id = myclass.RegisterPropertyUpdater("propertyName", () => { your code });
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string RegisterPropertyUpdater(this INotifyPropertyChanged changedClass, string property, Action action) {
      if (changedClass == null || string.IsNullOrEmpty(property) || action == null) return string.Empty;

      //Gets the caller file and line number.
      var frame = new StackFrame(1, true);

      //Get the unique id now so that we can store it for future reference.
      var id = IdGenerator.GetId(changedClass, out var foundObj);
      // The "@" separator is what UnRegisterPropertyUpdater splits on to get the property name
      // back; a property name that contains "@" can therefore never be unregistered.
      var indexKey = $"{property}@{id}_{frame.GetFileName()}{frame.GetFileLineNumber()}";

      lock (RegisteredActions) {
        // Returns the existing key without adding, so a second call from the same call site is
        // harmless.
        if (RegisteredActions.ContainsKey(indexKey)) return indexKey;

        //Do some encapsulation so that it doesn't reference the changedClass.
        EventHandler<PropertyChangedEventArgs> closureAction = (s, p) => action.RunInSynchronizationContext();

        RegisteredActions.Add(indexKey, closureAction);

        // The weak event manager holds the handler weakly; the table entry is what keeps the
        // closure alive until unregistered.
        PropertyChangedEventManager.AddHandler(changedClass, closureAction, property);
      }

      return indexKey;
    }

    public static void UnRegisterPropertyUpdater(this INotifyPropertyChanged changedClass, string indexKey) {
      if (string.IsNullOrEmpty(indexKey)) return;

      lock (RegisteredActions) {
        if (!RegisteredActions.ContainsKey(indexKey)) return;

        // Only the stored delegate instance can be removed, which is why the handler is looked up
        // rather than rebuilt.
        var propertyChangedHandler = RegisteredActions[indexKey];
        var indexKeyParts = indexKey.Split('@');
        // Keys with no "@" or more than one leave both the handler and the table entry in place.
        if (indexKeyParts.Length != 2) return;

        PropertyChangedEventManager.RemoveHandler(changedClass, propertyChangedHandler, indexKeyParts[0]);
        // Removing the entry drops the last strong reference to the closure and its captured
        // action.
        RegisteredActions.Remove(indexKey); //Remove this item so that it doesn't keep the item alive.
      }
    }

    /// <summary>Reregister an property updater for several properties.
    /// Use: myclass.RegisterPropertyUpdater(new[] { "propertyName" }, () => { your code });
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RegisterPropertyUpdater(this INotifyPropertyChanged changedClass, string[] properties, Action action) {
      if (changedClass == null || properties.IsNullOrEmpty() || action == null) return;

      //Gets the caller file and line number.
      var frame = new StackFrame(1, true);

      //Get the unique id now so that we can store it for future reference.
      var id = IdGenerator.GetId(changedClass, out var foundObj);
      // This key has no "@", so keys from the array overload cannot be unregistered through
      // UnRegisterPropertyUpdater.
      var indexKey = $"{id}_{string.Join("_", properties).ToLower()}_{frame.GetFileName()}{frame.GetFileLineNumber()}";

      lock (RegisteredActions) {
        if (RegisteredActions.ContainsKey(indexKey)) return;

        //Do some encapsulation so that it doesn't reference the changedClass.
        EventHandler<PropertyChangedEventArgs> closureAction = (s, p) => action.RunInSynchronizationContext();

        RegisteredActions.Add(indexKey, closureAction);

        // One shared closure is attached per property, so a change to any listed property runs the
        // same action.
        foreach (var p in properties) PropertyChangedEventManager.AddHandler(changedClass, closureAction, p);
      }
    }
  }
}
