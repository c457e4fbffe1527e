/*
 * Xunit tests that run the built program once per job through QuickTask and then check what it
 * showed (Dialog), printed (Output) or wrote to its XML store (Item). Xunit builds a new instance
 * per test, so each test gets a fresh QuickTask with its own copy of the sample store. Tests that
 * edit found items rely on that store holding, among others, a "Buy flowers" task, a "Meet with
 * Bob" appointment and contacts "Anna Berg" and "Annika Lund". Extra Run arguments are xdotool
 * keys for the asking windows, in the order those windows appear.
 */
using System.IO;
using Xunit;
using static OutlookQuickTask.Tests.QuickTask;

namespace OutlookQuickTask.Tests
{
    /// <summary>
    /// One test for each job of the program, run from its command line.
    /// </summary>
    public class JobTests
    {
        readonly QuickTask program = new QuickTask();

        [Fact]
        public void CreatesTask()
        {
            // /d tomorrow fills both StartDate and DueDate, /c takes the words up to the next
            // switch, and /r 9 becomes a 09:00 reminder on the due day.
            program.Run("Buy flowers /d tomorrow /p high /c work home /b ring first /r 9");

            Assert.Contains("Task \"Buy flowers\" was created successfully", program.Dialog);
            var task = program.Item("Buy flowers");
            Assert.Equal(Day(1), (string)task.Attribute("StartDate"));
            Assert.Equal(Day(1), (string)task.Attribute("DueDate"));
            Assert.Equal("olImportanceHigh", (string)task.Attribute("Importance"));
            // The list is stored joined by a comma with no space.
            Assert.Equal("work,home", (string)task.Attribute("Categories"));
            Assert.Equal("ring first", (string)task.Attribute("Body"));
            Assert.Equal(Day(1, "09:00"), (string)task.Attribute("ReminderTime"));
            Assert.Equal("True", (string)task.Attribute("ReminderSet"));
        }

        [Fact]
        public void CreatesAppointmentWithReminderInMinutes()
        {
            // /st makes the new item an appointment. With no end given, End is one hour after the
            // 15:00 start. The reminder is stored as minutes before start: 15:00 − 14:30 = 30.
            program.Run("Call Eve /tom /st 1500 /r 1430");

            Assert.Contains("Appointment \"Call Eve\" was created successfully", program.Dialog);
            var appointment = program.Item("Call Eve");
            Assert.Equal("AppointmentItem", appointment.Name.LocalName);
            Assert.Equal(Day(1, "15:00"), (string)appointment.Attribute("Start"));
            Assert.Equal(Day(1, "16:00"), (string)appointment.Attribute("End"));
            Assert.Equal("30", (string)appointment.Attribute("ReminderMinutesBeforeStart"));
        }

        [Fact]
        public void UpdatesTaskPickedFromSeveralMatches()
        {
            // "Report" finds a task and an appointment: TasksForm offers both, Return takes the task.
            program.Run("Report /update /perc 50 /stat inprogress /tot 3 /actual 2 /datecompleted today", "Return", "y");

            Assert.Contains("Task \"Write report\" was updated successfully", program.Dialog);
            var task = program.Item("Write report");
            Assert.Equal("50", (string)task.Attribute("PercentComplete"));
            Assert.Equal("olTaskInProgress", (string)task.Attribute("Status"));
            // /tot and /actual are given in hours and stored in minutes: 3 × 60 = 180 and 2 × 60 =
            // 120.
            Assert.Equal("180", (string)task.Attribute("TotalWork"));
            Assert.Equal("120", (string)task.Attribute("ActualWork"));
            Assert.Equal(Day(0), (string)task.Attribute("DateCompleted"));

            // "Flowers" matches "Buy flowers" as a substring, so no selection form appears and "y"
            // goes to the first window that asks.
            program.Run("Flowers /complete", "y");
            Assert.Equal("True", (string)program.Item("Buy flowers").Attribute("Complete"));

            // A task field alone implies /update, and a time switch leaves a found task a task.
            program.Run("Flowers /perc 30", "y");
            program.Run("Flowers /update /st 1500 /p low", "y");
            var flowers = program.Item("Buy flowers");
            // The 30 from the earlier run survives the later /update, which changes only the
            // importance of the fields checked here.
            Assert.Equal("30", (string)flowers.Attribute("PercentComplete"));
            Assert.Equal("olImportanceLow", (string)flowers.Attribute("Importance"));
        }

        [Fact]
        public void DeletesTask()
        {
            program.Run("Flowers /delete", "y");

            Assert.Contains("Task \"Buy flowers\" deleted successfully", program.Dialog);
            // Item gives null once no stored element has that subject.
            Assert.Null(program.Item("Buy flowers"));
        }

