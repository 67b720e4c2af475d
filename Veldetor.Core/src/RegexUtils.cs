/*
 * Turns shell-style wildcards, where * is any run of characters and ? exactly one, into
 * case-insensitive Regex objects and filters strings with lists of them. FromWildcard caches one
 * Regex per wildcard text and anchoring mode in two locked dictionaries that are never pruned, so
 * repeated patterns reuse one instance. IsMatch and Matches split their patterns into includes and
 * exclusions prefixed with - or !, and a value passes when it matches at least one include and no
 * exclusion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veldetor.Core
{
    public static class RegexUtils
    {
        private static readonly Regex MATCH_ZERO_LENGTH_ONLY = new Regex("^$");
        private static readonly Regex MATCH_ALL = new Regex("");
        private static Dictionary<string, Regex> _wildcardCachePartial = new Dictionary<string, Regex>();
        private static Dictionary<string, Regex> _wildcardCachePerLine = new Dictionary<string, Regex>();

        public static bool IsWildcard(string wildcard)
        {
            if (String.IsNullOrWhiteSpace(wildcard))
                return false;

            return wildcard.Contains("*") || wildcard.Contains("?");
        }

        #region Private methods

        private static Regex WildcardFromCache(string wildcard, bool wholeLine)
        {
            Dictionary<string, Regex> cache;

            if (wholeLine)
                cache = _wildcardCachePerLine;
            else
                cache = _wildcardCachePartial;

            lock (cache)
            {
                Regex reg;

                if (cache.TryGetValue(wildcard, out reg))
                    return reg;
            }

            return null;
        }

        private static Regex CacheWildcard(string wildcard, bool wholeLine, Regex reg)
        {
            Dictionary<string, Regex> cache;

            if (wholeLine)
                cache = _wildcardCachePerLine;
            else
                cache = _wildcardCachePartial;

            // Monitor locks are reentrant, so the nested lock taken by WildcardFromCache on the
            // same dictionary does not block; an entry a racing thread stored first wins and is
            // returned in place of reg.
            lock (cache)
            {
                // another thread may have set this entry in the meantime
                Regex reg2 = WildcardFromCache(wildcard, wholeLine);
                if (reg2 != null)
                    return reg2;

                cache.Add(wildcard, reg);
            }

            return reg;
        }

        #endregion


        // "Character masking" 
        private const string MAGIC_STAR = "__STAR__";
        /// <summary>
        /// Regex.Escape leaves letters and underscores alone but escapes * and ?, so the wildcard
        /// characters are swapped for these markers before escaping and for regex syntax after.
        /// </summary>
        private const string MAGIC_QUES = "__QUES__";

        // For mapping wildcard to regex
        private const string REGEX_STAR = ".*";
        private const string REGEX_QUESTION = ".{1}";

        public static Regex FromWildcard(string wildcard, bool wholeLineShouldMatch = true)
        {
            // An empty wildcard matches only the empty string when anchored, and anything
            // otherwise.
            if (String.IsNullOrEmpty(wildcard))
            {
                if (wholeLineShouldMatch)
                    return MATCH_ZERO_LENGTH_ONLY;
                else
                    return MATCH_ALL;
            }

            Regex r = WildcardFromCache(wildcard, wholeLineShouldMatch);
            if (r != null)
                return r;

            // Trace for *.cs: the markers give __STAR__.cs, escaping gives __STAR__\.cs, the
            // marker becomes .*, and anchoring makes ^.*\.cs$.
            string regexPattern = CheckForNegativeSearch(Regex.Escape(wildcard
                .Replace("*", MAGIC_STAR)
                .Replace("?", MAGIC_QUES))
                ).Replace(MAGIC_STAR, REGEX_STAR)
                 .Replace(MAGIC_QUES, REGEX_QUESTION);

            if (wholeLineShouldMatch)
                regexPattern = "^" + regexPattern + "$";

            Regex reg = new Regex(regexPattern, RegexOptions.IgnoreCase);

            return CacheWildcard(wildcard, wholeLineShouldMatch, reg);
        }


        /// <summary>
        /// The prefix check is case-sensitive, so only NOT: in capitals negates. Trace: NOT: foo
        /// bar escapes to NOT:\ foo\ bar, loses the prefix and the leading escaped blanks to become
        /// foo\ bar, and turns into (?!foo\ bar$).*, a lookahead that rejects exactly that text.
        /// </summary>
        private static string CheckForNegativeSearch(string escaped)
        {
            //NOT: foo bar means all strings that are not exactly foo bar (case insensitive)
            if (escaped.StartsWith("NOT:"))
            {
                // Regex.Escape has turned the blanks after the prefix into "\ ".
                string unNegatedSearch = Regex.Replace(escaped.Substring(4), @"^(\\ )+", "");
                escaped = "(?!" + unNegatedSearch + "$).*";
            }

            return escaped;
        }


        public static bool IsMatch(string value, params string[] wildcard)
        {

            var wcs = wildcard.Where(s => !String.IsNullOrWhiteSpace(s));

            // first wildcards that must match
            var exclusions = wcs.Where(s => s.StartsWith("-") || s.StartsWith("!")).ToArray();
            // Except also removes duplicate patterns. With no include patterns nothing can match,
            // so a list made only of exclusions makes every value fail.
            var any_must_be_matched = wcs.Except(exclusions).Select(s => FromWildcard(s, true)).ToArray();
            if (!any_must_be_matched.Any(r => r.IsMatch(value)))
                return false;

            // then wildcards that must NOT be matched
            var must_not_be_matched = exclusions.Select(s => FromWildcard(s.Substring(1), true)).ToArray();
            // The exclusion's first character, - or !, is stripped before conversion; for example
            // a.cs with *.cs and !test* passes, while test.cs does not.
            if (must_not_be_matched.Any(r => r.IsMatch(value)))
                return false;

            return true;
        }

        // Wildcard support for strings. This is case insensitive.
        public static IEnumerable<T> Matches<T>(IEnumerable<T> values, Func<T, string> toString, params string[] wildcard)
        {
            // Because this is an iterator, none of it runs until the result is first enumerated,
            // and the patterns are then converted once per enumeration; the same empty-include
            // rule as IsMatch applies.
            var wcs = wildcard.Where(s => !String.IsNullOrWhiteSpace(s));
            var exclusions = wcs.Where(s => s.StartsWith("-") || s.StartsWith("!")).ToArray();
            var any_must_be_matched = wcs.Except(exclusions).Select(s => FromWildcard(s, true)).ToArray();

            // then wildcards that must NOT be matched
            var must_not_be_matched = exclusions.Select(s => FromWildcard(s.Substring(1), true)).ToArray();

            foreach (var v in values)
            {
                string stringValue = toString(v);

                if (!any_must_be_matched.Any(r => r.IsMatch(stringValue)))
                    continue;

                if (must_not_be_matched.Any(r => r.IsMatch(stringValue)))
                    continue;

                yield return v;
            }
        }

    }
}
