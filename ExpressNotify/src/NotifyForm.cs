/*
 * Main runs a single NotifyForm. Its Load handler connects to the service under this machine's
 * host name and asks for events with the all-events filter and type. It adds one row per event
 * through EventItem, then frees the event list and disconnects and frees the handle. Nothing fills
 * the list again afterwards.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;

namespace ExpressNotify
{
    /// <summary>
    /// The notifier's window: lists the events of the service once, as type, date, time and description
    /// </summary>
    public class NotifyForm : Form
    {
        private ListView eventListView;

        public NotifyForm()
        {
            Text = "ExpressNotify";
            Size = new System.Drawing.Size(640, 360);
            eventListView = new ListView();
            eventListView.Dock = DockStyle.Fill;
            eventListView.View = View.Details;
            eventListView.FullRowSelect = true;
            eventListView.Columns.Add("Type", 130);
            eventListView.Columns.Add("Date", 90);
            eventListView.Columns.Add("Time", 80);
            eventListView.Columns.Add("Description", 320);
            Controls.Add(eventListView);
            Load += new EventHandler(NotifyForm_Load);
        }

        // Connect to the service, turn each of its events into an EventItem and show it
        unsafe private void NotifyForm_Load(object sender, EventArgs e)
        {
            IntPtr handle = IntPtr.Zero;
            DS_CONNECTPARAM connectParam = new DS_CONNECTPARAM();
            connectParam.clientName = Dns.GetHostName();
            int ret = DsApiWrapper.dsConnect(ref connectParam, ref handle);
            // On failure only a message is shown, and the list stays empty.
            if (ret != 0)
            {
                MessageBox.Show(this, "Cannot connect to the service (error " + ret + ").", Text);
                return;
            }

            DS_EVENTSPARAM eventsParam = new DS_EVENTSPARAM();
            eventsParam.filter = DS_ENUM_EVENTSFILTER.DS_EFILTER_ALL;
            eventsParam.eventType = DS_ENUM_EVENTTYPE.DS_EVENT_ALL;
            DS_EVENTLIST list = new DS_EVENTLIST();
            // The method is unsafe because the list is passed by address and its entries are read
            // through a raw pointer.
            if (DsApiWrapper.dsGetEventList(handle, ref eventsParam, &list) == 0)
            {
                // list.list points to nCount DS_EVENT structures laid out back to back.
                DS_EVENT* events = (DS_EVENT*)list.list;
                for (int i = 0; i < list.nCount; i++)
                {
                    // The description is read as an ANSI C string from unmanaged memory.
                    EventItem item = new EventItem(events[i].eventType, events[i].eventTime, Marshal.PtrToStringAnsi(events[i].description));
                    eventListView.Items.Add(new ListViewItem(new string[] { item.EventType.ToString(), item.Date, item.Time, item.Description }));
                }
                DS_EVENTLIST* pList = &list;
                // The free call takes the address of a pointer to the list, with a count of 1.
                DsApiWrapper.dsFreeEventList(&pList, 1);
            }
            // Reached whether or not the event list was read; the connection is closed before its
            // handle is freed.
            DsApiWrapper.dsDisconnect(ref handle);
            DsApiWrapper.dsFreeHandle(ref handle);
        }

        /// <summary>
        /// WinForms needs the single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new NotifyForm());
        }
    }
}
