/*
 * Polls a value getter and reports whether the result differs from the value seen at the previous
 * check. The first comparison is against the value read at construction.
 */
using System;
namespace Assets.game.scenes.helpers {
    class PropertyTracker<T> {
        private readonly Func<T> m_func;
        private T m_value;

        public PropertyTracker(Func<T> func) {
            m_func = func;
            m_value = m_func();
        }

        public bool Changed() {
            T newValue = m_func();
            // The stored value is replaced on every call, so each change is reported once.
            bool changed = !AreEquals(ref newValue, ref m_value);
            m_value = newValue;
            return changed;
        }

        private static bool AreEquals(ref T a, ref T b)
        {
            // Two nulls count as equal.
            return a == null ? b == null : a.Equals(b);
        }
    }
}
