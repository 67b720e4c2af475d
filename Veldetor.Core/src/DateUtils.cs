/*
 * Maps a date to a related calendar date chosen by a CorrectionMethod, such as the first or last
 * day of its month or year, and computes ages and converts OLE Automation dates. The work-day
 * cases first get the plain calendar date through a recursive CorrectDate call, then shift it off
 * a weekend with CorrectToFirstWorkDay or CorrectToLastWorkDay. Most cases rebuild the date from
 * year, month and day, which drops the time of day. The None case and the day-one early returns
 * hand back the input with its time intact.
 */
using System;

namespace Veldetor.Core
{
    /// <summary>
    /// Helpers for dealing with dates
    /// </summary>
    public static class DateUtils
    {
        /// <summary>
        /// Each member has an explicit integer value; an integer cast to this type with no matching
        /// member falls through to the throw at the end of CorrectDate.
        /// </summary>
        public enum CorrectionMethod
        {
            FirstDayNextMonthCorrected = 0
            , FirstDayNextMonth = 1
            , FirstDayCurrentMonth = 2
            , LastDayCurrentMonth = 3
            , FirstDayCurrentYear = 4
            , LastDayCurrentYear = 5
            , None = 6
            , Day16 = 7
            , Day6 = 8
            , FirstTuesdayNextMonth = 9
            , FirstDayNextYear = 10
            , FirstDayNextYearCorrected = 11
            , NextDay = 12
            , LastDayPreviousMonth = 13
            , LastDayPreviousYear = 14

            , FirstWorkDayCurrentMonth = 15
            , FirstWorkDayCurrentYear = 16
            , LastWorkDayCurrentMonth = 17
            , LastWorkDayCurrentYear = 18
            , FirstWorkDayNextMonth = 19
            , FirstWorkDayNextYear = 20
            , LastWorkDayPreviousMonth = 21
            , LastWorkDayPreviousYear = 22

            , CurrentComputerDate = 23
        }

