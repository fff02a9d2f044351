/*
 * Wraps the native disk API calls for network boot. getNICList fills NICInfo with the machine's
 * network cards, setSelectedNIC picks one of them by hardware address, setIsEnableProp caches
 * whether network boot is already on, and setVID stores the virtual disk id. The enable methods
 * then use that cached flag to choose between reconfiguring and newly enabling, on both client and
 * server, and they send the selected card's address. Callers therefore need to run those setup
 * calls first. repairConnection retries the server link and disk refresh a few times before giving
 * up.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using DemoUI.DsApiStructure;

namespace DemoUI
{
    public class PXEBoot
    {
        /// <summary>
        /// Filled only by convertTo and never cleared, so calling getNICList twice adds every card
        /// a second time.
        /// </summary>
        private ArrayList NICInfo;
        /// <summary>
        /// Set only when setSelectedNIC finds a matching address; otherwise it keeps its previous
        /// value.
        /// </summary>
        private NIC_INFO m_selectdNIC;
        /// <summary>
        /// Cached result of isEnablePXEBoot; it decides whether the enable methods reconfigure or
        /// enable.
        /// </summary>
        private bool isRemoteBootEnabled;
        private uint VirtualID;
        /// <summary>
        /// Written only through EnableFinished; nothing in this class reads it.
        /// </summary>
        private bool enableSuccess;

        public PXEBoot()
        {
            NICInfo = new ArrayList();
            enableSuccess = false;
        }

        public void setVID(uint VID)
        {
            VirtualID = VID;
        }

        public ArrayList NICInfoProp
        {
            get
            {
                return NICInfo;
            }
        }
        public bool EnableFinished
        {
            get
            {
                return enableSuccess;
            }
            set
            {
                enableSuccess = value;
            }

        }
        public bool IsEnablePXE
        {
            get
            {
                return isRemoteBootEnabled;
            }
        }

        #region Get NICs from system
        public void getNICList()
        {
            NIC_LIST nicList = new NIC_LIST();
            GlobalCaller.g_apiCaller.getValidNICList(ref nicList);
            convertTo(nicList);
            // The native list is freed only after convertTo has copied every record into NICInfo,
            // so the managed copies stay usable afterwards.
            GlobalCaller.g_apiCaller.freeNICList(ref nicList);
        }

        /// <summary>
        /// Reads pList.count records laid out back to back from pList.nics, stepping by the
        /// marshalled size of one NIC_INFO; with a 40-byte record the third card is read at
        /// nics+80.
        /// </summary>
        private void convertTo(NIC_LIST pList)
        {
            IntPtr vPtr = pList.nics;
            NIC_INFO vnic = new NIC_INFO();
            for(int i=0;i< pList.count;i++)
            {
                vnic = (NIC_INFO)Marshal.PtrToStructure(vPtr, typeof(NIC_INFO));
                NICInfo.Add(vnic);
                vPtr = new IntPtr(vPtr.ToInt64() + Marshal.SizeOf(vnic));
            }
        }
        public void setSelectedNIC(string MACAddress)
        {
            //Mac Address format like "00-0C-BA-15-6E-3A", combine with "-"
            // Splits into at most six parts and joins them, so "00-0C-BA-15-6E-3A" becomes
            // "000CBA156E3A"; lower-case hex input never matches the upper-case form built below.
            string[] vStr = MACAddress.Split(new char[] { '-' }, 6);
            string newStr = null;
            foreach (string temp in vStr)
            {
                newStr += temp;
            }

            foreach(object snic in NICInfo)
            {
                string vStr2 = null;
                NIC_INFO vNIC = (NIC_INFO)snic;
                StringBuilder vStrBuilder = new StringBuilder();
                for (int i = 0; i < vNIC.address.mac.Length; ++i)
                {
                    //pad each byte to two hex digits
                    string temp = "00" + vNIC.address.mac[i].ToString("X");
                    // ToString("X") drops the leading zero (0x0C gives "C"), so "00C" trimmed to
                    // its last two chars gives "0C".
                    vStrBuilder.Append(temp.Substring(temp.Length - 2));
                }
                vStr2 = vStrBuilder.ToString();
                // The first card whose joined hex equals the input wins; no match leaves
                // m_selectdNIC unchanged.
                if (newStr == vStr2)
                {
                    m_selectdNIC = vNIC;
                    break;
                }
            }
        }
        #endregion
        #region PXE Boot
        public void setIsEnableProp()
        {
            isRemoteBootEnabled = GlobalCaller.g_apiCaller.isEnablePXEBoot();
        }
        /// <summary>
        /// Returns the native result code for whichever call the cached flag selects.
        /// </summary>
        public int enablePXEOnClient()
        {
            int vResult = 0;
            if (isRemoteBootEnabled)
            {
                vResult = GlobalCaller.g_apiCaller.reconfigPXEBoot(ref m_selectdNIC.address);
            }
            else
            {
                vResult = GlobalCaller.g_apiCaller.enablePXEBoot(ref m_selectdNIC.address);
            }
            return vResult;
        }
        public int enablePXEOnServer()
        {
            int vResult = 0;
            try
            {
                REMOTEBOOT_PROPERTIES vProperties = new REMOTEBOOT_PROPERTIES();
                vProperties.address = m_selectdNIC.address;
                vProperties.bootVid = VirtualID;
                vProperties.bootType = 0;
                vProperties.osType = 5;
                vProperties.timestamp = 1;
                // Sends the first address resolved for the local host name as the client IP.
                vProperties.ipAddress = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
                vProperties.useStaticIP = 0;
                if (isRemoteBootEnabled)
                {
                    vResult = GlobalCaller.g_apiCaller.setPXEBootPropertiesOnServer(ref vProperties);
                }
                else
                {
                    vResult = GlobalCaller.g_apiCaller.enablePXEBootOnServer(ref vProperties);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed host lookup, shows a warning, and the method
                // then returns -1, a failure.
                MessageBox.Show (ex.Message, GlobalCaller.g_config.getRescoureString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                vResult = -1;
            }
            return vResult;
        }

        /// <summary>
        /// Makes up to three attempts with a one-second pause after each failure and returns 0 as
        /// soon as both repair and refresh succeed; otherwise it returns the last failing code.
        /// isDiskSafeApi is true if the last failure came from refreshDiskInfo and false if it came
        /// from repairConnection.
        /// </summary>
        public int repairConnection(ref bool isDiskSafeApi)
        {
            int vResult = 0;
            //have 3 chances to try
            for (int i = 0; i < 3; ++i)
            {
                vResult = GlobalCaller.g_apiCaller.repairConnection();
                if (vResult == 0)
                {
                    vResult = GlobalCaller.g_apiCaller.refreshDiskInfo();
                    if (vResult != 0)
                    {
                        isDiskSafeApi = true;
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        return vResult;
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    isDiskSafeApi = false;
                }
            }
            return vResult;
        }
        public int disablePXEOnServer()
        {
            return GlobalCaller.g_apiCaller.disblePXEBootOnServer();
        }
        public int disablePXEOnClient()
        {
            return GlobalCaller.g_apiCaller.disablePXEBoot();
        }
        #endregion
    }
}