        [Fact]
        public void DisplaysFoundAndNewItem()
        {
            program.Run("Flowers /display");
            // The expected text follows the stub's Display format: the kind name, then each
            // attribute indented by two spaces.
            Assert.Contains("TaskItem\n  Subject: Buy flowers\n", program.Output);

            // /display on a new item both prints it and saves it, as the check on Item shows.
            program.Run("New thing /tom /display");
            Assert.Contains("  Subject: New thing\n", program.Output);
            Assert.NotNull(program.Item("New thing"));
        }

        [Fact]
        public void OpensTaskAsUnsavedAppointment()
        {
            program.Run("Flowers /sa", "y");

            // /sa copies the task's subject and body into a new appointment that is printed but
            // never saved. Start and End are both the task's date, and the stored item stays a
            // TaskItem.
            Assert.Contains("AppointmentItem\n  Subject: Buy flowers\n  Start: 2027-01-10 00:00:00\n  End: 2027-01-10 00:00:00\n", program.Output);
            Assert.Contains("  Body: Roses\n", program.Output);
            Assert.Equal("TaskItem", program.Item("Buy flowers").Name.LocalName);
        }

        [Fact]
        public void DisplaysContact()
        {
            program.Run("Anna /dc");
            Assert.Contains("ContactItem\n  Subject: Anna Berg\n", program.Output);

            // "Ann" finds two contacts: ContactsForm offers both, Down and Return take the second.
            program.Run("Ann /dc", "Down Return");
            // QuickTask reads a selection window by its caption, so this line shows ContactsForm
            // was opened.
            Assert.Contains("Select a contact", program.Dialog);
            Assert.Contains("  Subject: Annika Lund\n", program.Output);
        }

        /// <summary>
        /// The cases search by subject (/ms), sender (/mf) and body (/mb). folder is a folder the
        /// dialog names, with "/" in "Projects/2026" shown as is, even though the stub's
        /// FullFolderPath writes it as %2F.
        /// </summary>
        [Theory]
        [InlineData("invoice /ms", "Invoice 1043|Invoice 0999", "Quote", "Inbox\\Projects/2026\\Old")]
        [InlineData("Annika /mf", "Quote", "Invoice", "Inbox\\Projects/2026")]
        [InlineData("invoice /mb", "Invoice 1043|Quote|Invoice 0999", "Lunch", "Inbox\\Projects/2026")]
        public void SearchesMailInInboxAndSubfolders(string commandLine, string found, string notFound, string folder)
        {
            // Up to three asking windows get "y"; any later one gets Escape.
            program.Run(commandLine, "y", "y", "y");

            Assert.Contains("Folder: " + folder + "\n", program.Dialog);

            foreach (string subject in found.Split('|'))
                Assert.Contains("MailItem\n  Subject: " + subject + "\n", program.Output);
            // notFound must appear nowhere in the output; in the /mf case, "Invoice" rules out
            // both invoice mails.
            Assert.DoesNotContain(notFound, program.Output);
            Assert.Contains("Finished searching Inbox and all subfolders", program.Dialog);
        }

        [Fact]
        public void CreatesTaskFromTaskFile()
        {
            // Both "Weekly" lines match "weekly" regardless of case; the checks cover the first
            // one and its switches.
            File.WriteAllText(Path.Combine(program.Home, "tasklist.txt"), "Call mum /sun\nWeekly review /tom /p high\nWeekly other\n");

            program.Run("/f weekly");

            var task = program.Item("Weekly review");
            Assert.Equal(Day(1), (string)task.Attribute("DueDate"));
            Assert.Equal("olImportanceHigh", (string)task.Attribute("Importance"));

            // With optional slashes, double and trailing spaces in a line make no empty words.
            program.Run("/settings", "Tab Tab space Return");
            File.WriteAllText(Path.Combine(program.Home, "tasklist.txt"), "Daily  check tom \n");
            program.Run("/f daily");
            // "tom" without its slash still sets the due date, and the subject keeps a single
            // space.
            Assert.Equal(Day(1), (string)program.Item("Daily check").Attribute("DueDate"));
        }

        [Fact]
        public void SavesSettingsForLaterRuns()
        {
            // Tab twice reaches "Slashes optional", space ticks it, Return is OK.
            program.Run("/settings", "Tab Tab space Return");
            // Both runs use the same QuickTask and so the same HOME, and the setting from the
            // first run still holds in the second, where "tom" acts as a switch.
            program.Run("Buy milk tom");

            Assert.Equal(Day(1), (string)program.Item("Buy milk").Attribute("DueDate"));
        }

        [Fact]
        public void ShowsHelp()
        {
            program.Run("/help");

            Assert.Contains("COMMAND SWITCHES:", program.Dialog);
        }

        [Fact]
        public void ShowsVersion()
        {
            program.Run("/version");

            // The expected version string is fixed, so a version change must update it here.
            Assert.Contains("OutlookQuickTask.exe  Version 1.4.2", program.Dialog);
        }
    }
}