        public static DateTime CorrectDate(DateTime dt, CorrectionMethod method) {
            switch(method) {
                case CorrectionMethod.FirstDayNextMonthCorrected:
                    // A date already on day 1 is returned as given, time included. Any other day
                    // moves to day 1 of the next month at midnight, so day 15 of one month gives
                    // day 1 of the following one.
                    if(dt.Day == 1) return dt;

                    DateTime firstDayCurrentMonthCorrected = new DateTime(dt.Year, dt.Month, 1);
                    return firstDayCurrentMonthCorrected.AddMonths(1);

                case CorrectionMethod.FirstDayNextYearCorrected:
                    if(dt.Day == 1 && dt.Month == 1) return dt;

                    DateTime firstDayCurrentYearCorrected = new DateTime(dt.Year, 1, 1);
                    // Same rule for years: only January 1 is returned as given, and any other day
                    // gives January 1 of the next year.
                    return firstDayCurrentYearCorrected.AddYears(1);

                case CorrectionMethod.NextDay:
                    // Rebuilding from the parts strips the time first, so 23:30 on one day becomes
                    // midnight of the next day.
                    DateTime currentDate = new DateTime(dt.Year, dt.Month, dt.Day);
                    return currentDate.AddDays(1);

                case CorrectionMethod.FirstDayNextMonth:
                    // Unlike the corrected variant, a date on day 1 also moves forward a whole
                    // month.
                    DateTime firstDayCurrentMonth = new DateTime(dt.Year, dt.Month, 1);
                    return firstDayCurrentMonth.AddMonths(1);

                case CorrectionMethod.FirstDayCurrentMonth:
                    // Day 1 is returned with its time; any other day gives day 1 at midnight.
                    if(dt.Day == 1) return dt;

                    return (new DateTime(dt.Year, dt.Month, 1));

                case CorrectionMethod.LastDayCurrentMonth:
                    // Going to day 1, forward one month and back one day yields the 28th, 29th,
                    // 30th or 31st as the month requires; February in a leap year gives the 29th.
                    DateTime lastDayCurrentMonth = new DateTime(dt.Year, dt.Month, 1);
                    lastDayCurrentMonth = lastDayCurrentMonth.AddMonths(1);
                    return lastDayCurrentMonth.AddDays(-1);

                case CorrectionMethod.FirstDayCurrentYear:
                    return (new DateTime(dt.Year, 1, 1));

                case CorrectionMethod.FirstDayNextYear:
                    DateTime firstDayNextYear = new DateTime(dt.Year, 1, 1);
                    return firstDayNextYear.AddYears(1);

                case CorrectionMethod.LastDayCurrentYear:
                    return (new DateTime(dt.Year, 12, 31));

                case CorrectionMethod.None:
                    return dt;

                case CorrectionMethod.Day16:
                    // Days 16 to the month's end go to the next month's first day. Days 1 to 15 go
                    // back to the current month's first day, and day 1 keeps its time through
                    // FirstDayCurrentMonth.
                    if(dt.Day >= 16) {
                        goto case CorrectionMethod.FirstDayNextMonth;
                    } else {
                        goto case CorrectionMethod.FirstDayCurrentMonth;
                    } // if

                case CorrectionMethod.Day6:
                    // Same split at day 6: days 6 onward go to the next month's first day, and
                    // days 1 to 5 go to the current month's first day.
                    if(dt.Day >= 6) {
                        goto case CorrectionMethod.FirstDayNextMonth;
                    } else {
                        goto case CorrectionMethod.FirstDayCurrentMonth;
                    } // if

                case CorrectionMethod.FirstTuesdayNextMonth:
                    // Starts at day 1 of the next month and steps one day at a time, so the loop
                    // runs at most six times; a month starting on Tuesday returns its first day.
                    DateTime firstDayCurrentMonthForTuesday = new DateTime(dt.Year, dt.Month, 1);
                    DateTime firstDayNextMonth = firstDayCurrentMonthForTuesday.AddMonths(1);
                    // find the first tuesday
                    while(firstDayNextMonth.DayOfWeek != DayOfWeek.Tuesday) {
                        firstDayNextMonth = firstDayNextMonth.AddDays(1);
                    } // while

                    return firstDayNextMonth;

                case CorrectionMethod.LastDayPreviousMonth:
                    DateTime firstDay = new DateTime(dt.Year, dt.Month, 1);
                    // One day before day 1 is the previous month's last day, which crosses into
                    // December of the previous year for January inputs.
                    return firstDay.AddDays(-1);

                case CorrectionMethod.LastDayPreviousYear:
                    DateTime firstDayCurrentYear = new DateTime(dt.Year, 1, 1);
                    return firstDayCurrentYear.AddDays(-1);

                case CorrectionMethod.FirstWorkDayCurrentMonth:
                    // If the month begins on a Saturday, the first-day step gives that Saturday
                    // and the shift moves it two days to Monday.
                    return CorrectToFirstWorkDay(CorrectDate(dt, CorrectionMethod.FirstDayCurrentMonth));

                case CorrectionMethod.FirstWorkDayCurrentYear:
                    return CorrectToFirstWorkDay(CorrectDate(dt, CorrectionMethod.FirstDayCurrentYear));

                case CorrectionMethod.FirstWorkDayNextMonth:
                    return CorrectToFirstWorkDay(CorrectDate(dt, CorrectionMethod.FirstDayNextMonth));

                case CorrectionMethod.FirstWorkDayNextYear:
                    return CorrectToFirstWorkDay(CorrectDate(dt, CorrectionMethod.FirstDayNextYear));

                case CorrectionMethod.LastWorkDayCurrentMonth:
                    // Last-day cases shift backwards instead, so a month ending on a Sunday yields
                    // the Friday two days earlier.
                    return CorrectToLastWorkDay(CorrectDate(dt, CorrectionMethod.LastDayCurrentMonth));

                case CorrectionMethod.LastWorkDayCurrentYear:
                    return CorrectToLastWorkDay(CorrectDate(dt, CorrectionMethod.LastDayCurrentYear));

                case CorrectionMethod.LastWorkDayPreviousMonth:
                    return CorrectToLastWorkDay(CorrectDate(dt, CorrectionMethod.LastDayPreviousMonth));

                case CorrectionMethod.LastWorkDayPreviousYear:
                    return CorrectToLastWorkDay(CorrectDate(dt, CorrectionMethod.LastDayPreviousYear));

                case CorrectionMethod.CurrentComputerDate:
                    // Ignores dt entirely and returns the local date of today at midnight.
                    return DateTime.Today;
            }

            // Reached only for values without a case, since every case either returns or jumps to
            // another case.
            throw new InvalidOperationException("Unknown method");
        }

