using System;
using WeltaLio;

namespace PSTStationCore
{
	/// <summary>
	/// Reading of the schedule string and computing of the next schedule date
	/// </summary>
	public partial class Schedule
	{
		/// <summary>
		/// Fill the schedule properties from the schedule string, the inverse of GetStringFromSchedule
		/// </summary>
		/// <param name="traces">the tracer</param>
		/// <returns>false when the string has not one of the known formats</returns>
		private bool parseScheduleString(FensaVik traces)
		{
			traces.TRACE_ENTER();
			string[] fields = _scheduleString.Split('-');
			int type;
			if(!Int32.TryParse(fields[0], out type))
			{
				traces.TRACE_EXIT_ERROR("Unknown schedule type : " + fields[0]);
				return false;
			}
			// number of fields of each format : 0, 1-f-HH:mm-[HH:mm]-yyyyMMdd, 2-f-HH:mm-yyyyMMdd,
			// 3-f-HH:mm-d,d..-yyyyMMdd, 4-dom-HH:mm-m,m..-yyyyMMdd, 5-HH:mm-yyyyMMdd
			int[] fieldCount = {1, 5, 4, 5, 5, 3};
			if(type < 0 || type >= fieldCount.Length || fields.Length != fieldCount[type])
			{
				traces.TRACE_EXIT_ERROR("Wrong number of fields for schedule type " + fields[0]);
				return false;
			}
			_type = (ScheduleType) type;
			_endTime = DateTime.MinValue;
			if(_type == ScheduleType.Immediately)
			{
				traces.TRACE_EXIT();
				return true;
			}
			int timeField = (_type == ScheduleType.JustOnce) ? 1 : 2;
			_startTime = parseTime(fields[timeField], "HH:mm");
			_startDate = parseTime(fields[fields.Length - 1], "yyyyMMdd");
			if(_startTime == DateTime.MinValue || _startDate == DateTime.MinValue)
			{
				traces.TRACE_EXIT_ERROR("Wrong start time or start date");
				return false;
			}
			if(_type != ScheduleType.JustOnce && !Int32.TryParse(fields[1], out _frequency))
			{
				traces.TRACE_EXIT_ERROR("Wrong frequency : " + fields[1]);
				return false;
			}
			switch(_type)
			{
				case ScheduleType.EveryHour :
					if(fields[3].Length != 0)
					{
						_endTime = parseTime(fields[3], "HH:mm");
						if(_endTime == DateTime.MinValue)
						{
							traces.TRACE_EXIT_ERROR("Wrong end time : " + fields[3]);
							return false;
						}
					}
					break;
				case ScheduleType.EveryWeek :
					int[] days = fields[3].Length == 0 ? new int[0] : splitNumbers(fields[3], ',');
					if(days == null || Array.Exists(days, day => day < 1 || day > 7))
					{
						traces.TRACE_EXIT_ERROR("Wrong days of week : " + fields[3]);
						return false;
					}
					// the string numbers the days 1 to 7 with Sunday as 7
					_dayNumber = Array.ConvertAll(days, day => (DayOfWeek) (day % 7));
					_numberOfDay = days.Length;
					break;
				case ScheduleType.EveryMonth :
					_dayOfMonth = _frequency;
					int[] months = fields[3].Length == 0 ? new int[0] : splitNumbers(fields[3], ',');
					if(months == null || _dayOfMonth < 1 || _dayOfMonth > 31 || Array.Exists(months, month => month < 1 || month > 12))
					{
						traces.TRACE_EXIT_ERROR("Wrong day of month or months : " + fields[1] + " " + fields[3]);
						return false;
					}
					_monthNumber = months;
					break;
			}
			traces.TRACE_EXIT();
			return true;
		}

		/// <summary>
		/// Get the next schedule date at or after a date, to the minute. A JustOnce schedule gives
		/// its only date, even when it is passed.
		/// </summary>
		/// <param name="traces">the tracer</param>
		/// <param name="from">the date from which the next schedule is searched</param>
		/// <returns>the next schedule date, also kept in NextDate</returns>
		public DateTime GetNextDate(FensaVik traces, DateTime from)
		{
			traces.TRACE_ENTER();
			from = new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0);
			DateTime start = _startDate.Date + _startTime.TimeOfDay;
			int frequency = Math.Max(_frequency, 1);
			DateTime next = start;
			switch(_type)
			{
				case ScheduleType.Immediately :
					next = from;
					break;
				case ScheduleType.EveryHour :
					if(_endTime == DateTime.MinValue)
					{
						// every frequency hours from the start, whatever the day
						next = NextStep(start, from, TimeSpan.FromHours(frequency));
						break;
					}
					// each day from the start time until the end time
					for(DateTime day = (from > start ? from.Date : start.Date); ; day = day.AddDays(1))
					{
						for(DateTime hour = day + _startTime.TimeOfDay; hour.Date == day && hour.TimeOfDay <= _endTime.TimeOfDay; hour = hour.AddHours(frequency))
						{
							if(hour >= from && hour >= start)
							{
								next = hour;
								traces.TRACE_EXIT("Next date : " + next);
								return _nextDate = next;
							}
						}
						if(_startTime.TimeOfDay > _endTime.TimeOfDay)
						{
							break;
						}
					}
					break;
				case ScheduleType.EveryDay :
					next = NextStep(start, from, TimeSpan.FromDays(frequency));
					break;
				case ScheduleType.EveryWeek :
					// weeks are counted from the Monday of the start week
					DateTime firstMonday = _startDate.Date.AddDays(-(((int) _startDate.DayOfWeek + 6) % 7));
					DateTime firstDay = from > start ? from.Date : start.Date;
					for(int cpt = 0; cpt < 7 * (frequency + 1); cpt++)
					{
						DateTime day = firstDay.AddDays(cpt);
						DateTime candidate = day + _startTime.TimeOfDay;
						if(((day - firstMonday).Days / 7) % frequency == 0 && candidate >= from && candidate >= start
							&& _dayNumber != null && Array.IndexOf(_dayNumber, day.DayOfWeek, 0, Math.Min(_numberOfDay, _dayNumber.Length)) >= 0)
						{
							next = candidate;
							break;
						}
					}
					break;
				case ScheduleType.EveryMonth :
					DateTime month = new DateTime((from > start ? from : start).Year, (from > start ? from : start).Month, 1);
					for(int cpt = 0; cpt <= 12 * 4; cpt++, month = month.AddMonths(1))
					{
						DateTime candidate = month.AddDays(_dayOfMonth - 1) + _startTime.TimeOfDay;
						if(_monthNumber != null && Array.IndexOf(_monthNumber, month.Month) >= 0 && candidate.Month == month.Month && candidate >= from && candidate >= start)
						{
							next = candidate;
							break;
						}
					}
					break;
			}
			traces.TRACE_EXIT("Next date : " + next);
			return _nextDate = next;
		}

		/// <summary>
		/// The first of start, start + step, start + 2 step ... at or after from
		/// </summary>
		private static DateTime NextStep(DateTime start, DateTime from, TimeSpan step)
		{
			if(from <= start)
			{
				return start;
			}
			long steps = (from - start).Ticks / step.Ticks;
			DateTime next = start + TimeSpan.FromTicks(steps * step.Ticks);
			return next < from ? next + step : next;
		}
	}
}
