using System;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using DemoUI;

namespace ExpressNotify
{
    /// <summary>
    /// Define a utility class for message notification
    /// </summary>
    public class NotifyUtility
    {
        // Constructor: does nothing right now
        public NotifyUtility() {}

        // Output debug information for this application
        public static void DbgOutput( string strInformation )
        {
        }
    }

    /// <summary>
    ///  Define the data information for each event/alarm message acknowledgment
    /// </summary>
    public class EventItem
    {
        // Construcor
        public EventItem( DemoUI.DsApiStructure.DS_ENUM_EVENTTYPE type, Int32 time, string description )
        {
            // Set value of each property
            m_eventType = type;
            getLocalTime( time, out m_strDate, out m_strTime );
            m_strDescription = description;
        }

        // Get local date and time according to time in seconds
        private void getLocalTime( Int32 timeInSeconds, out string localDate, out string localTime )
        {
            // find local time according to time in seconds
            IntPtr timeResult = DsApiWrapper.localtime(ref timeInSeconds);
            DemoUI.DsApiStructure.TM timeStructure = (DemoUI.DsApiStructure.TM)Marshal.PtrToStructure(timeResult, typeof(DemoUI.DsApiStructure.TM));

            // Change time format to local one
            int nYear = timeStructure.tm_year + 1900;
            int nMonth = timeStructure.tm_mon + 1;
            int nDay = timeStructure.tm_mday;
            int nHour = timeStructure.tm_hour;
            int nMinu = timeStructure.tm_min;
            int nSecd = timeStructure.tm_sec;

            // get local date
            StringBuilder dtResult = new StringBuilder();
            dtResult.Append(nMonth).Append("/").Append(nDay).Append("/").Append(nYear);
            localDate = dtResult.ToString();

            // Locate user setting
            DateTimeFormatInfo lcFormat = CultureInfo.CurrentCulture.DateTimeFormat;

            // Determine time format according to format setting
            dtResult = new StringBuilder();
            if (lcFormat.LongTimePattern.IndexOf("tt") >= 0)
            {
                if (timeStructure.tm_hour >= 12)
                {
                    if (timeStructure.tm_hour > 12)
                    {
                        nHour -= 12;
                    }
                    dtResult.Append("PM ");
                }
                else
                {
                    dtResult.Append("AM ");
                }

                if (timeStructure.tm_hour == 0)
                {
                    nHour = 12; /* midnight */
                }

                dtResult.Append(ConcatZeroToDigit(nHour)).Append(":").Append(ConcatZeroToDigit(nMinu)).Append(":").Append(ConcatZeroToDigit(nSecd));
            }
            else
            {
                dtResult.Append(ConcatZeroToDigit(nHour)).Append(":").Append(ConcatZeroToDigit(nMinu)).Append(":").Append(ConcatZeroToDigit(nSecd));
            }
            localTime = dtResult.ToString();
        }

        private string ConcatZeroToDigit(int digit)
        {
            StringBuilder result = new StringBuilder();
            result.Append("00").Append(digit);

            string resultString = result.ToString();
            return resultString.Substring(resultString.Length - 2, 2);
        }

        /// Event Type, maybe is an alarm type is better
        public DemoUI.DsApiStructure.DS_ENUM_EVENTTYPE EventType
        {
            get { return m_eventType; }
            set { m_eventType = value; }
        }

        /// Event Date
        public string Date
        {
            get { return m_strDate; }
            set { m_strDate = value; }
        }

        /// Event Time
        public string Time
        {
            get { return m_strTime; }
            set { m_strTime = value; }
        }

        /// Event Description
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }

        /// different members for this class
        private DemoUI.DsApiStructure.DS_ENUM_EVENTTYPE m_eventType;
        private string m_strDate;
        private string m_strTime;
        private string m_strDescription;
    }
}
