using System;
using PSTStationCore;
using WeltaLio;
using Xunit;

public class ScheduleTests
{
    static readonly FensaVik trace = FensaVik.InitTraces("", "test", TRACELVL.NONE, false);

    static Schedule Parse(string text)
    {
        return Schedule.GetScheduleFromString(trace, text);
    }

    [Theory]
    [InlineData("0")]
    [InlineData("1-2-08:30-18:00-20240305")]
    [InlineData("1-2-08:30--20240305")]
    [InlineData("2-1-10:00-20240101")]
    [InlineData("3-2-07:15-1,3,7-20240101")]
    [InlineData("4-15-09:00-1,6,12-20240101")]
    [InlineData("5-23:59-20241231")]
    public void EachFormatIsParsedAndRebuiltUnchanged(string text)
    {
        Schedule schedule = Parse(text);
        Assert.NotNull(schedule);
        Assert.Equal(text, schedule.GetStringFromSchedule());
    }

    [Theory]
    [InlineData("9-1-10:00-20240101")]
    [InlineData("2-x-10:00-20240101")]
    [InlineData("2-1-1000-20240101")]
    [InlineData("2-1-10:00")]
    [InlineData("3-1-10:00-1,8-20240101")]
    [InlineData("4-32-10:00-1-20240101")]
    [InlineData("5-10:00-2024011")]
    public void BadStringsAreRefused(string text)
    {
        Assert.Null(Parse(text));
    }

    [Theory]
    // from 2024-03-06 (a Wednesday) 12:00:30
    [InlineData("0", "2024-03-06 12:00")]
    [InlineData("2-1-14:00-20240101", "2024-03-06 14:00")]          // past start, today's time still to come
    [InlineData("2-1-10:00-20240101", "2024-03-07 10:00")]          // daily time already gone today
    [InlineData("2-3-10:00-20240301", "2024-03-07 10:00")]          // every third day from the 1st
    [InlineData("2-1-10:00-20240401", "2024-04-01 10:00")]          // start still to come
    [InlineData("1-5-08:00--20240301", "2024-03-06 13:00")]         // every 5 hours, no end
    [InlineData("1-2-08:30-11:00-20240301", "2024-03-07 08:30")]    // window of the day is over
    [InlineData("3-1-10:00-1,5-20240101", "2024-03-08 10:00")]      // Monday and Friday
    [InlineData("3-2-10:00-3-20240304", "2024-03-20 10:00")]        // Wednesday every other week
    [InlineData("4-31-09:00-2,4,5-20240101", "2024-05-31 09:00")]  // no 31st in April
    [InlineData("5-09:00-20240306", "2024-03-06 09:00")]            // once: its date, even passed
    public void NextDateOfEachType(string text, string expected)
    {
        DateTime from = new DateTime(2024, 3, 6, 12, 0, 30);
        Schedule schedule = Parse(text);
        DateTime next = schedule.GetNextDate(trace, from);
        Assert.Equal(DateTime.Parse(expected), next);
        Assert.Equal(next, schedule.NextDate);
    }
}
