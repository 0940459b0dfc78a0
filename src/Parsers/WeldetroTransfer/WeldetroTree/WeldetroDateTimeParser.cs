/*
 * Parses a trimmed text token into a DateTime. The input can be a time of day, a date with an
 * optional time, or a bare integer read as seconds since the Unix epoch. TryParse reads the
 * leading number, and the character after it picks the path: FinishParsingWeldetroTime for times,
 * or FinishParsingWeldetroDate and then ParseWeldetroTime for dates. Each path fills a private
 * WeldetroDateTimeRepresentation. CompleteRepresentation then fills any part the input left out
 * before the DateTime is built. All helpers share one StringReader, so each consumes only its own
 * characters and leaves the next one for the caller to peek at.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
	public static class WeldetroDateTimeParser
	{
        /// <summary>
        /// Returns false with result left at default on any rejection. Examples: "14:05:30" gives
        /// today at that time, "2:30 pm" gives today at 14:30, "5.3.24/08:15" is day 5, month 3,
        /// two-digit year 24 at 08:15, and "86400" is one day after the epoch in local time.
        /// </summary>
        public static bool TryParse(GeneralToken<string> dateTimeString, out DateTime result)
        {
            result = default(DateTime);
            // Set only when the whole input is one number, which is then read as a timestamp
            // rather than an hour.
            bool isTime = false;

            var dateTimeRep = new WeldetroDateTimeRepresentation();
            // Trimming allows surrounding whitespace; whitespace inside the text is only skipped
            // before an am/pm marker.
            var reader = new StringReader(dateTimeString.Value.Trim());
            GeneralToken<int> firstNumber;
            if (!ParseInt(reader, out firstNumber))
            {
                return false;
            }

            // The character after the first number decides its role: ':' or an a/p letter makes it
            // the hour, '.', '/' or '-' makes it the first date component, and end of input makes
            // it a timestamp. Anything else, a space included, fails.
            switch (reader.Peek())
            {
                case ':':
                case 'a':
                case 'A':
                case 'p':
                case 'P':
                    if (!FinishParsingWeldetroTime(firstNumber, reader, dateTimeRep))
                    {
                        return false;
                    }
                    break;
                case '.':
                case '/':
                case '-':
                    if (!FinishParsingWeldetroDate(firstNumber, reader, dateTimeRep))
                    {
                        return false;
                    }
                    // A further '/' after the three date numbers introduces a time, as in
                    // "12/24/2023/10:30"; this applies after any date separator.
                    if (reader.Peek() == '/' && !ParseWeldetroTime(reader, dateTimeRep))
                    {
                        return false;
                    }
                    break;
                case -1:
                    isTime = true;
                    break;
                default:
                    return false;
            }
            // Characters that no path consumed, such as a fourth date component or text after
            // am/pm, reject the input.
            if (reader.Peek() != -1)
            {
                return false;
            }

            CompleteRepresentation(dateTimeRep);
            // With an am/pm marker the hour must be 1..12, so "0am" and "13pm" fail while "12am"
            // passes.
            if (dateTimeRep.IsPm != null)
            {
                if (dateTimeRep.Hour.Value > 12 || dateTimeRep.Hour.Value < 1)
                {
                    return false;
                }
            }
            
            int hour;
            // DateTime.Parse maps the 12-hour clock to 24 hours: 5pm becomes 17, 12am becomes 0
            // and 12pm stays 12.
            if (dateTimeRep.IsPm != null)
                hour = dateTimeRep.IsPm.Value ? DateTime.Parse(dateTimeRep.Hour.Value + "pm", CultureInfo.InvariantCulture).Hour : DateTime.Parse(dateTimeRep.Hour.Value + "am", CultureInfo.InvariantCulture).Hour;
            else
                hour = dateTimeRep.Hour.Value;


            // Values such as month 13, day 31 in a 30-day month or minute 75 make the DateTime
            // constructor throw, and that is turned into false here.
            try
            {
                if (!isTime)
                {
                    result = new DateTime(dateTimeRep.Year.Value, dateTimeRep.Month.Value, dateTimeRep.Day.Value, hour, dateTimeRep.Minute.Value, dateTimeRep.Second.Value, DateTimeKind.Local);
                }
                else
                {
                    DateTime baseline = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // The integer is counted in seconds from the UTC epoch and then shifted into
                    // the local time zone.
                    result = baseline.AddSeconds(firstNumber.Value).ToLocalTime();
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills only the fields that parsing left null. A time alone gets today's date, and a date
        /// alone gets the default token for hour, minute and second. Today is read once, so day,
        /// month and year come from the same date even around midnight.
        /// </summary>
        private static void CompleteRepresentation(WeldetroDateTimeRepresentation dateTimeRep)
        {
            DateTime today = DateTime.Today;
            if (dateTimeRep.Day == null)
            {
                dateTimeRep.Day = new ValueOnlyGeneralToken<int>(today.Day);
            }
            if (dateTimeRep.Month == null)
            {
                dateTimeRep.Month = new ValueOnlyGeneralToken<int>(today.Month);
            }
            if (dateTimeRep.Year == null)
            {
                dateTimeRep.Year = new ValueOnlyGeneralToken<int>(today.Year);
            }
            if (dateTimeRep.Hour == null)
            {
                dateTimeRep.Hour = GeneralToken<int>.Default;
            }
            if (dateTimeRep.Minute == null)
            {
                dateTimeRep.Minute = GeneralToken<int>.Default;
            }
            if (dateTimeRep.Second == null)
            {
                dateTimeRep.Second = GeneralToken<int>.Default;
            }
        }

        /// <summary>
        /// Consumes the '/' between date and time, then parses the rest like a standalone time.
        /// Returns false if that '/' is absent or no number follows it.
        /// </summary>
        private static bool ParseWeldetroTime(TextReader reader, WeldetroDateTimeRepresentation dateTimeRep)
        {
            if (reader.Peek() != '/')
            {
                return false;
            }
            reader.Read();
            GeneralToken<int> firstNumber;
            return ParseInt(reader, out firstNumber) && FinishParsingWeldetroTime(firstNumber, reader, dateTimeRep);
        }

        /// <summary>
        /// Expects the reader at the first separator and reads two more numbers, each preceded by
        /// that same separator, so a mixed form like "1.2/3" fails. The separator fixes the order:
        /// '.' means day.month.year, '/' means month/day/year and '-' means year-month-day.
        /// </summary>
        private static bool FinishParsingWeldetroDate(GeneralToken<int> firstNumber, TextReader reader, WeldetroDateTimeRepresentation dateTimeRep)
        {
            var separator = (char)reader.Peek();
            var otherNumber = new GeneralToken<int>[2];
            for (int i = 0; i < 2; i++)
            {
                if (reader.Peek() != separator)
                {
                    return false;
                }
                reader.Read();
                if (!ParseInt(reader, out otherNumber[i]))
                {
                    return false;
                }
            }

            switch (separator)
            {
                case '.':
                    dateTimeRep.Day = firstNumber;
                    dateTimeRep.Month = otherNumber[0];
                    dateTimeRep.Year = ConvertTwoDigitYear(otherNumber[1]);
                    break;
                case '/':
                    dateTimeRep.Day = otherNumber[0];
                    dateTimeRep.Month = firstNumber;
                    dateTimeRep.Year = ConvertTwoDigitYear(otherNumber[1]);
                    break;
                case '-':
                    dateTimeRep.Day = otherNumber[1];
                    dateTimeRep.Month = otherNumber[0];
                    dateTimeRep.Year = ConvertTwoDigitYear(firstNumber);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the hour, then an optional ":minute" and ":second"; a ':' without digits after it
        /// fails. After whitespace is skipped, an 'a' or 'p' in either case sets IsPm, and a
        /// following 'm' is also consumed. Without a marker, IsPm stays null and the hour is read
        /// on the 24-hour clock.
        /// </summary>
        private static bool FinishParsingWeldetroTime(GeneralToken<int> firstNumber, TextReader reader, WeldetroDateTimeRepresentation dateTimeRep)
        {
            dateTimeRep.Hour = firstNumber;
            if (reader.Peek() == ':')
            {
                reader.Read();
                GeneralToken<int> number;
                if (!ParseInt(reader, out number))
                {
                    return false;
                }
                dateTimeRep.Minute = number;
                if (reader.Peek() == ':')
                {
                    reader.Read();
                    GeneralToken<int> secondNumber;
                    if (!ParseInt(reader, out secondNumber))
                    {
                        return false;
                    }
                    dateTimeRep.Second = secondNumber;
                }
            }

            while (Char.IsWhiteSpace((char)reader.Peek()))
            {
                reader.Read();
            }
            if (((char)reader.Peek()).ToString().Equals("a", StringComparison.OrdinalIgnoreCase) || ((char)reader.Peek()).ToString().Equals("p", StringComparison.OrdinalIgnoreCase))
            {
                bool isPm = ((char)reader.Peek()).ToString().Equals("p", StringComparison.OrdinalIgnoreCase);
                reader.Read();
                if (((char)reader.Peek()).ToString().Equals("m", StringComparison.OrdinalIgnoreCase))
                    reader.Read();
                dateTimeRep.IsPm = new ValueOnlyGeneralToken<bool>(isPm);
            }

            return true;
        }

        /// <summary>
        /// The current thread culture's calendar decides which century a two-digit year falls in.
        /// If the calendar leaves the value unchanged, the original token is kept; otherwise a new
        /// token is derived from it with the full year.
        /// </summary>
        private static GeneralToken<int> ConvertTwoDigitYear(GeneralToken<int> year)
        {
            int fullYear = Thread.CurrentThread.CurrentCulture.Calendar.ToFourDigitYear(year.Value);
            if (year.Value == fullYear)
            {
                return year;
            }
            return year.CreateWithNewValueFrom(fullYear);
        }

        /// <summary>
        /// Consumes the longest run of characters Char.IsDigit accepts and converts it. An empty
        /// run, a value beyond Int32 range, or digits Int32.TryParse rejects all yield false with a
        /// null token, and the consumed characters are not put back. No sign is read, so a result
        /// is never negative.
        /// </summary>
        private static bool ParseInt(TextReader reader, out GeneralToken<int> result)
        {
            var resultBuilder = new StringBuilder(100);
            while (reader.Peek() != -1 && Char.IsDigit((char)reader.Peek()))
            {
                resultBuilder.Append((char)reader.Read());
            }
            int intResult;
            if (resultBuilder.Length != 0 && Int32.TryParse(resultBuilder.ToString(), out intResult))
            {
                result = new ValueOnlyGeneralToken<int>(intResult);
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// A null field means that component was not in the input, which CompleteRepresentation
        /// relies on.
        /// </summary>
        private class WeldetroDateTimeRepresentation
        {
            public GeneralToken<int> Month;
            public GeneralToken<int> Year;
            public GeneralToken<int> Day;
            public GeneralToken<int> Hour;
            public GeneralToken<int> Minute;
            public GeneralToken<int> Second;
            public GeneralToken<bool> IsPm;
        }
    }
}
