/*
 * Turns a command line into a new or edited Outlook task or appointment. It can also find and show
 * contacts or mails, delete an item, or copy a task into a new appointment. ProcessCommandLine
 * fills the static string and flag fields, which stay raw text until SetNewTaskProperties or
 * SetNewAppointmentProperties parse them onto an Outlook item. Main then connects to Outlook, runs
 * any contact or mail search, lets UpdateDeleteDisplaySingleOutlookItem pick an existing item, and
 * finally fills and saves a task or an appointment. Abort ends the process, so no statement after
 * any call to it runs.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Reflection;
using System.Threading;

namespace VALLAREN.OutlookQuickTask
{
    /// <summary>
    /// All state is static and the program does one job per run, so the methods pass almost
    /// everything to each other through the fields below rather than through parameters or return
    /// values.
    /// </summary>
    class OutlookQuickTask
    {
        private const string VERSION = "1.4.2";
        /// <summary>
        /// Caption used by most of the message boxes the program shows.
        /// </summary>
        private const string _strMessageBoxCaption = "OutlookQuickTask message";
        /// <summary>
        /// Started first thing in Main; the Trace lines report elapsed milliseconds against it,
        /// around connecting to Outlook and after saving.
        /// </summary>
        static Stopwatch _stopWatch = new Stopwatch();
        
        /// <summary>
        /// Raw values taken from the command line. An empty string means the switch was not given,
        /// and the property setters skip those fields. Dates, times, importance and the like stay
        /// text until an item is being filled, so a bad value only aborts at that point.
        /// </summary>
        static string _strSubject = string.Empty;
        static string _strDueDate = string.Empty;
        static string _strImportance = string.Empty;
        static string _strStartDate = string.Empty;
        static string _strReminderTime = string.Empty;
        static string _strCategory = string.Empty;
        static string _strBody = string.Empty;
        static string _strStartTime = string.Empty;
        static string _strEndTime = string.Empty;
        static string _strActualWork = string.Empty;
        static string _strBillingInformation = string.Empty;
        static string _strCardData = string.Empty;
        static string _strCompanies = string.Empty;
        static string _strContactNames = string.Empty;
        static string _strDateCompleted = string.Empty;
        static string _strMileage = string.Empty;
        static string _strPercentComplete = string.Empty;
        static string _strRole = string.Empty;
        static string _strSensitivity = string.Empty;
        static string _strStatus = string.Empty;
        static string _strTotalWork = string.Empty;
        /// <summary>
        /// Action flags set by switches. _bAppointment moves Main from the task path to the
        /// appointment path and is also set when an existing appointment is chosen.
        /// </summary>
        static bool _bComplete = false;
        static bool _bUpdate = false;
        static bool _bDelete = false;
        static bool _bDisplay = false;
        static bool _bSaveAsAppointment = false;
        static bool _bAppointment = false;
        static bool _bExistingItemSelected = false;
        static bool _bDisplayContact = false;
        static bool _bDisplayMailFrom = false;
        static bool _bDisplayMailSubject = false;
        static bool _bDisplayMailBody = false;
        
        /// <summary>
        /// Counts each switch that takes a value (through GetArgument) plus each flag switch that
        /// increments it in ProcessCommandLine; subject words never count. It tells a bare /display
        /// or /update from a real update, and it lets ProcessCommandLine forbid combining /delete
        /// or /saveasappointment with anything else.
        /// </summary>
        static int _nrCommandLineSwitches = 0;
        
        /// <summary>
        /// Outlook session created by GetOutlookApplication; every folder lookup and CreateItem
        /// call goes through it, so it must be set before anything else talks to Outlook.
        /// </summary>
        static Microsoft.Office.Interop.Outlook.Application _outlookApplication = null;
        static Microsoft.Office.Interop.Outlook.MAPIFolder _outlookTasksFolder = null;
        /// <summary>
        /// Item that Main fills and saves: either created inside the property setters, or, when
        /// _bExistingItemSelected is true, the item the user picked.
        /// </summary>
        static Microsoft.Office.Interop.Outlook.TaskItem _taskToBeCreatedOrUpdated = null;
        static Microsoft.Office.Interop.Outlook.AppointmentItem _appointmentToBeCreatedOrUpdated = null;
        
        /// <summary>
        /// Item chosen by SelectOutlookItem; GetReferenceToTaskOrAppointment sets at most one of
        /// these two, so a non-null task means the choice was a task.
        /// </summary>
        static Microsoft.Office.Interop.Outlook.TaskItem _taskInOutlookFolder = null;
        static Microsoft.Office.Interop.Outlook.AppointmentItem _appointmentInOutlookFolder = null;

        /// <summary>
        /// Number of matches recorded by GetAndSearchOutlookTasksFolder.
        /// </summary>
        static int _NrTasksWithGivenSubject = 0;

        /// <summary>
        /// Marks which multi-word field is open: while one is true, bare words after that switch's
        /// value are appended to that field instead of the subject. GetArgument clears them all, so
        /// the next valued switch closes the field, while flag-only switches such as /today leave
        /// it open.
        /// </summary>
        static bool _bBuildingCategoryString = false;
        static bool _bBuildingBodyString = false;
        static bool _bBuildingCardDataString = false;
        static bool _bBuildingCompaniesString = false;
        static bool _bBuildingContactNamesString = false;
        static bool _bBuildingBillingString = false;

        /// <summary>
        /// Runs the steps in a fixed order: parse, connect, optional contact or mail search,
        /// optional pick of an existing item, then fill and save. The last part depends on state
        /// left by the pick: _bAppointment and _bExistingItemSelected may have been changed there.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                _stopWatch.Start();
                Trace.WriteLine("Start Main");
                ProcessCommandLine(args);
                // Connecting only after parsing means /help, /settings, /version and parse errors
                // end the program without starting Outlook.
                GetOutlookApplication();

                // DisplayContacts always ends with Abort, so a contact search never goes on to
                // create a task; with /dc and a mail switch together, only the contact search
                // runs.
                if (_bDisplayContact)
                    DisplayContacts(_strSubject);

                // The mail search also ends the program when it finishes.
                if (_bDisplayMailSubject || _bDisplayMailFrom || _bDisplayMailBody)
                    DisplayMails();

                // May end the program itself (delete, display only, copy as appointment, No or
                // Cancel), or leave an existing item in the target fields for the update below.
                UpdateDeleteDisplaySingleOutlookItem();

                // Chooses the appointment path when a time switch was given or an existing
                // appointment was picked.
                if (_bAppointment)
                {
                    SetNewAppointmentProperties();
                    SaveAppointmentToAppointmentsFolder();

                    if (_bDisplay)
                    {
                        try
                        {
                            // Display(false) opens the item window without waiting, after the item
                            // has already been saved.
                            _appointmentToBeCreatedOrUpdated.Display(false);
                        }
                        catch (Exception ex)
                        {
                            Abort(ex.Message);
                        }
                    }
                }
                else
                {
                    // SetNewTaskProperties aborts on any value it cannot parse, so in that case
                    // nothing is saved.
                    SetNewTaskProperties();
                    SaveTaskToTasksFolder();

                    if (_bDisplay)
                    {
                        try
                        {
                            _taskToBeCreatedOrUpdated.Display(false);
                        }
                        catch (Exception ex)
                        {
                            Abort(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner steps did not handle; Abort shows this text only when
                // the confirmation setting is on.
                Abort("Something unforeseen went wrong - sorry for the inconvenience!\n\nThe system reports the following error:\n" + ex.Message);
            }
        }

        static void GetOutlookApplication()
        {
            try
            {
                Trace.WriteLine("About to get Outlook app - " + _stopWatch.ElapsedMilliseconds + " ms elapsed");
                // Creating the Application object attaches to Outlook through COM; any failure
                // aborts, since nothing else can work without it.
                _outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                Trace.WriteLine("Done getting Outlook app - " + _stopWatch.ElapsedMilliseconds + " ms elapsed");
            }
            catch
            {
                Abort("Cannot access Outlook!");
            }
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside the quoted literal of a DASL like
        /// filter, e.g. Bob's becomes Bob''s. A null passes through unchanged.
        /// </summary>
        static string EscapeSearchString(string str)
        {
            if (str == null)
                return str;
            return str.Replace("'", "''");
        }

        /// <summary>
        /// Searches the default Tasks folder for subjects containing _strSubject, sorts the hits by
        /// subject in ascending order and records their count. Returns null when no subject was
        /// collected.
        /// </summary>
        static Microsoft.Office.Interop.Outlook.Items GetAndSearchOutlookTasksFolder()
        {
            if (_strSubject != string.Empty)
            {
                _outlookTasksFolder = _outlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderTasks);
                
                // The % wildcards on both sides make this a substring match, so "milk" also finds
                // "Buy milk today".
                string strSearch = "@SQL=\"urn:schemas:httpmail:subject\" like '%" + EscapeSearchString(_strSubject) + "%'";
                Items itemsFound = _outlookTasksFolder.Items.Restrict(strSearch);
                itemsFound.Sort("Subject", false);
                _NrTasksWithGivenSubject = itemsFound.Count;
                return itemsFound;
            }
            else
                return null;
        }

        /// <summary>
        /// Looks for the text in the subjects of both the default Tasks and Calendar folders.
        /// Exactly one hit overall is returned at once and no hits give null. More than one,
        /// including one of each kind, opens TasksForm for the user to choose, and anything but OK
        /// gives null. The return type is object because the result may be either kind of item.
        /// </summary>
        static object SelectOutlookItem(string strSearch)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder tasksFolder = _outlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderTasks);
            Microsoft.Office.Interop.Outlook.MAPIFolder appointmentsFolder = _outlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            string strSearchString = "@SQL=\"urn:schemas:httpmail:subject\" like '%" + EscapeSearchString(strSearch) + "%'";
            Items tasksFound = tasksFolder.Items.Restrict(strSearchString);
            Items appointmentsFound = appointmentsFolder.Items.Restrict(strSearchString);
            int nrTasksFound = tasksFound.Count;
            int nrAppointmentsFound = appointmentsFound.Count;

            if (nrTasksFound == 0 && nrAppointmentsFound == 0)
                return null;
            else
            {
                // Both first items are fetched before the count checks; only the one whose folder
                // had the single hit is returned.
                TaskItem firstTaskFound = (TaskItem)tasksFound.GetFirst();
                AppointmentItem firstAppointmentFound = (AppointmentItem)appointmentsFound.GetFirst();

                if (nrTasksFound == 1 && nrAppointmentsFound == 0)
                    return firstTaskFound;
                else if (nrAppointmentsFound == 1 && nrTasksFound == 0)
                    return firstAppointmentFound;
                else
                {
                    // Gets both result lists, so the user can choose between tasks and
                    // appointments in one list.
                    TasksForm selForm = new TasksForm(tasksFound, appointmentsFound);
                    DialogResult res = selForm.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        return selForm.SelectedTask;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same substring search over the subject property of the default Contacts folder. One hit
        /// is returned directly, several go to ContactsForm, and no hit or a choice other than OK
        /// gives null.
        /// </summary>
        static ContactItem SelectContact(string strSearch)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder contactsFolder = _outlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            string strSearchString = "@SQL=\"urn:schemas:httpmail:subject\" like '%" + EscapeSearchString(strSearch) + "%'";
            Items contactsFound = contactsFolder.Items.Restrict(strSearchString);
            int nrContactsFound = contactsFound.Count;

            if (nrContactsFound == 0)
                return null;
            else
            {
                ContactItem firstContactFound = (ContactItem)contactsFound.GetFirst();

                var contact = new Redemption.SafeContactItemClass();
                contact.Item = firstContactFound;

                if (nrContactsFound == 1)
                    return firstContactFound;
                else
                {
                    ContactsForm selForm = new ContactsForm(contactsFound);
                    DialogResult res = selForm.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        return selForm.SelectedContact;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Ends the program with Abort in every case, after opening the chosen contact or, when
        /// none matched or none was chosen, after showing nothing.
        /// </summary>
        static void DisplayContacts(string strSearch)
        {
            ContactItem contactToDisplay = SelectContact(strSearch);
            if (contactToDisplay != null)
                contactToDisplay.Display(false);
            Abort();
        }

        /// <summary>
        /// Searches one folder, offers to open its matches, then recurses into each subfolder in
        /// turn, so the whole tree below the Inbox is visited depth first.
        /// </summary>
        static void DisplayMailsinFolder(MAPIFolder folder, string strSearch)
        {
            string strSearchString = string.Empty;
            string strEscapedSearch = EscapeSearchString(strSearch);

            // The checks run in order and each overwrites the filter, so with several mail
            // switches the body search wins over subject, and subject over sender. The body filter
            // matches the text in either the subject or the plain-text body.
            if (_bDisplayMailFrom)
                strSearchString = "@SQL=\"urn:schemas:httpmail:fromname\" like '%" + strEscapedSearch + "%'";
            if (_bDisplayMailSubject)
                strSearchString = "@SQL=\"urn:schemas:httpmail:subject\" like '%" + strEscapedSearch + "%'";
            if (_bDisplayMailBody)
                strSearchString = "@SQL=\"urn:schemas:httpmail:subject\" like '%" + strEscapedSearch + "%'" +
                    " OR \"urn:schemas:httpmail:textdescription\" like '%" + strEscapedSearch + "%'";

            Items itemsFound = folder.Items.Restrict(strSearchString);
            // Descending by ReceivedTime, so the newest match is opened first.
            itemsFound.Sort("ReceivedTime", true);
            int nrMailsFound = itemsFound.Count;

            if (nrMailsFound > 0)
            {
                // A folder is offered only when its first sorted match is a MailItem; otherwise
                // its matches are skipped, but its subfolders are still searched.
                if (itemsFound.GetFirst() as Microsoft.Office.Interop.Outlook.MailItem != null)
                {
                    MailItem firstMailFound = (Microsoft.Office.Interop.Outlook.MailItem)itemsFound.GetFirst();

                    // Shows the folder path from the "Inbox" segment onwards, with the encoded
                    // "%2F" turned back into a slash.
                    string strFolderPath = folder.FullFolderPath.Substring(folder.FullFolderPath.IndexOf("Inbox"));
                    strFolderPath = strFolderPath.Replace("%2F", "/");

                    DialogResult result = MessageBox.Show("Folder: " + strFolderPath +
                        "\n\nFound " + nrMailsFound.ToString() + " matches for \"" + strSearch + "\"\n\nDisplay?",
                        "Folder: " + folder.FullFolderPath, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    // Cancel ends the whole program; No only skips this folder and moves on to its
                    // subfolders.
                    if (result == DialogResult.Cancel)
                        Abort();
                    if (result == DialogResult.Yes)
                    {
                        // Display(true) is modal, so each mail must be closed before the next
                        // match opens. The loop stops at the end of the list or at the first item
                        // that is not a MailItem.
                        while (firstMailFound != null)
                        {
                            try
                            {
                                firstMailFound.Display(true);
                            }
                            catch (Exception ex)
                            {
                                Abort(ex.Message);
                            }

                            firstMailFound = itemsFound.GetNext() as Microsoft.Office.Interop.Outlook.MailItem;
                            if (firstMailFound == null)
                                break;
                        }
                    }
                }
            }

            // Runs whether or not this folder had matches or the user answered No.
            foreach (MAPIFolder subFolder in folder.Folders)
            {
                DisplayMailsinFolder(subFolder, strSearch);
            }
        }

        /// <summary>
        /// Runs on the thread started in DisplayMails; MessageBox.Show blocks that thread until the
        /// user clicks OK.
        /// </summary>
        static void ShowMayTakeAWhile()
        {
            MessageBox.Show("Now searching your Inbox - this may take a while ...",
                _strMessageBoxCaption);
        }

        /// <summary>
        /// Searches the Inbox and all of its subfolders, using the subject text as the term to
        /// find, then reports completion and ends the program.
        /// </summary>
        static void DisplayMails()
        {
            MAPIFolder inboxFolder = _outlookApplication.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            // The "may take a while" notice runs on its own thread. The search waits until it is
            // closed: under Mono, Windows Forms crashes when two threads draw windows at once.
            Thread mayTakeAWhileThread = new Thread(new ThreadStart(ShowMayTakeAWhile));
            mayTakeAWhileThread.Start();
            mayTakeAWhileThread.Join();

            // _strSubject holds the trimmed words that were not switch values, used here as the
            // search text.
            DisplayMailsinFolder(inboxFolder, _strSubject);

            MessageBox.Show("Finished searching Inbox and all subfolders",
                _strMessageBoxCaption);
            Abort();
        }

        /// <summary>
        /// Builds the text shown in the confirmation dialog for delete, update or
        /// save-as-appointment. Tasks show only start and due dates, while appointments show full
        /// start and end date-times. Both list priority and categories and add a warning when the
        /// item recurs.
        /// </summary>
        static string GetTaskOrAppointmentDescription(object outlookItem)
        {
            TaskItem potentialTask = null;
            AppointmentItem potentialAppointment = null;
            GetReferenceToTaskOrAppointment(outlookItem, ref potentialTask, ref potentialAppointment);

            string desc = string.Empty;

            if (potentialTask != null)
            {
                string strPriority = string.Empty;
                // Any importance outside these three cases leaves the priority text empty.
                switch (potentialTask.Importance)
                {
                    case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal:
                        strPriority = "Normal";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh:
                        strPriority = "High";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow:
                        strPriority = "Low";
                        break;
                }

                string strStart = "None";
                // Compares the date part with Outlook's empty-date value, so a task with no start
                // date reads "None".
                if (potentialTask.StartDate.Date != new DateTime(4501, 1, 1))
                    strStart = potentialTask.StartDate.ToShortDateString();

                desc = "TASK" +
                    "\nSubject: " + potentialTask.Subject +
                    "\n\nStart date: " + strStart +
                    "\nDue date: " + potentialTask.DueDate.ToShortDateString() +
                    "\nPriority: " + strPriority +
                    "\nCategories: " + potentialTask.Categories;

                if (potentialTask.IsRecurring)
                    desc = desc + "\n\nPLEASE NOTE THAT THIS IS A RECURRING TASK!";
            }
            if (potentialAppointment != null)
            {
                string strPriority = string.Empty;
                switch (potentialAppointment.Importance)
                {
                    case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal:
                        strPriority = "Normal";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh:
                        strPriority = "High";
                        break;
                    case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow:
                        strPriority = "Low";
                        break;
                }

                string strStart = "None";
                // Here the whole formatted start text is compared with the literal, so "None"
                // appears only when ToString yields exactly that text.
                if (potentialAppointment.Start.ToString() != @"01-01-4501")
                    strStart = potentialAppointment.Start.ToString();

                desc = "APPOINTMENT" +
                    "\nSubject: " + potentialAppointment.Subject +
                    "\n\nStart date: " + strStart +
                    "\nDue date: " + potentialAppointment.End.ToString() +
                    "\nPriority: " + strPriority + 
                    "\nCategories: " + potentialAppointment.Categories;

                if (potentialAppointment.IsRecurring)
                    desc = desc + "\n\nPLEASE NOTE THAT THIS IS A RECURRING APPOINTMENT!";
            }

            return desc;
        }

        /// <summary>
        /// Tries the cast to TaskItem first and falls back to AppointmentItem; any other item type
        /// aborts. A null input casts to TaskItem without error, so task becomes null, appointment
        /// is left as it was, and the caller's own null check decides.
        /// </summary>
        static void GetReferenceToTaskOrAppointment(object outlookItem, ref TaskItem task, ref AppointmentItem appointment)
        {
            try
            {
                task = (TaskItem)outlookItem;
            }
            catch
            {
                try
                {
                    appointment = (AppointmentItem)outlookItem;
                }
                catch
                {
                    Abort("This item is neither a task nor an appointment");
                }
            }
        }

        /// <summary>
        /// Handles every command that acts on one existing item. It runs for /update, /delete and
        /// /saveasappointment, and for /display only when that is the single counted switch,
        /// because &amp;&amp; binds tighter than || and the count test applies to /display alone.
        /// The chosen item is then deleted, opened or copied and the program ends, or it is kept as
        /// the target that Main updates.
        /// </summary>
        static void UpdateDeleteDisplaySingleOutlookItem()
        {
            if (_bUpdate || _bDelete || _bSaveAsAppointment || _bDisplay && (_nrCommandLineSwitches == 1))
            {
                object potentialTaskOrAppointment = SelectOutlookItem(_strSubject);
                GetReferenceToTaskOrAppointment(potentialTaskOrAppointment, ref _taskInOutlookFolder, ref _appointmentInOutlookFolder);

                // After a search with no hit or a cancelled choice this is null, and the program
                // ends with "No task or appointment selected".
                if (potentialTaskOrAppointment != null)
                {
                    DialogResult res;
                    // A bare display needs no confirmation.
                    if (!_bDelete && !_bUpdate && !_bSaveAsAppointment)
                    {
                        res = DialogResult.Yes;
                    }
                    else
                    {
                        // Delete is checked last, so it wins over update; save-as-appointment
                        // replaces the whole question.
                        string verb = "display";
                        if (_bUpdate)
                            verb = "update";
                        if (_bDelete)
                            verb = "delete";

                        string msg = "Do you want to " + verb + " the following item (task or appointment)?\n\n";
                        if (_bSaveAsAppointment)
                            msg = "Do you want to save the following task as an appointment?\n\n";
                        string description = GetTaskOrAppointmentDescription(potentialTaskOrAppointment);
                        // Button2 makes No the default, so pressing Enter neither deletes nor
                        // changes the item.
                        res = MessageBox.Show(msg + description, _strMessageBoxCaption,
                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    }

                    if (res == DialogResult.Yes)
                    {
                        if (_taskInOutlookFolder != null)
                        {
                            // Sends Main down the task path even when a time switch was given, so
                            // an update never writes to an appointment.
                            _bAppointment = false;

                            if (_taskInOutlookFolder.IsRecurring)
                                MessageBox.Show("Please note that this is a recurring task!",
                                    _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            // Replaces the typed search text with the item's full subject, so
                            // later messages name the real item.
                            _strSubject = _taskInOutlookFolder.Subject;

                            if (_bDelete)
                            {
                                _taskInOutlookFolder.Delete();
                                Abort("Task \"" + _strSubject + "\" deleted successfully");
                            }
                            else if (_nrCommandLineSwitches > 1 || _bComplete)
                            {
                                // Reached when more switches than the action itself were counted,
                                // or with /complete alone (which counts once). The task is kept,
                                // and Main writes the new values into it instead of creating a new
                                // one.
                                _taskToBeCreatedOrUpdated = _taskInOutlookFolder;
                                _bExistingItemSelected = true;
                            }
                            else
                            {
                                // With one counted switch there is nothing to change: /update or
                                // /display alone just opens the task, and /saveasappointment
                                // copies it into a new appointment window. Both end the program.
                                if (_bSaveAsAppointment)
                                    SaveTaskAsAppointment(_taskInOutlookFolder);

                                if (!_bComplete)
                                {
                                    try
                                    {
                                        _taskInOutlookFolder.Display(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Abort(ex.Message);
                                    }
                                    Abort();
                                }
                            }
                        }
                        else if (_appointmentInOutlookFolder != null)
                        {
                            // Sends Main down the appointment path, which matters for an update.
                            _bAppointment = true;

                            if (_appointmentInOutlookFolder.IsRecurring)
                                MessageBox.Show("Please note that this is a recurring appointment!",
                                    _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            _strSubject = _appointmentInOutlookFolder.Subject;

                            if (_bDelete)
                            {
                                _appointmentInOutlookFolder.Delete();
                                Abort("Appointment \"" + _strSubject + "\" deleted successfully");
                            }
                            else if (_nrCommandLineSwitches > 1)
                            {
                                // Unlike tasks, /complete alone does not lead here: an appointment
                                // is updated only when more than one switch was counted.
                                _appointmentToBeCreatedOrUpdated = _appointmentInOutlookFolder;
                                _bExistingItemSelected = true;
                            }
                            else
                            {
                                try
                                {
                                    // With a single counted switch the appointment is only opened,
                                    // and the program then ends.
                                    _appointmentInOutlookFolder.Display(false);
                                }
                                catch (Exception ex)
                                {
                                    Abort(ex.Message);
                                }
                                Abort();
                            }
                        }
                    }
                    else if (res == DialogResult.No)
                    {
                        // No leaves the item untouched and says so; Cancel ends without a message.
                        Abort("No action taken");
                    }
                    else if (res == DialogResult.Cancel)
                    {
                        Abort();
                    }
                }
                else
                    Abort("No task or appointment selected");
            }
        }

        /// <summary>
        /// Creates a new appointment carrying over the subject, dates, importance, body,
        /// categories, mileage and billing information. It then opens it without saving and ends
        /// the program, so the user decides in the window whether to keep it. The task itself is
        /// not changed.
        /// </summary>
        static void SaveTaskAsAppointment(TaskItem task)
        {
            AppointmentItem appointment = null;
            try
            {
                appointment = (AppointmentItem)_outlookApplication.CreateItem(OlItemType.olAppointmentItem);
            }
            catch (Exception ex)
            {
                Abort("Sorry, Outlook will not allow me to create a new appointment:\n[" + ex.Message + "]");
            }

            appointment.Subject = task.Subject;
            // A task with no start date uses its due date, so start and end become the same
            // moment.
            if (task.StartDate.Date != new DateTime(4501, 1, 1))
                appointment.Start = task.StartDate;
            else
                appointment.Start = task.DueDate;
            appointment.End = task.DueDate;
            appointment.Importance = task.Importance;
            try
            {
                // If reading the task body throws, only a warning is shown and the remaining
                // fields are still copied.
                appointment.Body = task.Body;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Outlook security: no access to task body: this information may be lost if you save the appointment!\n\nSystem message: " + ex.Message,
                    _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
                appointment.Categories = task.Categories;
            appointment.Mileage = task.Mileage;
            appointment.BillingInformation = task.BillingInformation;
            
            try
            {
                appointment.Display(false);
            }
            catch (Exception ex)
            {
                Abort(ex.Message);
            }
            Abort();
        }

        /// <summary>
        /// Fills _taskToBeCreatedOrUpdated from the raw strings, creating a new task first unless
        /// an existing one was picked. Only non-empty fields are written, so an update changes just
        /// the fields given. Any parse failure aborts before SaveTaskToTasksFolder runs.
        /// </summary>
        static void SetNewTaskProperties()
        {
            // Defaults apply only to new tasks: no due date means today, and a missing start date
            // copies the due date, so "Buy milk /tom" gets start and due both tomorrow.
            if (!_bExistingItemSelected && (_strDueDate == string.Empty))
                _strDueDate = "today";
            if (!_bExistingItemSelected && (_strStartDate == string.Empty))
                _strStartDate = _strDueDate;
            // For a new task, "nodate" has by now been copied into the start date too; clearing
            // both strings means neither date is written.
            if (_strDueDate == "nodate")
            {
                _strStartDate = string.Empty;
                _strDueDate = string.Empty;
                // An existing task's dates are cleared by setting Outlook's empty date.
                if (_bExistingItemSelected)
                {
                    _taskToBeCreatedOrUpdated.StartDate = new DateTime(4501, 1, 1);
                    _taskToBeCreatedOrUpdated.DueDate = new DateTime(4501, 1, 1);
                }
            }

            try
            {
                if (!_bExistingItemSelected)
                {
                    // A new task gets the trimmed subject; an existing task keeps its own.
                    _taskToBeCreatedOrUpdated = (TaskItem)_outlookApplication.CreateItem(OlItemType.olTaskItem);
                    _taskToBeCreatedOrUpdated.Subject = ProcessSubjectString(_strSubject);
                }

                if (_strStartDate != string.Empty)
                    _taskToBeCreatedOrUpdated.StartDate = ProcessDateString(_strStartDate);
                if (_strDueDate != string.Empty)
                    _taskToBeCreatedOrUpdated.DueDate = ProcessDateString(_strDueDate);
                if (_strImportance != string.Empty)
                    _taskToBeCreatedOrUpdated.Importance = ProcessImportanceString(_strImportance);
                if (_strCategory != string.Empty)
                    _taskToBeCreatedOrUpdated.Categories = ProcessString(_strCategory);
                if (_strBody != string.Empty)
                    _taskToBeCreatedOrUpdated.Body = ProcessString(_strBody);
                // Uses the due date already written above as the day, so the order matters: /tom
                // /r 9 gives a reminder tomorrow at 09:00, and on an existing task without a new
                // due date its old due day is used.
                if (_strReminderTime != string.Empty)
                {
                    _taskToBeCreatedOrUpdated.ReminderTime = ProcessTimeString(_strReminderTime, _taskToBeCreatedOrUpdated.DueDate);
                    _taskToBeCreatedOrUpdated.ReminderSet = true;
                }
                // /complete also sets _bUpdate, so this only runs on a task picked in
                // UpdateDeleteDisplaySingleOutlookItem.
                if (_bComplete)
                    _taskToBeCreatedOrUpdated.Complete = true;
                if (_strMileage != string.Empty)
                    _taskToBeCreatedOrUpdated.Mileage = ProcessString(_strMileage);
                if (_strBillingInformation != string.Empty)
                    _taskToBeCreatedOrUpdated.BillingInformation = ProcessString(_strBillingInformation);
                if (_strRole != string.Empty)
                    _taskToBeCreatedOrUpdated.Role = ProcessString(_strRole);
                if (_strDateCompleted != string.Empty)
                    _taskToBeCreatedOrUpdated.DateCompleted = ProcessDateString(_strDateCompleted);
                // Takes a plain integer as given.
                if (_strPercentComplete != string.Empty)
                    _taskToBeCreatedOrUpdated.PercentComplete = ProcessIntString(_strPercentComplete);
                if (_strSensitivity != string.Empty)
                    _taskToBeCreatedOrUpdated.Sensitivity = ProcessSensitivityString(_strSensitivity);
                if (_strStatus != string.Empty)
                    _taskToBeCreatedOrUpdated.Status = ProcessStatusString(_strStatus);
                // ProcessHourString turns whole hours into minutes, e.g. /tot 3 stores 180.
                if (_strActualWork != string.Empty)
                    _taskToBeCreatedOrUpdated.ActualWork = ProcessHourString(_strActualWork);
                if (_strTotalWork != string.Empty)
                    _taskToBeCreatedOrUpdated.TotalWork = ProcessHourString(_strTotalWork);
                if (_strCardData != string.Empty)
                    _taskToBeCreatedOrUpdated.CardData = ProcessString(_strCardData);
                if (_strContactNames != string.Empty)
                    _taskToBeCreatedOrUpdated.ContactNames = ProcessString(_strContactNames);
                if (_strCompanies != string.Empty)
                    _taskToBeCreatedOrUpdated.Companies = ProcessString(_strCompanies);
            }
            catch (Exception ex)
            {
                Abort(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Fills _appointmentToBeCreatedOrUpdated, creating a new one first unless an existing
        /// appointment was picked. An existing appointment keeps its old length and is moved. A new
        /// one is built from the given dates and times, one hour long by default.
        /// </summary>
        static void SetNewAppointmentProperties()
        {
            if (!_bExistingItemSelected)
            {
                _appointmentToBeCreatedOrUpdated = (AppointmentItem)_outlookApplication.CreateItem(OlItemType.olAppointmentItem);
                _appointmentToBeCreatedOrUpdated.Subject = ProcessSubjectString(_strSubject);
            }

            DateTime start = new DateTime();
            DateTime end = new DateTime();

            // Only the listed combinations of the four date and time strings change the times; any
            // other mix, such as start date plus due date without times, leaves the appointment
            // where it was. When only one end is given, the other is shifted by the old length: an
            // appointment from 10:00 to 11:30 given /st 14 runs 14:00 to 15:30 on the same day.
            if (_bExistingItemSelected)
            {
                // Measured before any change, so the moved appointment keeps its length.
                TimeSpan appointmentDuration = _appointmentInOutlookFolder.End - _appointmentInOutlookFolder.Start;
                start = _appointmentInOutlookFolder.Start;
                TimeSpan startTime = _appointmentInOutlookFolder.Start.TimeOfDay;
                end = _appointmentInOutlookFolder.End;
                TimeSpan endTime = _appointmentInOutlookFolder.End.TimeOfDay;

                if ((_strStartDate != string.Empty) && (_strStartTime == string.Empty) && (_strDueDate == string.Empty) && (_strEndTime == string.Empty))
                {
                    // The new day keeps the old time of day, so /s tom moves a 10:00 appointment
                    // to 10:00 tomorrow.
                    start = ProcessDateString(_strStartDate) + startTime;
                    end = start + appointmentDuration;
                }
                else if ((_strStartDate == string.Empty) && (_strStartTime != string.Empty) && (_strDueDate == string.Empty) && (_strEndTime == string.Empty))
                {
                    start = ProcessTimeString(_strStartTime, start);
                    end = start + appointmentDuration;
                }
                else if ((_strStartDate != string.Empty) && (_strStartTime != string.Empty) && (_strDueDate == string.Empty) && (_strEndTime == string.Empty))
                {
                    start = ProcessDateString(_strStartDate);
                    start = ProcessTimeString(_strStartTime, start);
                    end = start + appointmentDuration;
                }
                else if ((_strStartDate == string.Empty) && (_strStartTime == string.Empty) && (_strDueDate != string.Empty) && (_strEndTime == string.Empty))
                {
                    end = ProcessDateString(_strDueDate) + endTime;
                    start = end - appointmentDuration;
                }
                else if ((_strStartDate == string.Empty) && (_strStartTime == string.Empty) && (_strDueDate == string.Empty) && (_strEndTime != string.Empty))
                {
                    end = ProcessTimeString(_strEndTime, end);
                    start = end - appointmentDuration;
                }
                else if ((_strStartDate == string.Empty) && (_strStartTime == string.Empty) && (_strDueDate != string.Empty) && (_strEndTime != string.Empty))
                {
                    end = ProcessDateString(_strDueDate);
                    end = ProcessTimeString(_strEndTime, end);
                    start = end - appointmentDuration;
                }
                else if ((_strStartDate == string.Empty) && (_strStartTime != string.Empty) && (_strDueDate == string.Empty) && (_strEndTime != string.Empty))
                {
                    // With both times but no dates, each end keeps its own day and only the clock
                    // time changes, so the old length is not kept.
                    start = ProcessTimeString(_strStartTime, start);
                    end = ProcessTimeString(_strEndTime, end);
                }
                else if ((_strStartDate != string.Empty) && (_strStartTime != string.Empty) && (_strDueDate != string.Empty) && (_strEndTime != string.Empty))
                {
                    start = ProcessDateString(_strStartDate);
                    start = ProcessTimeString(_strStartTime, start);
                    end = ProcessDateString(_strDueDate);
                    end = ProcessTimeString(_strEndTime, end);
                }
            }
            else
            {
                // Main reaches this for a new appointment only after /st or /et, so at least one
                // time is set. A missing date copies the other one, and with neither the
                // appointment is today.
                if ((_strStartDate == string.Empty) && (_strDueDate == string.Empty))
                    _strStartDate = "today";
                if (_strStartDate == string.Empty)
                    _strStartDate = _strDueDate;
                if (_strDueDate == string.Empty)
                    _strDueDate = _strStartDate;
                if (_strStartDate != string.Empty)
                    start = ProcessDateString(_strStartDate);
                if (_strDueDate != string.Empty)
                    end = ProcessDateString(_strDueDate);

                // Example: /tom /st 1500 gives tomorrow 15:00 to 16:00, and /et 17 alone gives
                // today 16:00 to 17:00.
                if (_strStartTime != string.Empty)
                {
                    start = ProcessTimeString(_strStartTime, start);
                    if (_strEndTime == string.Empty)
                        end = start + new TimeSpan(1, 0, 0);
                    else
                        end = ProcessTimeString(_strEndTime, end);
                }
                else
                {
                    end = ProcessTimeString(_strEndTime, end);
                    if (_strStartTime == string.Empty)
                        start = end - new TimeSpan(1, 0, 0);
                    else
                        start = ProcessTimeString(_strStartTime, start);
                }
            }

            try
            {
                // Start is written before End; an error from Outlook on either aborts with its
                // message.
                _appointmentToBeCreatedOrUpdated.Start = start;
                _appointmentToBeCreatedOrUpdated.End = end;
            }
            catch (Exception ex)
            {
                Abort(ex.Message);
            }

            if (_strImportance != string.Empty)
                _appointmentToBeCreatedOrUpdated.Importance = ProcessImportanceString(_strImportance);
            if (_strCategory != string.Empty)
                _appointmentToBeCreatedOrUpdated.Categories = ProcessString(_strCategory);
            if (_strBody != string.Empty)
                _appointmentToBeCreatedOrUpdated.Body = ProcessString(_strBody);
            if (_strMileage != string.Empty)
                _appointmentToBeCreatedOrUpdated.Mileage = ProcessString(_strMileage);
            if (_strBillingInformation != string.Empty)
                _appointmentToBeCreatedOrUpdated.BillingInformation = ProcessString(_strBillingInformation);
            if (_strSensitivity != string.Empty)
                _appointmentToBeCreatedOrUpdated.Sensitivity = ProcessSensitivityString(_strSensitivity);
            if (_strCompanies != string.Empty)
                _appointmentToBeCreatedOrUpdated.Companies = ProcessString(_strCompanies);
            // The reminder's clock time is put on the start day and turned into minutes before the
            // start, e.g. start 15:00 with /r 1430 gives 30. A reminder later than the start gives
            // a negative count, and if that assignment throws, the case gets its own message.
            if (_strReminderTime != string.Empty)
            {
                DateTime reminderTime = ProcessTimeString(_strReminderTime, _appointmentToBeCreatedOrUpdated.Start);
                TimeSpan reminderPeriod = _appointmentToBeCreatedOrUpdated.Start - reminderTime;
                try
                {
                    _appointmentToBeCreatedOrUpdated.ReminderMinutesBeforeStart = (int)reminderPeriod.TotalMinutes;
                }
                catch (Exception ex)
                {
                    if (reminderPeriod.TotalMinutes < 0)
                        Abort("The reminder time should come before the start time!");
                    else
                        Abort(ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves the task first, then signals success with a short beep and a dialog, each only
        /// when its user setting is on. The message says updated when an existing task was picked
        /// and created otherwise.
        /// </summary>
        static void SaveTaskToTasksFolder()
        {
            _taskToBeCreatedOrUpdated.Save();
            Trace.WriteLine("Done - " + _stopWatch.ElapsedMilliseconds + " ms elapsed");
            string confirmMessage = "Task \"" + _strSubject + "\" was created successfully";
            if (_bExistingItemSelected)
                confirmMessage = "Task \"" + _strSubject + "\" was updated successfully";

            if (global::OutlookQuickTask.Properties.Settings.Default.Beeps)
                Console.Beep(500, 250);

            if (global::OutlookQuickTask.Properties.Settings.Default.ConfirmationOnSuccess)
                MessageBox.Show(confirmMessage, _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Appointment counterpart of SaveTaskToTasksFolder, with the same settings and messages.
        /// </summary>
        static void SaveAppointmentToAppointmentsFolder()
        {
            _appointmentToBeCreatedOrUpdated.Save();
            Trace.WriteLine("Done - " + _stopWatch.ElapsedMilliseconds + " ms elapsed");
            string confirmMessage = "Appointment \"" + _strSubject + "\" was created successfully";
            if (_bExistingItemSelected)
                confirmMessage = "Appointment \"" + _strSubject + "\" was updated successfully";

            if (global::OutlookQuickTask.Properties.Settings.Default.Beeps)
                Console.Beep(500, 250);

            if (global::OutlookQuickTask.Properties.Settings.Default.ConfirmationOnSuccess)
                MessageBox.Show(confirmMessage, _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Walks the arguments once, maps each switch to its fields, and collects every other word
        /// into the subject or into the open multi-word field. Switches with a value take the next
        /// argument through GetArgument, which moves i past it. Afterwards it rejects conflicting
        /// combinations and a missing subject. GetTaskFromTaskFile can call it again, and the
        /// fields then keep accumulating.
        /// </summary>
        static void ProcessCommandLine(string[] args)
        {
            args = PreProcessCommandLine(args);

            for (int i = 0; i < args.Length; i++)
            {
                string arg;
                // With SlashesOptional, every word without a slash is also tried as a switch, so a
                // subject word such as "today" or "done" is taken as a switch. Words that match
                // nothing fall through to the default case with their original text.
                if ((global::OutlookQuickTask.Properties.Settings.Default.SlashesOptional) && (args[i][0] != '/'))
                    arg = "/" + args[i];
                else
                    arg = args[i];

                switch (arg)
                {
                    case "/h":
                    case "/?":
                    case "/help":
                    case "help":
                        GiveHelp();
                        break;
                    case "/disp":
                    case "/display":
                        _bDisplay = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/sub":
                    case "/subject":
                        // /subject replaces anything collected so far; the trailing space lets
                        // later bare words be appended.
                        _strSubject = GetArgument(args, ref i) + " ";
                        break;
                    case "/d":
                    case "/due":
                    case "/duedate":
                    case "/date":
                    case "/ed":
                    case "/end":
                    case "/enddate":
                        _strDueDate = GetArgument(args, ref i);
                        break;
                    case "/s":
                    case "/sd":
                    case "/start":
                    case "/startdate":
                        _strStartDate = GetArgument(args, ref i);
                        break;
                    case "/st":
                    case "/time":
                    case "/starttime":
                        _strStartTime = GetArgument(args, ref i);
                        // Any time switch turns a new item into an appointment.
                        _bAppointment = true;
                        break;
                    case "/et":
                    case "/endtime":
                        _strEndTime = GetArgument(args, ref i);
                        _bAppointment = true;
                        break;
                    case "/p":
                    case "/pri":
                    case "/priority":
                    case "/imp":
                    case "/importance":
                        _strImportance = GetArgument(args, ref i);
                        break;
                    case "/r":
                    case "/rem":
                    case "/remind":
                    case "/reminder":
                        _strReminderTime = GetArgument(args, ref i);
                        break;
                    case "/c":
                    case "/cat":
                    case "/category":
                        _strCategory = GetArgument(args, ref i);
                        // Further bare words join the category list with commas, e.g. "/c work
                        // home" gives "work,home".
                        _bBuildingCategoryString = true;
                        break;
                    case "/b":
                    case "/body":
                        // The body keeps collecting bare words, separated by spaces, until another
                        // valued switch appears.
                        _strBody = GetArgument(args, ref i) + " ";
                        _bBuildingBodyString = true;
                        break;
                    case "/m":
                    case "/mile":
                    case "/mileage":
                        _strMileage = GetArgument(args, ref i) + " ";
                        break;
                    case "/bill":
                    case "/billing":
                    case "/billinginfo":
                    case "/billinginformation":
                        _strBillingInformation = GetArgument(args, ref i) + " ";
                        _bBuildingBillingString = true;
                        break;
                    case "/role":
                        _strRole = GetArgument(args, ref i) + " ";
                        break;
                    case "/datecomplete":
                    case "/datecompleted":
                        _strDateCompleted = GetArgument(args, ref i);
                        // Task-only fields imply /update, so they edit an existing task instead of
                        // creating a new one. Besides GetArgument's count they count as /update.
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/perc":
                    case "/percent":
                    case "/percentage":
                    case "/percentcomplete":
                        _strPercentComplete = GetArgument(args, ref i);
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/complete":
                    case "/completed":
                    case "/done":
                        _bComplete = true;
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    // Counts as a switch but takes no value.
                    case "/high":
                        _strImportance = "high";
                        _nrCommandLineSwitches++;
                        break;
                    case "/sens":
                    case "/sensitivity":
                        _strSensitivity = GetArgument(args, ref i);
                        break;
                    case "/private":
                        _strSensitivity = "private";
                        _nrCommandLineSwitches++;
                        break;
                    // Day shortcuts set only the due date; for new tasks and new appointments the
                    // start date then copies it.
                    case "/nodate":
                    case "/nd":
                        _strDueDate = "nodate";
                        _nrCommandLineSwitches++;
                        break;
                    case "/tom":
                    case "/tomorrow":
                        _strDueDate = "tomorrow";
                        _nrCommandLineSwitches++;
                        break;
                    case "/today":
                        _strDueDate = "today";
                        _nrCommandLineSwitches++;
                        break;
                    case "/mon":
                    case "/monday":
                        _strDueDate = "monday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/tue":
                    case "/tuesday":
                        _strDueDate = "tuesday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/wed":
                    case "/wednesday":
                        _strDueDate = "wednesday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/thu":
                    case "/thursday":
                        _strDueDate = "thursday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/fri":
                    case "/friday":
                        _strDueDate = "friday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/sat":
                    case "/saturday":
                        _strDueDate = "saturday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/sun":
                    case "/sunday":
                        _strDueDate = "sunday";
                        _nrCommandLineSwitches++;
                        break;
                    case "/stat":
                    case "/status":
                        _strStatus = GetArgument(args, ref i);
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/actual":
                    case "/actualwork":
                        _strActualWork = GetArgument(args, ref i);
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/tot":
                    case "/total":
                    case "/totalwork":
                        _strTotalWork = GetArgument(args, ref i);
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/card":
                    case "/carddata":
                        _strCardData = GetArgument(args, ref i);
                        _bBuildingCardDataString = true;
                        break;
                    case "/cont":
                    case "/contact":
                    case "/contacts":
                    case "/contactnames":
                        _strContactNames = GetArgument(args, ref i);
                        _bBuildingContactNamesString = true;
                        break;
                    case "/comp":
                    case "/companies":
                        _strCompanies = GetArgument(args, ref i);
                        _bBuildingCompaniesString = true;
                        break;
                    case "/del":
                    case "/delete":
                        _bDelete = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/u":
                    case "/up":
                    case "/update":
                        _bUpdate = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/dc":
                    case "/displaycontact":
                    case "/displaycontacts":
                        _bDisplayContact = true;
                        break;
                    case "/ms":
                    case "/mailsub":
                    case "/mailsubject":
                        _bDisplayMailSubject = true;
                        break;
                    case "/mf":
                    case "/mailfrom":
                        _bDisplayMailFrom = true;
                        break;
                    case "/mb":
                    case "/mailbody":
                        _bDisplayMailBody = true;
                        break;
                    case "/sa":
                    case "/saveasappointment":
                        _bSaveAsAppointment = true;
                        _nrCommandLineSwitches++;
                        break;
                    case "/f":
                    case "/file":
                    case "/fromfile":
                        // Reads a stored command line from a file and parses it into the same
                        // fields.
                        GetTaskFromTaskFile(args, ref i);
                        break;
                    case "/set":
                    case "/setting":
                    case "/settings":
                        // Opens the settings dialog and ends; nothing else on the command line is
                        // acted on.
                        DoSettingsDialog();
                        Abort();
                        break;
                    case "/ver":
                    case "/version":
                        Assembly currentAssem = Assembly.GetExecutingAssembly();
                        // Shows the module file name with the assembly's version number, then
                        // ends.
                        MessageBox.Show(currentAssem.ManifestModule.Name + "  Version " + currentAssem.GetName().Version, _strMessageBoxCaption);
                        Abort();
                        break;
                    default:
                        {
                            // Without SlashesOptional, an unknown word starting with a slash is an
                            // error. With it, every word already got a slash above, so unknown
                            // words simply become text.
                            if (!global::OutlookQuickTask.Properties.Settings.Default.SlashesOptional)
                            {
                                if (args[i].StartsWith("/"))
                                {
                                    Abort("Unrecognized command switch " + args[i]);
                                }
                            }

                            // Only one building flag is set at a time, because GetArgument clears
                            // them all before each valued switch sets its own. Card data,
                            // companies and contact names add a comma before each extra word; body
                            // and billing add a trailing space.
                            if (_bBuildingCategoryString)
                                _strCategory = _strCategory + "," + args[i];
                            else if (_bBuildingBodyString)
                                _strBody = _strBody + args[i] + " ";
                            else if (_bBuildingCardDataString)
                                _strCardData = _strCardData + "," + args[i] + " ";
                            else if (_bBuildingCompaniesString)
                                _strCompanies = _strCompanies + "," + args[i] + " ";
                            else if (_bBuildingContactNamesString)
                                _strContactNames = _strContactNames + "," + args[i] + " ";
                            else if (_bBuildingBillingString)
                                _strBillingInformation = _strBillingInformation + args[i] + " ";
                            else
                                _strSubject = _strSubject + args[i] + " ";
                            break;
                        }
                }
            }

            // These checks see the totals after all arguments. /delete counts once itself, so any
            // other counted switch, even a day shortcut, is rejected with it; subject words do not
            // count.
            if (_bUpdate && _bDelete)
                Abort("You cannot update and delete at the same time!");
            if (_bDelete && _nrCommandLineSwitches > 1)
                Abort("The delete switch cannot be combined with other switches!");
            if (_bSaveAsAppointment && _nrCommandLineSwitches > 1)
                Abort("The saveasappointment switch cannot be combined with other switches!");
            // Checked before Trim: collected words always end in a space, so any word at all makes
            // this non-empty.
            if (_strSubject == string.Empty)
                Abort("Missing subject!");

            _strSubject = _strSubject.Trim();
            if (_strSubject == "$$1")
                Abort("Missing subject!");
        }

        static string[] PreProcessCommandLine(string[] args)
        {
            List<string> processedArgs = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("/@") || args[i].StartsWith("@"))
                {
                    processedArgs.Add("/category");
                    processedArgs.Add(args[i].Substring(args[i].IndexOf('@')));
                }
                else
                {
                    processedArgs.Add(args[i]);
                }
            }

            return processedArgs.ToArray();
        }

        /// <summary>
        /// Shows the usage text and ends with exit code 0 without touching Outlook.
        /// </summary>
        static void GiveHelp()
        {
            string strHelp = @"EXAMPLES:

do Buy flowers for husband /date tomorrow /priority high
do Buy flowers for wife /d tomorrow /p high
do Buy flowers /display
do Meet with Bob /tom /st 1500

COMMAND SWITCHES:

/nd /nodate
/d /due /duedate [date string]
/s /start /startdate [date string]
/st /starttime [time string]
/et /endtime [time string]
/r /rem /reminder [time string]

/c /cat /category [string]
/b /body [string]

/tot /total /totalwork [hours]
/actual /actualwork [hours]
/perc /percent /percentcomplete [0-100]
/stat /status [notstarted | inprogress | deferred | waiting | complete]
/complete
/datecompleted [date string]

/m /mile /mileage [string]
/bill /billing [string]
/cont /contacts /contactnames [string]
/comp /companies [string]
/card /carddata [string]
/role [word]

/sens /sensitivity [normal | personal | private | confidential]

/f /file /fromfile [subject]
/disp /display
/settings

/sa /saveasappointment [subject]
/displaycontact [name]

/mf /mailfrom [fromname]
/ms /mailsubject [subject]
/mb /mailbody [body]
";
            MessageBox.Show(strHelp, _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.Exit(0);
        }

        /// <summary>
        /// Copies the three stored settings into the dialog's check boxes, and writes them back and
        /// persists them only when the user confirms with OK.
        /// </summary>
        static void DoSettingsDialog()
        {
            SettingsForm dlg = new SettingsForm();
            dlg.cbBeeps.Checked = global::OutlookQuickTask.Properties.Settings.Default.Beeps;
            dlg.cbConfirmationDialogs.Checked = global::OutlookQuickTask.Properties.Settings.Default.ConfirmationOnSuccess;
            dlg.cbSlashesOptional.Checked = global::OutlookQuickTask.Properties.Settings.Default.SlashesOptional;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                global::OutlookQuickTask.Properties.Settings.Default.Beeps = dlg.cbBeeps.Checked;
                global::OutlookQuickTask.Properties.Settings.Default.ConfirmationOnSuccess = dlg.cbConfirmationDialogs.Checked;
                global::OutlookQuickTask.Properties.Settings.Default.SlashesOptional = dlg.cbSlashesOptional.Checked;
                global::OutlookQuickTask.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Collects the words after the switch, up to the next argument starting with a slash, as a
        /// search prefix. It then finds the first line of tasklist.txt that starts with it,
        /// ignoring case. That line is split on spaces and parsed by ProcessCommandLine as if
        /// typed, including its own checks. Example: "/f shop" with a line "shopping /d fri" adds
        /// subject "shopping" and due Friday.
        /// </summary>
        static void GetTaskFromTaskFile(string[] args, ref int argIndex)
        {
            if (argIndex + 1 >= args.Length)
                Abort("No value given for command switch: " + args[argIndex]);

            string strSearch = string.Empty;
            argIndex = argIndex + 1;
            while (argIndex < args.Length)
            {
                if (args[argIndex][0] == '/')
                {
                    break;
                }
                strSearch = strSearch + args[argIndex] + " ";
                argIndex = argIndex + 1;
            }
            strSearch = strSearch.Trim();
            // Steps back one, so the caller's loop increment lands on the next switch instead of
            // skipping it.
            argIndex = argIndex - 1;

            try
            {
                // Looks first for tasklist.txt in the user's Personal special folder, otherwise in
                // the current directory.
                string strFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\tasklist.txt";
                if (!System.IO.File.Exists(strFilePath))
                    strFilePath = @"tasklist.txt";
                using (StreamReader sr = new StreamReader(strFilePath))
                {
                    char[] delimiters = { ' ' };
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Prefix match, so the search text must be the start of the line, not just
                        // any part of it.
                        if (line.StartsWith(strSearch, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string[] strArgs = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            // The nested parse shares every field, so values from the file line
                            // add to or override what the outer command line set before the /f
                            // switch.
                            ProcessCommandLine(strArgs);
                            break;
                        }
                    }
                    // line is null only when the loop read to the end without finding a match.
                    if (line == null)
                        Abort("No line starting with \"" + strSearch + "\" found in file " + System.IO.Path.GetFullPath(strFilePath));
                    // The nested parse trimmed the subject; the space restores the separator, so
                    // later bare words still append cleanly.
                    _strSubject = _strSubject + " ";
                }
            }
            catch (Exception ex)
            {
                Abort("The file could not be read: " + ex.Message);
            }
        }

        /// <summary>
        /// Aborts if the switch is the last argument. Otherwise it counts the switch, closes any
        /// open multi-word field and returns the next argument, moving the caller's index past it.
        /// </summary>
        static string GetArgument(string[] args, ref int argIndex)
        {
            if (argIndex + 1 >= args.Length)
                Abort("No value given for command switch: " + args[argIndex]);

            _nrCommandLineSwitches++;

            _bBuildingCategoryString = false;
            _bBuildingBodyString = false;
            _bBuildingBillingString = false;
            _bBuildingCardDataString = false;
            _bBuildingCompaniesString = false;
            _bBuildingContactNamesString = false;

            return args[++argIndex];
        }

        /// <summary>
        /// Tries keywords relative to today first, then a plain integer as a day offset, then
        /// anything DateTime.Parse accepts; all other text aborts. Keyword and offset results are
        /// at midnight, since they start from DateTime.Today.
        /// </summary>
        static DateTime ProcessDateString(string strDate)
        {
            DateTime today = DateTime.Today;
            DateTime dtDate = today;

            switch (strDate.ToLower())
            {
                case "today":
                    dtDate = today;
                    break;
                case "tom":
                case "tomorrow":
                    dtDate = today.AddDays(1);
                    break;
                case "nw":
                case "nextweek":
                    dtDate = today.AddDays(7);
                    break;
                case "mon":
                case "monday":
                    // Weekday names give the next such day on or after today. On a Wednesday
                    // (DayOfWeek 3), "monday" first gives two days back, which is before today, so
                    // 7 days are added and the result is five days ahead; "wednesday" gives today
                    // itself.
                    dtDate = today.AddDays(1 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                case "tue":
                case "tuesday":
                    dtDate = today.AddDays(2 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                case "wed":
                case "wednesday":
                    dtDate = today.AddDays(3 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                case "thu":
                case "thursday":
                    dtDate = today.AddDays(4 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                case "fri":
                case "friday":
                    dtDate = today.AddDays(5 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                case "sat":
                case "saturday":
                    dtDate = today.AddDays(6 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                case "sun":
                case "sunday":
                    // Sunday is 0 in DayOfWeek, so this offset is never positive, and except on a
                    // Sunday the extra week is always added.
                    dtDate = today.AddDays(0 - (int)(today.DayOfWeek));
                    if (dtDate < today)
                        dtDate = dtDate.AddDays(7);
                    break;
                default:
                    int intDate;
                    // An integer is a day offset, e.g. "3" is three days from today and "-1" is
                    // yesterday.
                    if (Int32.TryParse(strDate.ToLower(), out intDate))
                    {
                        dtDate = today.AddDays(intDate);
                    }
                    else
                    {
                        try
                        {
                            // DateTime.Parse uses the current culture, so the accepted date
                            // formats follow the machine's regional settings.
                            dtDate = DateTime.Parse(strDate);
                        }
                        catch
                        {
                            Abort("Unrecognized date string: " + strDate);
                        }
                        break;
                    }
                    break;
            }

            return dtDate;
        }

        /// <summary>
        /// Maps normal, high and low onto Outlook importance, ignoring case; any other text aborts.
        /// </summary>
        static OlImportance ProcessImportanceString(string strImportance)
        {
            OlImportance impImportance = OlImportance.olImportanceNormal;

            switch (strImportance.ToLower())
            {
                case "normal":
                    impImportance = OlImportance.olImportanceNormal;
                    break;
                case "high":
                    impImportance = OlImportance.olImportanceHigh;
                    break;
                case "low":
                    impImportance = OlImportance.olImportanceLow;
                    break;
                default:
                    Abort("Unrecognized importance level: " + strImportance);
                    break;
            }

            return impImportance;
        }

        /// <summary>
        /// Maps the four sensitivity words, ignoring case; any other text aborts.
        /// </summary>
        static OlSensitivity ProcessSensitivityString(string strSensitivity)
        {
            OlSensitivity impSensitivity = OlSensitivity.olNormal;

            switch (strSensitivity.ToLower())
            {
                case "normal":
                    impSensitivity = OlSensitivity.olNormal;
                    break;
                case "personal":
                    impSensitivity = OlSensitivity.olPersonal;
                    break;
                case "private":
                    impSensitivity = OlSensitivity.olPrivate;
                    break;
                case "confidential":
                    impSensitivity = OlSensitivity.olConfidential;
                    break;
                default:
                    Abort("Unrecognized sensitivity level: " + strSensitivity);
                    break;
            }

            return impSensitivity;
        }

        /// <summary>
        /// Maps the five status words listed in the help text; any other text aborts.
        /// </summary>
        static OlTaskStatus ProcessStatusString(string strStatus)
        {
            OlTaskStatus impStatus = OlTaskStatus.olTaskNotStarted;

            switch (strStatus.ToLower())
            {
                case "notstarted":
                    impStatus = OlTaskStatus.olTaskNotStarted;
                    break;
                case "inprogress":
                    impStatus = OlTaskStatus.olTaskInProgress;
                    break;
                case "deferred":
                    impStatus = OlTaskStatus.olTaskDeferred;
                    break;
                case "waiting":
                    impStatus = OlTaskStatus.olTaskWaiting;
                    break;
                case "complete":
                    impStatus = OlTaskStatus.olTaskComplete;
                    break;
                default:
                    Abort("Unrecognized status: " + strStatus);
                    break;
            }

            return impStatus;
        }

        /// <summary>
        /// Converts with Convert.ToInt32; non-numeric or out-of-range text aborts, so the -1 start
        /// value is never returned.
        /// </summary>
        static int ProcessIntString(string strInt)
        {
            int intRes = -1;

            try
            {
                intRes = Convert.ToInt32(strInt);
            }
            catch
            {
                Abort("Cannot convert " + strInt + " to number");
            }

            return intRes;
        }

        /// <summary>
        /// Whole hours only, returned as minutes: "2" gives 120, while "1.5" is not an integer and
        /// aborts.
        /// </summary>
        static int ProcessHourString(string strHours)
        {
            int intRes = -1;

            try
            {
                int intHours = Convert.ToInt32(strHours);
                intRes = intHours * 60;
            }
            catch
            {
                Abort("Cannot convert string " + strHours + " to number");
            }

            return intRes;
        }

        static string ProcessSubjectString(string strSubject)
        {
            // Gives a name when the subject is empty; otherwise only trims.
            if (strSubject == string.Empty)
                return "Unnamed quick task";
            else
                return strSubject.Trim();
        }

        static string ProcessString(string str)
        {
            return str.Trim();
        }

        /// <summary>
        /// Accepts anything DateTime.Parse reads, otherwise an integer: 1 to 23 means whole hours
        /// (15 becomes 1500), and 100 to 2359 is read as HHMM, so 1530 becomes "15:30". Only the
        /// time of day is kept and joined to the date part of dtDate, so the caller's date wins.
        /// </summary>
        static DateTime ProcessTimeString(string strTime, DateTime dtDate)
        {
            DateTime dtTime = DateTime.Now;

            try
            {
                // Text such as "16:00" is read here; any date part it contains is dropped below.
                dtTime = DateTime.Parse(strTime);
            }
            catch
            {
                try
                {
                    int intTime = Convert.ToInt32(strTime);

                    if ((intTime > 0) && (intTime < 24))
                        intTime = intTime * 100;

                    // The bound takes 2359 itself. Values like 1575 pass this check, but
                    // DateTime.Parse then rejects "15:75" and the outer catch aborts.
                    if ((intTime >= 100) && (intTime <= 2359))
                    {
                        // Splits off the last two digits as minutes: 930 becomes "9" and "30",
                        // then "9:30".
                        string strTemp = intTime.ToString();
                        string strFirst = strTemp.Substring(0, strTemp.Length - 2);
                        string strSecond = strTemp.Substring(strTemp.Length - 2);
                        strTemp = strFirst + ":" + strSecond;
                        dtTime = DateTime.Parse(strTemp);
                    }
                    else
                        Abort("Unrecognized time string: " + strTime + "\nShould look like 16:00.");
                }
                catch
                {
                    Abort("Unrecognized time string: " + strTime + "\nShould look like 16:00.");
                }
            }

            // Keeps the hour, minute and second but the date part of dtDate, so "930" with a due
            // date puts 09:30 on that day.
            DateTime dtDateTime = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtTime.Hour, dtTime.Minute, dtTime.Second);
            return dtDateTime;
        }

        /// <summary>
        /// Ends silently with no text; both short overloads use the "error" level.
        /// </summary>
        static private void Abort()
        {
            Abort(string.Empty, "error");
        }
        static private void Abort(string str)
        {
            Abort(str, "error");
        }

        /// <summary>
        /// When the text is not empty, beeps and shows it, each depending on its user setting; info
        /// gets the lowest tone and never a dialog. Always ends the process with exit code 0, after
        /// errors too.
        /// </summary>
        static private void Abort(string str, string strLevel)
        {
            if (str != string.Empty)
            {
                int beepfreq = 4000;

                switch (strLevel)
                {
                    case "info":
                        beepfreq = 500;
                        break;
                    case "warning":
                        beepfreq = 1000;
                        break;
                    case "error":
                        beepfreq = 4000;
                        break;
                    default:
                        beepfreq = 4000;
                        break;

                }

                if (global::OutlookQuickTask.Properties.Settings.Default.Beeps)
                    Console.Beep(beepfreq, 500);
                // Shown only for warning and error levels and only when ConfirmationOnSuccess is
                // on, so with that setting off even error messages are silent.
                if (global::OutlookQuickTask.Properties.Settings.Default.ConfirmationOnSuccess && (beepfreq > 500))
                    MessageBox.Show(str, _strMessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            System.Environment.Exit(0);
        }
    }
}
