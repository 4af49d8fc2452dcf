/*
 * Keeps a static list of order-flow pattern classes, found by reflection in the executing
 * assembly, and builds one instance of each listed class for a given engine. RegisterAllPatterns
 * fills the list, skipping types already present and logging each addition. UnregisterAllPatterns
 * empties it, with one log entry per type. CreateAllRegisteredPatterns then replaces a caller's
 * collection with fresh instances, so registration has to run first or that collection ends up
 * empty.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns {
  internal static class PatternFactory {

    /// <summary>
    /// Shared by every method here and created in the static constructor, so it is never null.
    /// </summary>
    private static List<Type> registeredPatterns;

    public static List<Type> RegisteredPatterns {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return registeredPatterns; }
    }

    #region Public Methods
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RegisterAllPatterns() {
      RegisterAllTypesOf(
        GetString(25158), typeof(IOrderFlowPattern),

        t => {
          // The Contains check keeps the list free of duplicates when registration runs more than
          // once.
          if (!registeredPatterns.Contains(t)) {
            EVDELIX.Common.Logger.Instance.Log(typeof(PatternFactory).Name, string.Format(GetString(257496), GetPatternTypeName(t)));
            registeredPatterns.Add(t);
          }
        }
        
      );
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UnregisterAllPatterns() {
      // Walks backward so each removal leaves the entries not yet visited at their indexes.
      for (int a = registeredPatterns.Count - 1; a >= 0; a--) {
        EVDELIX.Common.Logger.Instance.Log(typeof(PatternFactory).Name, string.Format(GetString(25218), GetPatternTypeName(registeredPatterns[a])));
        registeredPatterns.Remove(registeredPatterns[a]);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CreateAllRegisteredPatterns(ICollection<IOrderFlowPattern> patterns, object engine) {
      // With either argument null it returns before Clear, leaving the caller's collection
      // untouched.
      if (patterns == null || engine == null)
        return;

      patterns.Clear();
      foreach (Type type in RegisteredPatterns) {
        patterns.Add(CreatePattern(type, engine));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IOrderFlowPattern CreatePattern(Type patternClassType, object engine) {
      // Each pattern class needs a public constructor taking one parameter that accepts the
      // engine, or Activator throws.
      return (IOrderFlowPattern) Activator.CreateInstance(patternClassType, new object[] { engine });
    }
    #endregion Public Methods

    #region Private Methods
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RegisterAllTypesOf(string namespaceName, Type interfaceType, Action<Type> registerMethod) {
      if (string.IsNullOrEmpty(namespaceName) || interfaceType == null || registerMethod == null)
        return;

      // StartsWith also matches nested namespaces, and IsClass drops interfaces that implement the
      // pattern interface.
      System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
      .Where(t => t.Namespace != null && t.Namespace.StartsWith(namespaceName) && t.IsClass && interfaceType.IsAssignableFrom(t))
      .ToList().ForEach(t => registerMethod(t));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetPatternTypeName(Type classType) {
      if (classType == null) {
        return GetString(25296);
      }

      // Uses the looked-up value when it is a string, otherwise falls back to the class's simple
      // name.
      return EVDELIX.Common.Binding.GetProperty(classType, GetString(25312)) as string ?? classType.Name;
    }

    private static string GetString(int id) {
      return "";
    }
    #endregion Private Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    static PatternFactory() {
      registeredPatterns = new List<Type>();
    }
  }
}
