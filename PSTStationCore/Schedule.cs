using System;
using WeltaLio;
using System.Globalization;
using System.Threading;

namespace PSTStationCore
{
	/// <summary>
	/// Manages all the scheduling process !
	/// </summary>
	public partial class Schedule
	{
		#region DAtamemebres
		/// <summary>
		/// The complete String representing schedules separated by blanks
		/// </summary>
		private string _scheduleString;
		/// <summary>
		/// The type of the schedule
		/// </summary>
		private ScheduleType _type;
		/// <summary>
		/// The frequency between schedules
		/// </summary>
		private int _frequency;
		/// <summary>
		/// The datetime from which the schedules are calculated
		/// </summary>
		private DateTime _startDate;
		/// <summary>
		/// The time of each schedule
		/// </summary>
		private DateTime _startTime;
		/// <summary>
		/// The time at which no schedule can be reached
		/// </summary>
		private DateTime _endTime;
		/// <summary>
		/// The day of the month of each schedule
		/// </summary>
		private int _dayOfMonth;
		/// <summary>
		/// The list of days of the week
		/// </summary>
		private DayOfWeek[] _dayNumber;
		/// <summary>
		/// The number of times the schedule occurs
		/// </summary>
		private int _numberOfDay;
		/// <summary>
		/// The month numbers the frequency concerns
		/// </summary>
		private int[] _monthNumber;
		/// <summary>
		/// The next schedule date
		/// </summary>
		private DateTime _nextDate;
		/// <summary>
		/// The next schedule end date
		/// </summary>
		private DateTime _nextEndDate;
		/// <summary>
		/// To trace the function activities
		/// </summary>
		private FensaVik AOMTrace;
		#endregion

