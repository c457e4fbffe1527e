/*
 * A list dialog that shows one line of text per found Outlook item and hands back the item object
 * itself. AddItem fills _items and the list box in step, so a list index names the same item in
 * both, and SelectedTask reads through that index. The public constructor lists tasks before
 * appointments, each with its kind as a prefix. The protected one only builds the window, and
 * ContactsForm reuses it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace VALLAREN.OutlookQuickTask
{
    /// <summary>
    /// Lets the user pick one of several found items. OK closes with DialogResult.OK and the chosen
    /// item in SelectedTask; the first entry is chosen until another is.
    /// </summary>
    class TasksForm : Form
    {
        readonly List<object> _items = new List<object>();
        readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };

        public TasksForm(Items tasks, Items appointments) : this("Select a task or appointment")
        {
            foreach (TaskItem task in tasks)
                AddItem(task, "Task: " + task.Subject);
            foreach (AppointmentItem appointment in appointments)
                AddItem(appointment, "Appointment: " + appointment.Subject);
        }

        protected TasksForm(string caption)
        {
            Text = caption;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Right-to-left flow puts Cancel, added first, at the right edge with OK to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _list, buttons });
        }

        protected void AddItem(object item, string text)
        {
            _items.Add(item);
            _list.Items.Add(text);
            // This is set on each add, so index 0 is selected as soon as one item exists.
            _list.SelectedIndex = 0;
        }

        public object SelectedTask
        {
            get { return _items[_list.SelectedIndex]; }
        }
    }
}
