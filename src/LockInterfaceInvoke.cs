/*
 * Wraps a USB card encoder driven through native functions in proRFL.dll so that callers can open
 * and close the device and read, write and erase guest cards. Every public operation takes a
 * Hashtable of settings, copies it into instance fields through Assignment, then calls the native
 * functions with device handle 1. The fields and the 128-byte read buffer belong to the instance
 * and persist between calls, so a key left out of one call's table keeps the value from an earlier
 * call. Results come back as a string, "Success" or a message, while card data goes out through
 * the out parameter.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

namespace LockNameSpace
{
    /// <summary>
    /// USB锁卡器操作
    /// </summary>
    public class LockInterfaceInvoke
    {
        /// <summary>
        /// 锁卡接口DLL动态库文件名
        /// </summary>
        private string _lockInterfaceCode;
        /// <summary>
        /// 开/关锁标识(0,发卡/清卡 1,感应区读卡 3,打开锁体)
        /// </summary>
        private string _lockUnlock;
        /// <summary>
        /// 发卡张数
        /// </summary>
        private int? _lockCardNum;
        /// <summary>
        /// 楼栋
        /// </summary>
        private string _lockBuild;
        /// <summary>
        /// 楼层
        /// </summary>
        private string _lockFloor;
        /// <summary>
        /// 房间号
        /// </summary>
        private string _lockNum;
        /// <summary>
        /// 房门对应的端口号
        /// </summary>
        private string _lockCom;
        /// <summary>
        /// 离线安装信息(发卡机位置5yyyy和柜台下载的唯一标志ysetuserno)
        /// </summary>
        private string _lockInfo;
        /// <summary>
        /// 转化密码的位数
        /// </summary>
        private string _lockParam1;
        /// <summary>
        /// 离线码
        /// </summary>
        private string _lockParam2;
        private string _lockParam3;
        private string _lockParam4;
        private string _lockParam5;
        /// <summary>
        /// 锁卡生成密码用的开始时间
        /// </summary>
        private DateTime _lockBeginTime;
        /// <summary>
        /// 锁卡生成密码用的结束时间
        /// </summary>
        private DateTime _lockEndTime;
        /// <summary>
        /// 读卡函数的缓冲区大小
        /// </summary>
        byte[] buffData = new byte[128];

        /// <summary>
        /// Native entry points of proRFL.dll, marshalled with the DllImport defaults, so string
        /// arguments go out as ANSI. StringBuilder and byte[] arguments are buffers the native code
        /// writes into, sized by the caller.
        /// </summary>
        [DllImport("proRFL.dll", EntryPoint = "GetDLLVersion")]
        public static extern int GetDLLVersion(StringBuilder bufVer);

        [DllImport("proRFL.dll", EntryPoint = "initializeUSB")]
        public static extern int initializeUSB(byte d12);

        [DllImport("proRFL.dll", EntryPoint = "CloseUSB")]
        public static extern void CloseUSB(byte d12);

        [DllImport("proRFL.dll", EntryPoint = "Buzzer")]
        public static extern int Buzzer(int d12, byte t);

        [DllImport("proRFL.dll", EntryPoint = "GuestCard")]
        public static extern int GuestCard(int d12, int dlsCosID, int CardNo, int dai, byte LLock, byte pdoors, string BDate, string EDate, string LockNo, StringBuilder cardHexStr);

        [DllImport("proRFL.dll", EntryPoint = "GuestCard1")]
        public static extern int GuestCard1(int d12, int dlsCosID, int CardNo, int dai, byte LLock, byte pdoors, string BDate, string EDate, string LockNo, StringBuilder cardHexStr);

        /// <summary>
        /// Fills the caller's array with the raw card data; here it is always the shared 128-byte
        /// buffData, which is never cleared between reads.
        /// </summary>
        [DllImport("proRFL.dll", EntryPoint = "ReadCard")]
        public static extern int ReadCard(int d12, Byte[] buffData);

        /// <summary>
        /// Takes the raw buffer just filled by ReadCard rather than a hex string built from it.
        /// </summary>
        [DllImport("proRFL.dll", EntryPoint = "CardErase")]
        public static extern int CardErase(int d12, int dlsCoID, Byte[] cardHexStr);

        [DllImport("proRFL.dll", EntryPoint = "LimitCard")]
        public static extern int LimitCard(int d12, int dlsCoID, byte CardNo, byte dai, byte[] BDate, byte[] LCard, StringBuilder cardHexStr);

        [DllImport("proRFL.dll", EntryPoint = "GetCardTypeByCardDataStr")]
        public static extern int GetCardTypeByCardDataStr(Byte[] cardHexStr, Byte[] CardType);

        [DllImport("proRFL.dll", EntryPoint = "GetGuestLockNoByCardDataStr")]
        public static extern int GetGuestLockNoByCardDataStr(int dlsCoID, Byte[] cardHexStr, Byte[] LockNo);

        [DllImport("proRFL.dll", EntryPoint = "GetGuestETimeByCardDataStr")]
        public static extern int GetGuestETimeByCardDataStr(int dlsCoID, string cardHexStr, string ETime);
        
        /// <summary>
        /// 参数赋值
        /// </summary>
        /// <param name="paramInfo"></param>
        public void Assignment(Hashtable paramInfo)
        {
            //参数赋值
            foreach (DictionaryEntry paramFromMP in paramInfo)
            {
                // Keys are matched by object Equals, so string keys must match exactly, including
                // case; keys not listed here are ignored and the fields they would set keep their
                // previous values.
                if (paramFromMP.Key.Equals("LockInterfaceCode"))
                {
                    // Calling ToString on a null value throws NullReferenceException, so every key
                    // handled this way needs a non-null value; only LockCardNum has a null
                    // fallback.
                    _lockInterfaceCode = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockUnlock"))
                {
                    _lockUnlock = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockCardNum"))
                {
                    // A null value falls back to 0, so LockCardNum = null gives a card number of
                    // 0, and "3" converts to 3; non-numeric text throws FormatException.
                    _lockCardNum = Convert.ToInt32(paramFromMP.Value ?? 0);
                }
                else if (paramFromMP.Key.Equals("LockBuild"))
                {
                    _lockBuild = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockFloor"))
                {
                    _lockFloor = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockNum"))
                {
                    _lockNum = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockCom"))
                {
                    _lockCom = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockInfo"))
                {
                    _lockInfo = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockParam1"))
                {
                    _lockParam1 = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockParam2"))
                {
                    _lockParam2 = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockParam3"))
                {
                    _lockParam3 = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockParam4"))
                {
                    _lockParam4 = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockParam5"))
                {
                    _lockParam5 = paramFromMP.Value.ToString();
                }
                else if (paramFromMP.Key.Equals("LockBeginTime"))
                {
                    // Convert.ToDateTime parses strings with the current culture and turns null
                    // into DateTime.MinValue.
                    _lockBeginTime = Convert.ToDateTime(paramFromMP.Value);
                }
                else if (paramFromMP.Key.Equals("LockEndTime"))
                {
                    _lockEndTime = Convert.ToDateTime(paramFromMP.Value);
                }
            }
        }
        

        /// <summary>
        /// 读感应区卡
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="cardData"></param>
        /// <returns></returns>
        public string ReadLockCard(Hashtable paramInfo, out string cardData)
        {
            //参数赋值
            Assignment(paramInfo);

            string result = "Success";
            int resultCode;
            byte d12 = 1;
            cardData = null;

            // _lockInfo carries the number passed as the first ID argument to the native calls; a
            // null string converts to 0, and non-numeric text throws before any device access.
            int dlsCosID = Convert.ToInt32(_lockInfo);
            // Eight bytes receive the guest lock number decoded from the card data.
            byte[] LockNo = new byte[8];

            // Only a zero return counts as a successful read; any other code goes into the failure
            // message.
            resultCode = ReadCard(d12, buffData);
            if (resultCode == 0)
            {
                //获取宾客房号
                int iRetU = GetGuestLockNoByCardDataStr(dlsCosID, buffData, LockNo);
                // Return codes 1, 2 and 3 each map to their own message; on 0 the lock number is
                // returned through cardData.
                if (iRetU == 0)
                {
                    // Encoding.Default decodes all eight bytes, so unused trailing zero bytes
                    // become '\0' characters in the returned room number.
                    string GuestRoomNo = System.Text.Encoding.Default.GetString(LockNo);
                    cardData = GuestRoomNo;
                    result = "Success";
                }
                else if (iRetU == 1)
                    result = "数据串无效";
                else if (iRetU == 2)
                    result = "非本酒店卡";
                else if (iRetU == 3)
                    result = "不是宾客卡";

            }
            else
                result = "读卡失败,错误代码" + resultCode.ToString();

            return result;
        }

        /// <summary>
        /// 制作感应区卡
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="cardData"></param>
        /// <returns></returns>
        public string MakeLockCard(Hashtable paramInfo, out string cardData)
        {
            //参数赋值
            Assignment(paramInfo);

            byte d12 = 1;

            int dlsCosID = Convert.ToInt32(_lockInfo);
            int iRetU, CardNo, iRetRead;

            byte dai = 0, LLock = 0, pdoors = 0;
            string LockNo, BDate, Etime;
            string result = "Success";

            LockNo = _lockNum;
            // Begin time is always the current clock time, not _lockBeginTime; the yyMMddHHmm
            // format gives ten digits, for example 14:05 ends in "1405".
            BDate = System.DateTime.Now.ToString("yyMMddHHmm");
            // If LockEndTime was never supplied, _lockEndTime is DateTime.MinValue and formats as
            // "0101010000".
            Etime = _lockEndTime.ToString("yyMMddHHmm");

            // Capacity 128 is the room the native GuestCard call has to write its output string.
            StringBuilder cardHexStr = new StringBuilder(128);
            cardData = null;
            // Convert.ToInt32 of a null int? yields 0, so a missing or null LockCardNum writes
            // card number 0.
            CardNo = Convert.ToInt32(_lockCardNum);
            dai = 0;//卡代码 
            LLock = 0;   //卡中止使用标志
            pdoors = 0;  //卡有效开启方向
            //0:制客人密码卡
            iRetRead = ReadCard(d12, buffData);
            // A failed read returns before GuestCard is called, so nothing is written to the card.
            if (iRetRead != 0)
            {
                result = "读卡失败,错误代码" + iRetRead.ToString();
                return result;
            }
            else
            {
                String cardDataStr = System.Text.Encoding.Default.GetString(buffData);
                // The decoded buffer must begin with the six characters "551501"; anything else is
                // reported as no card on the reader and writing is skipped.
                if (cardDataStr.Substring(0, 6) != "551501")
                {
                    result = "发卡器的感应区无卡,请检查!";
                    return result;
                }
            }//end if 卡器的感应区无卡
            // Writes the guest card using the lock number, the two ten-digit times and zeros for
            // card code, stop flag and opening direction.
            iRetU = GuestCard(d12, dlsCosID, CardNo, dai, LLock, pdoors, BDate, Etime, LockNo, cardHexStr);
            if (iRetU == 0)
            {
                // The buzzer sounds only after a successful write; its return value is ignored.
                Buzzer(d12, 20);
                // The string the native call wrote into cardHexStr is handed back to the caller.
                cardData = cardHexStr.ToString();
                result = "Success";
            }
            else
            {
                result = "制卡失败,错误代码" + iRetU.ToString();
            }

            return result;
        }

        /// <summary>
        /// 清卡
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="cardData"></param>
        /// <returns></returns>
        public string ClearLockCard(Hashtable paramInfo, out string cardData)
        {
            //参数赋值
            Assignment(paramInfo);

            //发卡参数定义
            string result = "Success";
            int iRetU = 0, iRetRead;

            byte d12 = 1;
            cardData = "";
            int dlsCoID = Convert.ToInt32(_lockInfo);
            // The read result is kept but not checked until after the prefix test below.
            iRetRead = ReadCard(d12, buffData);
            string cardDataStr = System.Text.Encoding.Default.GetString(buffData);

            // The prefix test runs before the read result is examined, so when the buffer lacks
            // the "551501" prefix the no-card message is returned even if the read itself also
            // failed.
            if (cardDataStr.Substring(0, 6) != "551501")
            {
                result = "发卡器的感应区无卡,请检查!";
                return result;
            }

            if (iRetRead == 0)
            {
                // Erases the card described by the raw bytes just read.
                iRetU = CardErase(d12, dlsCoID, buffData);

                if (iRetU == 0)
                {
                    Buzzer(d12, 20);
                    result = "Success";
                }
                else
                {
                    result = "清卡失败,错误代码" + iRetU.ToString();
                }
            }
            else
            {
                // Reports the read error code when the read failed but the buffer still began with
                // the expected prefix.
                result = "清卡失败,获取卡片数据失败错误代码" + iRetRead.ToString();
            }

            return result;
        }

        /// <summary>
        /// 开打发卡机设备
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="cardData"></param>
        /// <returns></returns>
        public string InitDevice(Hashtable paramInfo, out string cardData)
        {
            //参数赋值
            Assignment(paramInfo);

            //发卡参数定义
            byte d12 = 1;
            cardData = null;
            int iRetU;
            // Opens the device with handle 1, the same handle every other method here uses; only a
            // zero return counts as success.
            iRetU = initializeUSB(d12);

            if (iRetU == 0)
            {
                return "Success";
            }
            else
                return "打开USB失败";
        }

        /// <summary>
        /// 关闭发卡机设备
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="cardData"></param>
        /// <returns></returns>
        public string DisposeDevice(Hashtable paramInfo, out string cardData)
        {
            //参数赋值
            Assignment(paramInfo);

            //发卡参数定义
            byte d12 = 1;
            cardData = null;
           
            // CloseUSB returns nothing, so this method reports "Success" regardless of what the
            // native close did.
            CloseUSB(d12);

            return "Success";
        }


    }
}
