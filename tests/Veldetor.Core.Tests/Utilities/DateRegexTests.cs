/*
 * Checks that DateUtils corrects dates, computes ages and converts VBA dates, and that RegexUtils
 * turns wildcards into regexes and matches with inclusion and exclusion patterns. Every case is a
 * direct call to a static helper compared with a fixed expected value, with no shared state.
 */
using System;
using System.Linq;
using Veldetor.Core;
using Xunit;
using M = Veldetor.Core.DateUtils.CorrectionMethod;

namespace Veldetor.Core.Tests.Utilities
{
    public class DateRegexTests
    {
        /// <summary>
        /// The "Corrected" methods leave a date already on the 1st unchanged and otherwise move it
        /// to the next month's or next year's 1st. Day16 moves dates before the 16th back to this
        /// month's 1st and dates from the 16th on to next month's 1st. 2023-10-01 and 2023-01-01
        /// are Sundays and 2023-09-30 is a Saturday, which gives 10-03, 10-02, 01-02 and 09-29 as
        /// results. 2024 is a leap year.
        /// </summary>
        [Theory]
        // 2023-09-16 is a Saturday.
        [InlineData(M.FirstDayNextMonthCorrected, "2023-09-16", "2023-10-01")]
        [InlineData(M.FirstDayNextMonthCorrected, "2023-09-01", "2023-09-01")]
        [InlineData(M.FirstDayNextYearCorrected, "2023-01-01", "2023-01-01")]
        [InlineData(M.FirstDayNextYearCorrected, "2023-01-02", "2024-01-01")]
        [InlineData(M.LastDayCurrentMonth, "2024-02-10", "2024-02-29")]
        [InlineData(M.Day16, "2023-09-15", "2023-09-01")]
        [InlineData(M.Day16, "2023-09-16", "2023-10-01")]
        [InlineData(M.Day6, "2023-09-06", "2023-10-01")]
        [InlineData(M.FirstTuesdayNextMonth, "2023-09-16", "2023-10-03")]
        [InlineData(M.LastDayPreviousYear, "2023-09-16", "2022-12-31")]
        [InlineData(M.NextDay, "2023-12-31", "2024-01-01")]
        [InlineData(M.FirstWorkDayNextMonth, "2023-09-16", "2023-10-02")]
        [InlineData(M.LastWorkDayCurrentMonth, "2023-09-16", "2023-09-29")]
        [InlineData(M.LastWorkDayPreviousMonth, "2023-10-16", "2023-09-29")]
        [InlineData(M.FirstWorkDayCurrentYear, "2023-09-16", "2023-01-02")]
        public void DateUtils_CorrectsDates(M method, string date, string expected)
        {
            Assert.Equal(DateTime.Parse(expected), DateUtils.CorrectDate(DateTime.Parse(date), method));
        }

        [Fact]
        public void DateUtils_AgesAndErrors()
        {
            var birth = new DateTime(1980, 5, 20);
            // The birthday itself counts; one day before the 43rd birthday still gives 42.
            Assert.Equal(42, DateUtils.AgeInYears(birth, new DateTime(2023, 5, 19)));
            Assert.Equal(43, DateUtils.AgeInYears(birth, new DateTime(2023, 5, 20)));
            // Months follow the same rule: 11 the day before the first birthday, 12 on the day.
            Assert.Equal(11, DateUtils.AgeInMonths(birth, new DateTime(1981, 5, 19)));
            Assert.Equal(12, DateUtils.AgeInMonths(birth, new DateTime(1981, 5, 20)));
            // OLE Automation day 0 is 1899-12-30, so day 2 is 1900-01-01.
            Assert.Equal(new DateTime(1900, 1, 1), DateUtils.FromVbaDate(2));
            // An undefined enum value throws instead of returning a date.
            Assert.Throws<InvalidOperationException>(() => DateUtils.CorrectDate(birth, (M)99));
        }

        [Fact]
        public void RegexUtils_MatchesWildcardsWithExclusions()
        {
            Assert.True(RegexUtils.IsWildcard("a*.txt"));
            Assert.False(RegexUtils.IsWildcard("a.txt"));
            // Matching ignores case.
            Assert.Matches(RegexUtils.FromWildcard("a*.txt"), "ABC.TXT");
            // The regex is anchored by default, so a trailing ".bak" fails the match.
            Assert.DoesNotMatch(RegexUtils.FromWildcard("a*.txt"), "abc.txt.bak");
            // Passing false drops the anchoring, so text before and after the pattern is allowed.
            Assert.Matches(RegexUtils.FromWildcard("a*.txt", false), "xabc.txt.bak");
            // '?' needs exactly one character, so "fo" is too short.
            Assert.DoesNotMatch(RegexUtils.FromWildcard("f?o"), "fo");
            // An empty wildcard matches only the empty string.
            Assert.Matches(RegexUtils.FromWildcard(""), "");
            Assert.DoesNotMatch(RegexUtils.FromWildcard(""), "x");

            // "NOT:" negates a whole-string match, so "food" passes because it is not exactly
            // "foo".
            Assert.False(RegexUtils.IsMatch("foo", "NOT:foo"));
            Assert.True(RegexUtils.IsMatch("food", "NOT:foo"));
            // Space after "NOT:" is ignored and the comparison ignores case.
            Assert.False(RegexUtils.IsMatch("Foo Bar", "NOT: foo bar"));
            Assert.True(RegexUtils.IsMatch("foo", "NOT: foo bar"));

            // Extra patterns starting with '-' or '!' exclude names; the name must match an
            // inclusion and no exclusion.
            Assert.True(RegexUtils.IsMatch("report.doc", "*.doc", "-draft*"));
            Assert.False(RegexUtils.IsMatch("draft.doc", "*.doc", "-draft*"));
            Assert.False(RegexUtils.IsMatch("draft.doc", "*.doc", "!d*"));
            // Neither the exclusion nor the blank pattern includes "x.doc", so the result is
            // false.
            Assert.False(RegexUtils.IsMatch("x.doc", "-draft*", " "));

            var names = new[] { "alpha.cs", "beta.cs", "beta.txt", "gamma.cs" };
            // The selector supplies the string tested for each item, and the order of the input is
            // kept.
            Assert.Equal(new[] { "alpha.cs", "gamma.cs" }, RegexUtils.Matches(names, s => s, "*.cs", "!b*").ToArray());
        }
    }
}
