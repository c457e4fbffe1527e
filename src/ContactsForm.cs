using Microsoft.Office.Interop.Outlook;

namespace VALLAREN.OutlookQuickTask
{
    /// <summary>
    /// The same choice as TasksForm, among found contacts.
    /// </summary>
    class ContactsForm : TasksForm
    {
        public ContactsForm(Items contacts) : base("Select a contact")
        {
            foreach (ContactItem contact in contacts)
                AddItem(contact, contact.Subject);
        }

        public ContactItem SelectedContact
        {
            get { return (ContactItem)SelectedTask; }
        }
    }
}
