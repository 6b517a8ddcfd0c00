/*
 * Extension methods that get a UI Automation control pattern from an element by naming the
 * pattern's type instead of passing an AutomationPattern identifier. The identifier is read by
 * reflection from the type's public static "Pattern" field. It is cached per type in a nested
 * generic static class, so the reflection runs once for each T.
 */
using System;
using System.Reflection;
using System.Windows.Automation;

namespace DialogHandler.UIAutomation
{
    public static class AutomationElementExt
    {
        public static T GetCurrentPatternAs<T>(this AutomationElement source)
            where T : BasePattern
        {
            return (T)source.GetCurrentPattern(AutomationPatternOf<T>.Value);
        }

        public static bool TryGetCurrentPatternAs<T>(this AutomationElement source, out T value)
            where T : BasePattern
        {
            object result;
            if (source.TryGetCurrentPattern(AutomationPatternOf<T>.Value, out result))
            {
                value = (T)result;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Returns null when the element does not support the pattern, instead of reporting that
        /// through a bool.
        /// </summary>
        public static T TryGetCurrentPatternAs<T>(this AutomationElement source)
            where T : BasePattern
        {
            T value;
            source.TryGetCurrentPatternAs<T>(out value);
            return value;
        }

        public static AutomationPattern GetAutomationPatternFromType(Type type)
        {
            var bf = BindingFlags.Public | BindingFlags.Static;
            var patternField = type.GetField("Pattern", bf);
            // Throws when the type has no public static Pattern field. Because this runs from a
            // static field initializer, callers see it wrapped in a TypeInitializationException.
            if (patternField == null)
            {
                throw new Exception("パターンが見つかりません。");
            }
            return (AutomationPattern)patternField.GetValue(null);
        }

        /// <summary>
        /// Each closed generic type gets its own Value, set on first use.
        /// </summary>
        static class AutomationPatternOf<T>
        {
            public static readonly AutomationPattern Value = GetAutomationPatternFromType(typeof(T));
        }
    }
}
