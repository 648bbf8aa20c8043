/*
 * Pairs a value with a resource key and displays it by the localized text of that key. LocText
 * looks that text up through reflection on the Strings class on every read, without caching.
 * Comparison, ToString and the implicit string conversion all use the same text, so sorting
 * follows the displayed language.
 */
using Raylib.Multidrop.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Raylib.Multidrop.ViewModels
{
    class LocItem<T> : IComparer, IComparable
    {
        private string _locKey;

        public T Content { get; set; }


        public string LocText
        {
            get
            {
                return GetLocTextFromKey(_locKey);
            }

            private set
            {
            }
        }

        public LocItem(string locKey, T content)
        {
            Content = content;
            _locKey = locKey;
        }

        /// <summary>
        /// Only a static non-public property named exactly like the key is found. With no match,
        /// the key itself is returned, so a key "Foo" without a resource shows as "Foo".
        /// </summary>
        public static string GetLocTextFromKey(string LocKey)
        {
            Type locType = typeof(Strings);
            var pInfo = locType.GetProperty(LocKey, BindingFlags.Static | BindingFlags.NonPublic);
            if (pInfo != null)
                return (string)pInfo.GetValue(null);

            return LocKey;
        }

        #region IComparer
        /// <summary>
        /// Returns 0 unless both arguments are LocItem&lt;T&gt; for this T, so any other pair
        /// compares as equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is LocItem<T> && y is LocItem<T>)
            {
                return (x as LocItem<T>).LocText.CompareTo((y as LocItem<T>).LocText);
            }

            return 0;
        }
        #endregion

        #region IComparable
        public int CompareTo(object obj)
        {
            return this.Compare(this, obj);
        }
        #endregion

        public override string ToString()
        {
            return this.LocText;
        }

        /// <summary>
        /// Implicitly casting a LocItem instance to its string representation
        /// </summary>
        /// <param name="i"></param>
        public static implicit operator string(LocItem<T> i)
        {
            return i.ToString();
        }
    }
}
