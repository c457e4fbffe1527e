/*
 * Xunit tests of the program's rules, each run from a command line through QuickTask on a fresh
 * copy of the sample store. One theory checks that each bad input shows its message and leaves the
 * store text unchanged. The other tests check how switches map to stored attributes, how date
 * words and time strings are read, and how an updated appointment's start and end move.
 */
using System;
using System.IO;
using Xunit;
using static OutlookQuickTask.Tests.QuickTask;

namespace OutlookQuickTask.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: errors, switches, date words, times and moved appointments.
    /// </summary>
    public class RuleTests
    {
        readonly QuickTask program = new QuickTask();

        /// <summary>
        /// 2400 and 1575 fail because hour 24 and minute 75 are out of range. "Nothing here"
        /// matches no item. The reminder at 15:00 falls after the 14:00 start.
        /// </summary>
        [Theory]
        [InlineData("/tom", "Missing subject!", "")]
        [InlineData("Buy milk /xyz", "Unrecognized command switch /xyz", "")]
        [InlineData("Buy milk /d someday", "Unrecognized date string: someday", "")]
        [InlineData("Late call /st 2400", "Unrecognized time string: 2400", "")]
        [InlineData("Late call /st 1575", "Unrecognized time string: 1575", "")]
        [InlineData("Buy milk /p urgent", "Unrecognized importance level: urgent", "")]
        [InlineData("Write report /update /stat busy", "Unrecognized status: busy", "y")]
        [InlineData("Write report /update /perc abc", "Cannot convert abc to number", "y")]
        [InlineData("Flowers /update /delete", "You cannot update and delete at the same time!", "")]
        [InlineData("Flowers /delete /tom", "The delete switch cannot be combined with other switches!", "")]
        [InlineData("Flowers /sa /p high", "The saveasappointment switch cannot be combined with other switches!", "")]
        [InlineData("Nothing here /delete", "No task or appointment selected", "")]
        [InlineData("Flowers /delete", "No action taken", "Return")]
        [InlineData("Call /st 1400 /r 1500", "The reminder time should come before the start time!", "")]
        [InlineData("/f monthly", "No line starting with \"monthly\" found in file ", "")]
        public void ErrorEndsInItsMessageAndSavesNothing(string commandLine, string message, string answer)
        {
            // The task file is written for every case, so "/f monthly" fails only because no line
            // starts with it.
            File.WriteAllText(Path.Combine(program.Home, "tasklist.txt"), "weekly Review /tom\n");
            // The store is compared as text afterwards, so any item added, changed or removed
            // fails the case.
            string before = File.ReadAllText(program.Store);

            // "y" confirms the update of the found "Write report". In the "No action taken" case,
            // Return answers the delete question instead of "y".
            program.Run(commandLine, answer == "" ? new string[0] : new[] { answer });

            Assert.Contains(message, program.Dialog);
            Assert.Equal(before, File.ReadAllText(program.Store));
        }

        [Fact]
        public void SwitchesFillTheirFields()
        {
            // Words after a list switch join its list with commas; @word is a category.
            program.Run("Pack bags @travel /m 12 /bill client A /role lead /card x y /cont Anna Bob /comp Acme Corp /high /s tomorrow /sens confidential");

            var task = program.Item("Pack bags");
            // @travel keeps its @. List switches such as /card, /cont and /comp join their words
            // with commas, while /bill and /role keep a space. /s tomorrow sets only StartDate, so
            // DueDate is today.
            Assert.Equal("@travel", (string)task.Attribute("Categories"));
            Assert.Equal("12", (string)task.Attribute("Mileage"));
            Assert.Equal("client A", (string)task.Attribute("BillingInformation"));
            Assert.Equal("lead", (string)task.Attribute("Role"));
            Assert.Equal("x,y", (string)task.Attribute("CardData"));
            Assert.Equal("Anna,Bob", (string)task.Attribute("ContactNames"));
            Assert.Equal("Acme,Corp", (string)task.Attribute("Companies"));
            Assert.Equal("olImportanceHigh", (string)task.Attribute("Importance"));
            Assert.Equal(Day(1), (string)task.Attribute("StartDate"));
            Assert.Equal(Day(0), (string)task.Attribute("DueDate"));
            Assert.Equal("olConfidential", (string)task.Attribute("Sensitivity"));
        }

        [Fact]
        public void DatesCountFromTodayOrAreRead()
        {
            // /sd 3 is three days ahead. /fri is the next Friday, or today if today is a Friday:
            // from a Wednesday, (5 − 3 + 7) % 7 = 2 days.
            program.Run("Plan trip /sd 3 /fri");
            var task = program.Item("Plan trip");
            Assert.Equal(Day(3), (string)task.Attribute("StartDate"));
            Assert.Equal(Day(((int)DayOfWeek.Friday - (int)DateTime.Today.DayOfWeek + 7) % 7), (string)task.Attribute("DueDate"));

            // A yyyy-MM-dd date after /d is read as written and fills StartDate as well.
            program.Run("Pay rent /d 2027-03-05");
            Assert.Equal("2027-03-05 00:00:00", (string)program.Item("Pay rent").Attribute("StartDate"));

            // /nd leaves DueDate unset, so the attribute is absent and the stub reads it as
            // 4501-01-01.
            program.Run("Some day /nd");
            Assert.Null(program.Item("Some day").Attribute("DueDate"));
        }

        /// <summary>
        /// A bare hour, h:mm and hhmm are all accepted. A 23:59 start on day 1 ends at 00:59 on day
        /// 2.
        /// </summary>
        [Theory]
        [InlineData("9", "09:00", 1, "10:00")]
        [InlineData("15:30", "15:30", 1, "16:30")]
        [InlineData("2359", "23:59", 2, "00:59")]
        public void StartTimeGivesAppointmentOfOneHour(string time, string start, int endDay, string end)
        {
            program.Run("Late call /tom /st " + time);

            var appointment = program.Item("Late call");
            Assert.Equal(Day(1, start), (string)appointment.Attribute("Start"));
            Assert.Equal(Day(endDay, end), (string)appointment.Attribute("End"));
        }

        /// <summary>
        /// "Meet with Bob" is 10:00-11:30 on 2027-01-15 in the sample store.
        /// </summary>
        [Theory]
        [InlineData("/st 1600", "2027-01-15 16:00:00", "2027-01-15 17:30:00")]
        [InlineData("/sd 2027-02-01", "2027-02-01 10:00:00", "2027-02-01 11:30:00")]
        [InlineData("/d 2027-02-01", "2027-02-01 10:00:00", "2027-02-01 11:30:00")]
        [InlineData("/et 1300", "2027-01-15 11:30:00", "2027-01-15 13:00:00")]
        [InlineData("/st 1400 /et 1500", "2027-01-15 14:00:00", "2027-01-15 15:00:00")]
        public void UpdatedAppointmentKeepsItsLengthUnlessBothTimesAreGiven(string switches, string start, string end)
        {
            // "Bob" finds only this appointment. A moved start keeps the 90-minute length (16:00 +
            // 1:30 = 17:30), and /sd or /d move only the date. /et alone moves the start back by
            // that length (13:00 − 1:30 = 11:30), and when both times are given they are taken as
            // they are.
            program.Run("Bob /update " + switches, "y");

            Assert.Contains("Appointment \"Meet with Bob\" was updated successfully", program.Dialog);
            var appointment = program.Item("Meet with Bob");
            Assert.Equal(start, (string)appointment.Attribute("Start"));
            Assert.Equal(end, (string)appointment.Attribute("End"));
        }
    }
}
