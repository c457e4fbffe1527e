// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook). Outlook is a host program
// that can't run here and its interop assembly needs COM, so this keeps Tasks, Calendar, Contacts and
// the Inbox with its subfolders in one XML file: the path in OUTLOOK_STORE, else outlook.xml in the
// home folder. Only the members that the program and its forms call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox, olFolderCalendar, olFolderContacts, olFolderTasks }
    public enum OlItemType { olAppointmentItem, olTaskItem }
    public enum OlImportance { olImportanceLow, olImportanceNormal, olImportanceHigh }
    public enum OlSensitivity { olNormal, olPersonal, olPrivate, olConfidential }
    public enum OlTaskStatus { olTaskNotStarted, olTaskInProgress, olTaskComplete, olTaskWaiting, olTaskDeferred }

    public class Application
    {
        internal static readonly string StorePath = Environment.GetEnvironmentVariable("OUTLOOK_STORE") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "outlook.xml");
        internal static XDocument Store;

        public Application()
        {
            Store = File.Exists(StorePath) ? XDocument.Load(StorePath) : new XDocument(new XElement("Store"));
        }

        /// <summary>
        /// The type argument is ignored and each call returns a new NameSpace; Outlook's
        /// GetNamespace accepts only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return new NameSpace();
        }

        public object CreateItem(OlItemType type)
        {
            return type == OlItemType.olTaskItem ? (object)new TaskItem(null) : new AppointmentItem(null);
        }
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return MAPIFolder.Named(folder.ToString().Substring("olFolder".Length));
        }
    }

    public class MAPIFolder
    {
        internal readonly XElement Element;

        MAPIFolder(XElement element, string fullFolderPath)
        {
            Element = element;
            FullFolderPath = fullFolderPath;
        }

        internal static MAPIFolder Named(string name)
        {
            XElement element = Application.Store.Root.Elements("Folder").FirstOrDefault(f => (string)f.Attribute("Name") == name);
            if (element == null)
                Application.Store.Root.Add(element = new XElement("Folder", new XAttribute("Name", name)));
            return new MAPIFolder(element, @"\\Outlook\" + name);
        }

        public string FullFolderPath { get; private set; }

        public Items Items
        {
            get { return new Items(Element.Elements().Where(e => e.Name != "Folder").Select(OutlookItem.Wrap)); }
        }

        public IEnumerable<MAPIFolder> Folders
        {
            get
            {
                return Element.Elements("Folder").Select(f =>
                    new MAPIFolder(f, FullFolderPath + @"\" + ((string)f.Attribute("Name")).Replace("/", "%2F")));
            }
        }
    }

    public class Items : IEnumerable
    {
        // The DASL properties that the program's @SQL= filters name, and the item fields they read.
        static readonly Dictionary<string, string> Fields = new Dictionary<string, string>
        {
            { "subject", "Subject" }, { "fromname", "SenderName" }, { "textdescription", "Body" }
        };

        List<OutlookItem> items;
        int position;

        internal Items(IEnumerable<OutlookItem> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Keeps the items for which any of the filter's "field" like '%text%' terms (joined by OR)
        /// holds, as a case-insensitive substring match.
        /// </summary>
        public Items Restrict(string filter)
        {
            // Only "urn:schemas:httpmail:" like '%…%' terms are read. Outlook evaluates the whole
            // DASL filter, but here AND, = and any other condition are ignored. A filter with no
            // such term keeps no item, and a field outside Fields throws KeyNotFoundException.
            var terms = Regex.Matches(filter, @"""urn:schemas:httpmail:(\w+)"" like '%((?:[^']|'')*)%'").Cast<Match>()
                .Select(m => new { Field = Fields[m.Groups[1].Value], Text = m.Groups[2].Value.Replace("''", "'") }).ToList();
            return new Items(items.Where(item => terms.Any(term =>
                ((string)item.Element.Attribute(term.Field) ?? "").IndexOf(term.Text, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        public void Sort(string property, bool descending)
        {
            // property must be the exact name of a public property of the item's class, read by
            // reflection. Outlook's Sort also takes a name in brackets such as "[ReceivedTime]",
            // which here finds no property.
            Func<OutlookItem, object> key = item => item.GetType().GetProperty(property).GetValue(item);
            items = (descending ? items.OrderByDescending(key) : items.OrderBy(key)).ToList();
        }

        public object GetFirst()
        {
            position = 0;
            return GetNext();
        }

        public object GetNext()
        {
            return position < items.Count ? items[position++] : null;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// An item is an element of the store; each property is an attribute of the same name. A date
    /// that was never set reads as 4501-01-01, Outlook's empty date.
    /// </summary>
    public abstract class OutlookItem
    {
        protected static readonly DateTime None = new DateTime(4501, 1, 1);
        static readonly Dictionary<string, Func<XElement, OutlookItem>> Kinds = new Dictionary<string, Func<XElement, OutlookItem>>
        {
            { "TaskItem", e => new TaskItem(e) }, { "AppointmentItem", e => new AppointmentItem(e) },
            { "ContactItem", e => new ContactItem(e) }, { "MailItem", e => new MailItem(e) }
        };

        internal readonly XElement Element;

        protected OutlookItem(XElement element)
        {
            Element = element ?? new XElement(GetType().Name);
        }

        internal static OutlookItem Wrap(XElement element)
        {
            return Kinds[element.Name.LocalName](element);
        }

        protected T Get<T>(T empty, [CallerMemberName] string name = null)
        {
            string value = (string)Element.Attribute(name);
            if (value == null)
                return empty;
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), value);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            Element.SetAttributeValue(name, value is DateTime
                ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public string Subject { get { return Get(""); } set { Set(value); } }
        public string Body { get { return Get(""); } set { Set(value); } }
        public string Categories { get { return Get(""); } set { Set(value); } }
        public string Companies { get { return Get(""); } set { Set(value); } }
        public string Mileage { get { return Get(""); } set { Set(value); } }
        public string BillingInformation { get { return Get(""); } set { Set(value); } }
        public OlImportance Importance { get { return Get(OlImportance.olImportanceNormal); } set { Set(value); } }
        public OlSensitivity Sensitivity { get { return Get(OlSensitivity.olNormal); } set { Set(value); } }
        public bool IsRecurring { get { return Get(false); } }

        /// <summary>
        /// A new task is saved into Tasks and a new appointment into the Calendar.
        /// </summary>
        public void Save()
        {
            if (Element.Parent == null)
                MAPIFolder.Named(this is TaskItem ? "Tasks" : "Calendar").Element.Add(Element);
            Application.Store.Save(Application.StorePath);
        }

        public void Delete()
        {
            // The element leaves the store and the file is saved at once; Outlook's Delete moves
            // the item to Deleted Items instead.
            Element.Remove();
            Application.Store.Save(Application.StorePath);
        }

        /// <summary>
        /// In place of Outlook's item window: the item's kind and fields on standard output.
        /// </summary>
        public void Display(bool modal)
        {
            // modal is ignored and no window opens; every stored attribute is written, in store
            // order, on its own line after two spaces.
            Console.WriteLine(GetType().Name);
            foreach (XAttribute field in Element.Attributes())
                Console.WriteLine("  " + field.Name + ": " + field.Value);
        }
    }

    public class TaskItem : OutlookItem
    {
        internal TaskItem(XElement element) : base(element) { }

        public DateTime StartDate { get { return Get(None); } set { Set(value); } }
        public DateTime DueDate { get { return Get(None); } set { Set(value); } }
        public DateTime DateCompleted { get { return Get(None); } set { Set(value); } }
        public DateTime ReminderTime { get { return Get(None); } set { Set(value); } }
        public bool ReminderSet { get { return Get(false); } set { Set(value); } }
        public bool Complete { get { return Get(false); } set { Set(value); } }
        public int PercentComplete { get { return Get(0); } set { Set(value); } }
        public OlTaskStatus Status { get { return Get(OlTaskStatus.olTaskNotStarted); } set { Set(value); } }
        public int ActualWork { get { return Get(0); } set { Set(value); } }
        public int TotalWork { get { return Get(0); } set { Set(value); } }
        public string Role { get { return Get(""); } set { Set(value); } }
        public string CardData { get { return Get(""); } set { Set(value); } }
        public string ContactNames { get { return Get(""); } set { Set(value); } }
    }

    public class AppointmentItem : OutlookItem
    {
        internal AppointmentItem(XElement element) : base(element) { }

        public DateTime Start { get { return Get(None); } set { Set(value); } }
        public DateTime End { get { return Get(None); } set { Set(value); } }

        public int ReminderMinutesBeforeStart
        {
            get { return Get(15); }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("ReminderMinutesBeforeStart", "The value must not be negative.");
                Set(value);
            }
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(XElement element) : base(element) { }
    }

    public class MailItem : OutlookItem
    {
        internal MailItem(XElement element) : base(element) { }

        public DateTime ReceivedTime { get { return Get(None); } }
    }
}