		#region Properties
		/// <summary>
		/// Type property
		/// </summary>
		public ScheduleType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
		/// <summary>
		/// Frequency property
		/// </summary>
		public int Frequency
		{
			get
			{
				return _frequency;
			}
			set
			{
				_frequency = value;
			}
		}
		/// <summary>
		/// StartDate property
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				return _startDate;
			}
			set
			{
				_startDate = value;
			}
		}
		/// <summary>
		/// StartTime property
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				_startTime = value;
			}
		}
		/// <summary>
		/// EndTime property
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				return _endTime;
			}
			set
			{
				_endTime = value;
			}
		}
		/// <summary>
		/// DayOfMonth property
		/// </summary>
		public int DayOfMonth
		{
			get
			{
				return _dayOfMonth;
			}
			set
			{
				_dayOfMonth = value;
			}
		}
		/// <summary>
		/// DayNumber property
		/// </summary>
		public DayOfWeek[] DayNumber
		{
			get
			{
				return _dayNumber;
			}
			set
			{
				_dayNumber = value;
			}
		}
		/// <summary>
		/// NumberOfMonth property
		/// </summary>
		public int[] MonthNumber
		{
			get
			{
				return _monthNumber;
			}
			set
			{
				_monthNumber = value;
			}
		}
		/// <summary>
		/// NextDate property. Calculated only if not set
		/// </summary>
		public DateTime NextDate
		{
			get
			{
				// DateTime.MinValue marks "not yet computed", so the next date is worked out on
				// first read and cached; set it back to MinValue to force a new calculation.
				if(_nextDate == DateTime.MinValue)
				{
					_nextDate = GetNextDate(AOMTrace);
				}
				return _nextDate;
			}
			set
			{
				_nextDate = value;
			}
		}
		/// <summary>
		/// NextEndDate property
		/// </summary>
		public DateTime NextEndDate
		{
			get
			{
				return _nextEndDate;
			}
			set
			{
				_nextEndDate = value;
			}
		}
		/// <summary>
		/// NumberOfDay property
		/// </summary>
		public int NumberOfDay
		{
			set
			{
				_numberOfDay = value;
			}
		}
		/// <summary>
		/// ScheduleString property. Calculated only if empty
		/// </summary>
		public string ScheduleString
		{
			get
			{
				// An empty or null stored string is rebuilt from the current properties, and
				// GetStringFromSchedule also stores the result, so later reads return that cached
				// text.
				if(string.IsNullOrEmpty(_scheduleString))
				{
					return GetStringFromSchedule();
				}
				return _scheduleString;
			}
			set
			{
				_scheduleString = value;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="AOMTrace">for traces activities</param>
		/// <param name="scheduleString">The schedule string</param>
		private Schedule(FensaVik AOMTrace, string scheduleString)
		{
			this.AOMTrace = AOMTrace;
			_scheduleString = scheduleString;
		}

		/// <summary>
		/// Just to be constructed properly ...
		/// </summary>
		/// <param name="AOMTrace">for traces activities</param>
		public Schedule(FensaVik AOMTrace)
		{
			this.AOMTrace = AOMTrace;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Get a schedule from a schedule string
		/// </summary>
		/// <param name="AOMTrace">for traces activities</param>
		/// <param name="scheduleString">The schedule string</param>
		/// <returns>The schedule from the string</returns>
		public static Schedule GetScheduleFromString(FensaVik AOMTrace, string scheduleString)
		{
			AOMTrace.TRACE_ENTER();
			// Check scheduleString 
			if(scheduleString == null)
			{
				AOMTrace.TRACE_EXIT_ERROR("schedule string object is null !");
				return null;
			}
			// An empty string is rejected like null, so callers never get a Schedule without a
			// source string.
			if(scheduleString.Length == 0)
			{
				AOMTrace.TRACE("scheduleString = " + scheduleString);
				AOMTrace.TRACE_EXIT_ERROR("schedule string is empty !");
				return null;
			}
			AOMTrace.TRACE("scheduleString : " + scheduleString);

			// The private constructor keeps the raw string, and parseScheduleString fills the
			// typed fields from it; a failed parse drops the object and returns null.
			Schedule schedule = new Schedule(AOMTrace, scheduleString);
			if(schedule.parseScheduleString(AOMTrace))
			{
				AOMTrace.TRACE_EXIT("feel good that the string has a correct format");
				return schedule;
			}
			AOMTrace.TRACE_EXIT_ERROR("bad parse : wrong format of schedulestring !");
			return null;
		}

		/// <summary>
		/// Update the SchedulestringProperties, using the schedule properties
		/// </summary>
		/// <returns>The schedule string</returns>
		public string GetStringFromSchedule()
		{
			string scheduleString = "";
			int cptDayNumber;
			int cptMonthNumber;
			// Every format starts with the type digit, 0 to 5, followed by dash-separated fields,
			// and the start date is always last as yyyyMMdd.
			switch(_type)
			{
				case ScheduleType.Immediately :
					// Immediately carries no other field, so the string is just "0".
					scheduleString = "0";
					break;
				case ScheduleType.EveryHour :
					// Example: every 2 hours from 08:30 until 18:00 starting 5 March 2024 gives
					// "1-2-08:30-18:00-20240305".
					scheduleString = "1-" + _frequency + "-" + _startTime.ToString("HH:mm") + "-";
					// With no end time the end field stays empty, giving two dashes in a row, e.g.
					// "1-2-08:30--20240305".
					if(_endTime == DateTime.MinValue) 
					{
						scheduleString += "-"; // no end !
					}
					else
					{
						scheduleString += _endTime.ToString("HH:mm") + "-";
					}
					scheduleString += _startDate.ToString("yyyyMMdd");

					break;
				case ScheduleType.EveryDay :
					scheduleString = "2-" + _frequency + "-" + _startTime.ToString("HH:mm") + "-" + _startDate.ToString("yyyyMMdd");
					break;
				case ScheduleType.EveryWeek :
					scheduleString = "3-" + _frequency + "-" + _startTime.ToString("HH:mm") + "-";
					// Only the first _numberOfDay entries of _dayNumber are written, so that count
					// must not exceed the array length.
					for(cptDayNumber = 0 ; cptDayNumber < _numberOfDay ; cptDayNumber++)
					{
						if(cptDayNumber == 0) 
						{
							// DayOfWeek.Sunday is 0 in .NET, but the string numbers days 1 to 7,
							// so Sunday is written as 7. Example: Monday and Sunday give "1,7".
							if((int)_dayNumber[cptDayNumber] == 0)
							{
								scheduleString += "7";
							}
							else
							{
								scheduleString += ((int)_dayNumber[cptDayNumber]).ToString();
							}
						}
						else
						{
							if((int)_dayNumber[cptDayNumber] == 0)
							{
								scheduleString += ",7";
							}
							else
							{
								scheduleString += "," + ((int)_dayNumber[cptDayNumber]).ToString();
							}
						}
					}
					scheduleString += "-" + _startDate.ToString("yyyyMMdd");
					break;
				case ScheduleType.EveryMonth :
					// The monthly string puts the day of month where the other types put the
					// frequency, e.g. "4-15-09:00-1,6,12-20240101".
					scheduleString = "4-" + _dayOfMonth + "-" + _startTime.ToString("HH:mm") + "-" ;
					// _monthNumber must not be null here, since the loop reads its Length.
					for(cptMonthNumber = 0 ; cptMonthNumber < _monthNumber.Length ; cptMonthNumber++)
					{
						// A zero month ends the list, so unused trailing slots can be left as 0.
						if(_monthNumber[cptMonthNumber] == 0) break;
						if(cptMonthNumber == 0)
						{
							scheduleString += _monthNumber[cptMonthNumber].ToString();
						}
						else
						{
							scheduleString += "," + _monthNumber[cptMonthNumber].ToString();
						}
					}
					scheduleString += "-" + _startDate.ToString("yyyyMMdd");
					break;
				case ScheduleType.JustOnce :
					// A one-off run has no frequency field: "5-HH:mm-yyyyMMdd".
					scheduleString = "5-" + _startTime.ToString("HH:mm") + "-" + _startDate.ToString("yyyyMMdd");
					break;
			}
			_scheduleString = scheduleString;
			return scheduleString;
		}

		/// <summary>
		/// Get the next schedule date from now
		/// </summary>
		/// <param name="traces">the tracer</param>
		/// <returns>the next schedule date</returns>
		public DateTime GetNextDate(FensaVik traces)
		{
			// The next date is measured from the local clock, not UTC.
			return GetNextDate(traces, DateTime.Now);
		}

		/// <summary>
		/// Split the string of numbers given by the separator
		/// </summary>
		/// <param name="numbersToSplit">the string to split</param>
		/// <param name="separator">the separator <see cref="char"/> in the string</param>
		/// <returns>the splitted numbers</returns>
		private int[] splitNumbers(string numbersToSplit, char separator)
		{
			if(numbersToSplit == null || separator.ToString() == "") 
      {
        AOMTrace.TRACE("Nothing to split ...");
         return null;
      }
			AOMTrace.TRACE("Split : " + numbersToSplit);
			// Null and empty input both return null rather than an empty array, so callers must
			// check for null.
			if(numbersToSplit.Length == 0) 
			{
				AOMTrace.TRACE("Nothing to split ...");
				return null;
			}
			// Split the string and convert the strings into integers into an array of integers
			string[] numberStrings = numbersToSplit.Split(separator);
			if(numberStrings.Length == 0) 
			{
				AOMTrace.TRACE_ERROR("No splitted strings ...");
				return null;
			}
			int[] numbers = new int[numberStrings.Length];
			int index = 0;
			// Loop on each string of the splitted strings
			foreach(string numberString in numberStrings)
			{
				try
				{
					AOMTrace.TRACE("Get " + numberString);
					// One bad item, including an empty piece from a doubled or trailing separator,
					// makes the whole split return null.
					numbers[index] = Int32.Parse(numberString);
					index++;
				}
				catch
				{
					AOMTrace.TRACE_ERROR("wrong cast : not a number ? ABORT !");
					return null;
				}
			}
			return numbers;
		}

		/// <summary>
		/// Inspired from the DateTime Microsoft's Class methods
		/// 
		/// Convert a string into a <see cref="DateTime"/> according to a expected format <seealso cref="System.DateTime"/>, <seealso cref="CultureInfo"/> and <seealso cref="DateTimeStyles"/>
		/// </summary>
		/// <param name="dateTimeString">the string to convert</param>
		/// <param name="formatString">the expected format from the string</param>
		/// <returns>the <see cref="DateTime"/></returns>
		private DateTime parseTime(string dateTimeString, string formatString)
		{

			// The string length must match the format length exactly, so "9:05" is rejected
			// against "HH:mm"; this keeps two-digit fields fixed.
			if(dateTimeString.Length != formatString.Length) 
			{
				AOMTrace.TRACE("Bad dateTimeString length. Waiting for a StartTime string =" + formatString.Length + " chars, but get " + dateTimeString.Length);
				// DateTime.MinValue is the failure value, so a parsed value can never be told
				// apart from MinValue.
				return DateTime.MinValue;
			}
			// The parse uses the current thread culture, so date and time separators follow that
			// culture.
			IFormatProvider formatProvider = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat ;

			DateTime dtTime;
			try
			{				
				dtTime = DateTime.ParseExact(dateTimeString, formatString, formatProvider, DateTimeStyles.AllowWhiteSpaces);
			}
			catch(FormatException fe)
			{
				AOMTrace.TRACE("Bad dateTimeString format. Waiting for a StartTime format = " + formatString + " chars, but get something else ...");
				AOMTrace.TRACE_ERROR(fe.Message);
				return DateTime.MinValue;
			}
			catch(ArgumentNullException ane)
			{
				AOMTrace.TRACE("dateTimeString is null ?");
				AOMTrace.TRACE_ERROR(ane.Message);				
				return DateTime.MinValue;
			}
			AOMTrace.TRACE("dateTime = " + dtTime);
			return dtTime;
		}
		#endregion
	}
}
