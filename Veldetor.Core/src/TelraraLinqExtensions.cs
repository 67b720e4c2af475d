using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldetor.Core {
    public static class TelraraLinqExtensions {

        #region .Net Framework 3 complement

        /// <summary>
        /// True if there are elements and all pass the predicate, False if no elements or any fail predicate.
        /// </summary>
        public static bool ExistsAndAll<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) {
            if(source == null)
                throw new ArgumentNullException("source");

            if(predicate == null)
                throw new ArgumentNullException("predicate");

            // The flag is set only after an item passes. An empty source therefore gives false,
            // unlike Enumerable.All. Enumeration stops at the first failure.
            bool existsAndAll = false;
            foreach(TSource item in source) {
                if(!predicate(item))
                    return false;

                existsAndAll = true;
            }

            return existsAndAll;
        }

        public static IEnumerable<TSource> NotNull<TSource>(this IEnumerable<TSource> source) {
            // Evaluation is deferred. For non-nullable value types nothing is ever removed.
            return source.Where(item => item != null);
        }
        #endregion

    }
}
