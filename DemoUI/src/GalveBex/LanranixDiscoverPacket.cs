/*
 * Builds and parses a fixed 175-byte discovery datagram made of ASCII text fields in fixed-width,
 * zero-padded slots plus one message-type byte. To send, a caller fills the properties and calls
 * toByteArray. To receive, it passes the bytes to fromByteArray, reads the properties, and uses
 * isValidSvrResponse to check the magic text and the response type code. Serializing and parsing
 * use the same literal offsets and widths, so a slot changed in one method has to be changed in
 * the other.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace GalveBex {
   public class LanranixDiscoverPacket {
           
     /// <summary>
     /// toByteArray sizes its buffer from this field, so it has to stay at least 175 (version
     /// offset 143 plus width 32), or the last copy runs past the end.
     /// </summary>
     public static int PACKET_SIZE = 175;  //包大小
     public static byte MSG_TYPE_GET = 0x31;  //接收Get Reveive字段
     public static byte MSG_TYPE_GET_R = 0x32;  //response字段
     public static byte MSG_TYPE_SET = 0x33;    //Set字段
     /// <summary>
     /// This is 15 characters, so it fits the 16-byte magic slot with a zero after it, and parsing
     /// gives back an equal string for the value comparison in isValidSvrResponse.
     /// </summary>
     public static string DISCOVERMAGIC = "IPSTOR DISCOVER";   //不同类型设备都统一
     public static int DEFAULT_DISCOVERPORT = 0x2d37; // 默认端口
     public static int DEFAULT_TIMEOUTCOUNT = 1; //报文timeout时间
     public static int DEFAULT_MSGINTERVAL = 1;  //报文发送间隔

     private const int   MAGIC_START = 1;
     private const int   MAGIC_SIZE = 16;

     private const int   MSGTYPE_START = 17;
     private const int   MSGTYPE_SIZE = 1;

     private const int USERNAME_START = 18;
     private const int USERNAME_SIZE = 20;

     private const int   PASSWORD_START = 38;
     private const int   PASSWORD_SIZE = 20;

     private const  int   HOSTNAME_START = 58;
     private const  int   HOSTNAME_SIZE = 20;

     private const    int   MACADDR_START = 78;
     private const    int    MACADDR_SIZE = 18;

     private const int   IPADDR_START = 96;
     private const int   IPADDR_SIZE = 16;

     private const int   NETMASK_START = 112;
     private const int   NETMASK_SIZE = 16;

     private const int GATEWAY_START = 128;
     private const int GATEWAY_SIZE = 16;    

     private const  int  VERSION_START = 144;
     private const  int  VERSION_SIZE = 32;    

     private string strMagicString = null;
     private byte bytMsgType = 0;
     private string strUserName = null;
     private string strPassword = null;
     private string strHostName = null;
     private string strMacAddress = null;
     private string strIPAddress = null;
     private string strNetMask = null;
     private string strGateway = null;
     private string strVersion = null;

     public LanranixDiscoverPacket() {
     }

     /// <summary>
     /// String inequality here compares values, not references. A reply parsed with the exact magic
     /// text and type byte 0x32 returns true; anything else returns false at the first failing
     /// check.
     /// </summary>
     public bool isValidSvrResponse {
        get {
          if(strMagicString != DISCOVERMAGIC) {
            DbgOutput("Magic string doesn't match for this packet");
            return false;
          }
          if(bytMsgType != MSG_TYPE_GET_R) {
            DbgOutput("Message type doesn't match");
            return false;
          }
          return true;
        }
     }

     private void DbgOutput(string s) {
     }

     public string MagicString {
        get { return strMagicString; }
        set { strMagicString = value; }
     }

     public byte MessageType {
        get { return bytMsgType; }
        set { bytMsgType = value; }
     }

     public string UserName {
        get { return strUserName; }
        set { strUserName = value; }
     }

     public string Password {
        get { return strPassword; }
        set { strPassword = value; }
     }

     public string HostName {
        get { return strHostName; }
        set { strHostName = value; }
     }

     public string MacAddress {
        get { return strMacAddress; }
        set { strMacAddress = value; }
     }      

     public string IPAddress {
        get { return strIPAddress; }
        set { strIPAddress = value; }
     }

     public string NetMask {
        get { return strNetMask; }
        set { strNetMask = value; }
     }

     public string Gateway {
        get { return strGateway; }
        set { strGateway = value; }
     }

     public string Version {
        get { return strVersion; }
        set { strVersion = value; }
     }        

     /// <summary>
     /// The slots are: magic 0–15, type 16, user 17–36, password 37–56, host 57–76, MAC 77–94, IP
     /// 95–110, netmask 111–126, gateway 127–142, and version 143–174. The version slot ends
     /// exactly at byte 175.
     /// </summary>
     public byte[] toByteArray() {
        byte[] sa = new byte[PACKET_SIZE];
        PacketStrToByteArray(strMagicString, sa, 0, MAGIC_SIZE);  
        sa[16]= bytMsgType;
        PacketStrToByteArray(strUserName, sa, 17, USERNAME_SIZE);
        PacketStrToByteArray(strPassword, sa, 37, PASSWORD_SIZE);
        PacketStrToByteArray(strHostName, sa, 57, HOSTNAME_SIZE);
        PacketStrToByteArray(strMacAddress, sa, 77, MACADDR_SIZE);
        PacketStrToByteArray(strIPAddress, sa, 95, IPADDR_SIZE);
        PacketStrToByteArray(strNetMask, sa, 111, NETMASK_SIZE);
        PacketStrToByteArray(strGateway, sa, 127, GATEWAY_SIZE);
        PacketStrToByteArray(strVersion, sa, 143, VERSION_SIZE);
        return sa;
     }

     /// <summary>
     /// A null string returns early, which leaves its slot as the zero bytes of the freshly
     /// allocated packet.
     /// </summary>
     private void PacketStrToByteArray(string s, byte[] sa, int pos, int length) {
        if(s == null) {
          return;
        }
        System.Text.ASCIIEncoding ASCII = new System.Text.ASCIIEncoding();
        byte[] sb = new byte[length];
        // Longer strings are cut to the slot width; for example, a 25-character host name keeps
        // its first 20 characters. Shorter strings are padded by the zeroed buffer. Characters
        // outside ASCII are encoded as '?'.
        ASCII.GetBytes(s,0,Math.Min(s.Length,length),sb,0);
        System.Array.Copy(sb,0,sa,pos,length);
     }

     /// <summary>
     /// Every field is overwritten. The array should hold at least 175 bytes, because a shorter one
     /// can throw IndexOutOfRangeException while a slot is read.
     /// </summary>
     public void fromByteArray(byte[] sa) {
        this.strMagicString = ByteArrayToPacketStr(sa,0,MAGIC_SIZE);
        this.bytMsgType = sa[16];
        this.strUserName = ByteArrayToPacketStr(sa, 17, USERNAME_SIZE);
        this.strPassword = ByteArrayToPacketStr(sa, 37, PASSWORD_SIZE);
        this.strHostName = ByteArrayToPacketStr(sa, 57, HOSTNAME_SIZE);
        this.strMacAddress = ByteArrayToPacketStr(sa, 77, MACADDR_SIZE);
        this.strIPAddress = ByteArrayToPacketStr(sa, 95, IPADDR_SIZE);
        this.strNetMask = ByteArrayToPacketStr(sa, 111, NETMASK_SIZE);
        this.strGateway = ByteArrayToPacketStr(sa, 127, GATEWAY_SIZE);
        this.strVersion = ByteArrayToPacketStr(sa,143,VERSION_SIZE);
     }

     private string ByteArrayToPacketStr(byte[] sa, int pos, int length) {
        // If no zero byte is found in the slot, the string takes the full width. For example, a
        // 16-byte slot holding the 15-character magic and then a zero gives j = 15. An all-zero
        // slot gives j = 0, so a null field that was serialized comes back as an empty string
        // rather than null.
        int j = length;
        for(int i=0;i<length;i++) {
          if(sa[i+pos]==0) {
            j=i;
            break;
          }
        }
        System.Text.ASCIIEncoding ASCII = new System.Text.ASCIIEncoding();

        byte[] sb = new byte[j];
        System.Array.Copy(sa,pos,sb,0,j);
        return ASCII.GetString(sb);
     }

   }
}
