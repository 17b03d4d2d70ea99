/*
 * Collects static helpers for the WPF client: running work off the UI thread, delaying or
 * repeating calls through a DispatcherTimer, walking the visual tree, filtering one sequence by
 * another's keys, and copying object graphs by reflection. The three timer helpers share
 * InvokeEvery, which keeps ticking until its function returns true. DeepClone keeps a table of
 * copies keyed by identity, so shared references and cycles in the source stay shared in the copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace OrderProcess.Helpers
{
    public static class Extenssions
    {
        /// <summary>
        /// Runs work on a background thread; completed runs afterwards on the calling (UI) thread.
        /// </summary>
        public static void AsyncMethodExecuter(Action<DoWorkEventArgs> work, Action<RunWorkerCompletedEventArgs> completed)
        {
            var worker = new BackgroundWorker();
            // An exception in work is not thrown; it arrives in the completed handler's Error.
            worker.DoWork += (s, e) => work(e);
            worker.RunWorkerCompleted += (s, e) => completed(e);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the action once, on the dispatcher of the calling thread, after the given seconds.
        /// </summary>
        public static void InvokeAfterSec(this double seconds, Action action)
        {
            InvokeEvery(TimeSpan.FromSeconds(seconds), () => { action(); return true; });
        }

        public static void InvokeAfterMilSec(int milliseconds, Action action)
        {
            // Dividing by 1000.0 keeps the fraction, e.g. 1500 milliseconds becomes 1.5 seconds.
            InvokeAfterSec(milliseconds / 1000.0, action);
        }

        /// <summary>
        /// Calls the function every given seconds until it returns true.
        /// </summary>
        public static void InvokeAfterEachSec(int seconds, Func<bool> function)
        {
            InvokeEvery(TimeSpan.FromSeconds(seconds), function);
        }

        static void InvokeEvery(TimeSpan interval, Func<bool> function)
        {
            // The timer uses the calling thread's Dispatcher. The first call comes only after one
            // interval, and every call runs on that thread.
            var timer = new DispatcherTimer { Interval = interval };
            timer.Tick += (s, e) =>
            {
                if (function())
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }

        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject element)
        {
            // Walks depth-first: each child is followed by all of its own descendants before its
            // next sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (var descendant in child.GetVisualDescendants())
                {
                    yield return descendant;
                }
            }
        }

        public static IEnumerable<DependencyObject> GetVisualAncestors(this DependencyObject element)
        {
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                yield return parent;
            }
        }

        public static void ClearSelection(this DataGrid grid)
        {
            grid.UnselectAll();
        }

        /// <summary>
        /// The items of first whose key is not the key of any item of second.
        /// </summary>
        public static IEnumerable<T> ExceptBy<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> key)
        {
            // The keys of second are gathered once, at the call. first is filtered lazily, and its
            // duplicates are kept.
            var keys = new HashSet<TKey>(second.Select(key));
            return first.Where(item => !keys.Contains(key(item)));
        }

        /// <summary>
        /// A copy of the object and of every object it refers to; event handlers are not copied.
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            return (T)Copy(source, new Dictionary<object, object>(new ReferenceComparer()));
        }

        static object Copy(object source, Dictionary<object, object> copies)
        {
            // Value types are returned as they are, so reference fields inside a struct still
            // point at the source's objects.
            if (source == null || source is string || source.GetType().IsValueType)
            {
                return source;
            }

            // Delegate fields, event handlers included, come out null.
            if (source is Delegate)
            {
                return null;
            }

            object copy;
            // An object met again gets its existing copy, which preserves shared references and
            // cycles.
            if (copies.TryGetValue(source, out copy))
            {
                return copy;
            }

            var type = source.GetType();
            if (type.IsArray)
            {
                var array = (Array)((Array)source).Clone();
                copies[source] = array;
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Copy(array.GetValue(i), copies), i);
                }
                return array;
            }

            copy = FormatterServices.GetUninitializedObject(type);
            // The copy is registered before its fields are copied, so a field leading back to this
            // object finds the copy.
            copies[source] = copy;
            // DeclaredOnly returns one type's own fields, so walking the base types also reaches
            // private base fields. One example is Notifier's event field, which becomes null.
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, Copy(field.GetValue(source), copies));
                }
            }
            return copy;
        }

        class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                // An identity hash that matches ReferenceEquals, so an overridden Equals or
                // GetHashCode never merges distinct objects.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