        /// <summary>
        /// Only Saturday and Sunday count as non-work days, and both move back to the preceding
        /// Friday; other days, holidays included, are returned unchanged.
        /// </summary>
        private static DateTime CorrectToLastWorkDay(DateTime date)
        {
            if(date.DayOfWeek == DayOfWeek.Sunday)
            {
                return date.AddDays(-2);
            }

            if(date.DayOfWeek == DayOfWeek.Saturday)
            {
                return date.AddDays(-1);
            }

            return date;
        }

        /// <summary>
        /// Mirror of CorrectToLastWorkDay: Saturday moves forward two days and Sunday one, both
        /// landing on Monday.
        /// </summary>
        private static DateTime CorrectToFirstWorkDay(DateTime date)
        {
            if(date.DayOfWeek == DayOfWeek.Sunday)
            {
                return date.AddDays(1);
            }

            if(date.DayOfWeek == DayOfWeek.Saturday)
            {
                return date.AddDays(2);
            }

            return date;
        }

        public static DateTime FromVbaDate(double excelVbaDate)
        {
            // The double counts days, with the fraction as the time of day; values outside the
            // supported range make FromOADate throw ArgumentException.
            return DateTime.FromOADate(excelVbaDate);
        }

        /// <summary>
        /// Calculates the age in years
        /// </summary>
        /// <param name="birthDate">The birthday</param>
        /// <param name="currentDate">To calculate the age at a certain moment. Eg. when later calculating the age for a contract we need to calculate the age in terms of contract start date</param>
        public static int AgeInYears(DateTime birthDate, DateTime currentDate)
        {
            // Starts from the year difference and subtracts one if the birthday's month and day
            // are not yet reached in currentDate's year. Born on 20 May, the result on 19 May is
            // one less than on 20 May. A currentDate before birthDate gives a negative age.
            var age = currentDate.Year - birthDate.Year;

            if(currentDate.Month < birthDate.Month || (currentDate.Month == birthDate.Month && currentDate.Day < birthDate.Day))
            {
                age--; //age decreases if birthday didn't occur yet
            }

            return age;
        }

        /// <summary>
        /// Calculates the age in months between an event date and birth date. The event date should appear later
        /// </summary>
        /// <param name="birthDate">The birthday</param>
        /// <param name="currentDate">To calculate the age at a certain moment. Eg. when later calculating the age for a contract we need to calculate the age in terms of contract start date</param>
        public static int AgeInMonths(DateTime birthDate, DateTime currentDate)
        {
            // Both dates become month counts (year times 12 plus zero-based month), so the
            // difference is in calendar months; March to January of the next year gives 10.
            int birthMonthsSinceEpoch = birthDate.Year * 12 + birthDate.Month - 1;
            int currentMonthSinceEpoch = currentDate.Year * 12 + currentDate.Month - 1;
            int age = currentMonthSinceEpoch - birthMonthsSinceEpoch;
            
            // One month comes off when the day of month is not yet reached, so someone born on 31
            // January is 0 months old on 28 February, not 1.
            if(birthDate.Day > currentDate.Day)
            {
                age--;
            }

            return age;
        }
    }
}
