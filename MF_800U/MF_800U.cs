/*
 * Wraps native functions from MasterRD.dll and SL_Paper.dll in instance methods that drive a card
 * reader module over a serial port. The methods cover port setup, device queries, the light and
 * beeper, the module's clock and display, and contactless card steps: request, anticollision,
 * select, key authentication, value operations and 16-byte block reads and writes. Most wrappers
 * pass the shared static device number ICDEV and turn the native status code into a result, where
 * zero means success. Success gives true, a string or a value, and any other code gives false or
 * an empty string; rf_M1_readval throws instead, and rf_beep ignores the code. Card serials, keys
 * and block data cross the boundary as uppercase hex strings, converted by ToHexString and
 * ToDigitsBytes. PortNo and Baud are read only by rf_init_com.
 */
using System;
using System.Runtime.InteropServices;

namespace MF_800U
{
    public class MF_800U
    {
        #region IC卡读写
        /// <summary>
        /// Device number passed as the first argument to every native call that takes one; nothing
        /// in this class changes it, so all instances address the same device number.
        /// </summary>
        private static short ICDEV = 0x0000;
        /// <summary>
        /// Fixed count passed unchanged as the bcnt argument of every rf_anticoll call.
        /// </summary>
        private static byte BCNT = 4;
        /// <summary>
        /// Lookup table indexed by a 4-bit value, so ToHexString always produces uppercase digits.
        /// </summary>
        private static char[] hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        private int portNo;
        private Baud baud;
        /// <summary>
        /// Only the IsOpen setter changes this flag; rf_init_com and rf_closePort leave it as it
        /// is, so callers that rely on it must set it themselves.
        /// </summary>
        private bool isOpen = false;

        /// <summary>
        /// 延时
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern void Sleep(int dwMilliseconds);

        /// <summary>
        /// 动态库版本查询
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int lib_ver(ref uint pVer);

        /// <summary>
        /// 串口初始化
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_init_com(int port, int baud);

        /// <summary>
        /// 关闭串口
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_ClosePort();

        /// <summary>
        /// 查询机的机型
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_get_model(short icdev, byte[] pVersion, ref byte pLen);

        /// <summary>
        /// 机号设置
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_init_device_number(short icdev);

        /// <summary>
        /// 机号读取
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_get_device_number(ref short icdev);

        /// <summary>
        /// 选择卡类型
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_init_type(short icdev, byte type);

        /// <summary>
        /// 启动或关闭天线
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_antenna_sta(short icdev, byte model);

        /// <summary>
        /// 读写模块灯控制
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_light(short icdev, byte color);

        /// <summary>
        /// 读写模块蜂鸣器
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_beep(short icdev, byte msec);

        /// <summary>
        /// DES加密
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int des_encrypt(IntPtr szOut, IntPtr szIn, int inlen, IntPtr key, int keylen);

        /// <summary>
        /// DES解密
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int des_decrypt(IntPtr szOut, IntPtr szIn, int inlen, IntPtr key, int keylen);

        /// <summary>
        /// 读时间
        /// </summary>
        [DllImport("SL_Paper.dll")]
        private static extern int ReadTime(Int16 icdev, Byte[] pData, ref Byte pLen);

        /// <summary>
        /// 写时间
        /// </summary>
        [DllImport("SL_Paper.dll")]
        private static extern int WriteTime(Int16 icdev, Byte[] pData);

        /// <summary>
        /// 时间显示控制
        /// </summary>
        [DllImport("SL_Paper.dll")]
        private static extern int DisPlayTime(Int16 icdev, Byte bShowFlag);

        /// <summary>
        /// 显示字符串
        /// </summary>
        [DllImport("SL_Paper.dll")]
        private static extern int DisPlayString(Int16 icdev, Byte[] pData, Byte Len);

        /// <summary>
        /// 寻卡
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_request(short icdev, byte mode, ref ushort pTagType);

        /// <summary>
        /// 卡片防撞
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_anticoll(short icdev, byte bcnt, IntPtr pSnr, ref byte srcLen);

        /// <summary>
        /// 卡片选择
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_select(short icdev, IntPtr pSnr, byte srcLen, ref sbyte Size);

        /// <summary>
        /// 卡片挂起
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_halt(short icdev);

        /// <summary>
        /// M1卡密码验证
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_authentication2(short icdev, byte mode, byte secnr, IntPtr pKey);

        /// <summary>
        /// M1初始化
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_initval(short icdev, byte adr, int value);

        /// <summary>
        /// M1增值
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_increment(short icdev, byte adr, int value);

        /// <summary>
        /// M1减值
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_decrement(short icdev, byte adr, int value);

        /// <summary>
        /// M1读值
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_readval(short icdev, byte adr, ref int pValue);

        /// <summary>
        /// M1读块信息
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_read(short icdev, byte adr, IntPtr pData, ref byte pLen);

        /// <summary>
        /// M1写块
        /// </summary>
        [DllImport("MasterRD.dll")]
        private static extern int rf_M1_write(short icdev, byte adr, IntPtr pData);
        #endregion

        /// <summary>
        /// 检查设备开启状态
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// 串口号
        /// </summary>
        public int PortNo
        {
            get { return portNo; }
            set { portNo = value; }
        }

        /// <summary>
        /// 波特率
        /// </summary>
        public Baud Baud
        {
            get { return baud; }
            set { baud = value; }
        }

        /// <summary>
        /// 数组转16进制字符
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            // Each byte becomes exactly two characters, so an empty array gives an empty string.
            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                // The high nibble comes first; for example, 0x3C gives hexDigits[3] then
                // hexDigits[12], which is "3C", and {0x0A, 0xFF} gives "0AFF".
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }
            return new string(chars);
        }

        /// <summary>  
        /// 字符串转16进制字节数组  
        /// </summary>  
        public static byte[] ToDigitsBytes(string theHex)
        {
            // The byte count rounds up for odd lengths, so "ABC" gives 2 bytes and "" gives an
            // empty array.
            byte[] returnBytes = new byte[theHex.Length / 2 + (theHex.Length % 2 > 0 ? 1 : 0)];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                char ch0 = theHex[i * 2];
                // A missing last character is taken as '0', so an odd tail fills the high nibble:
                // "ABC" becomes 0xAB, 0xC0.
                char ch1 = i * 2 + 1 < theHex.Length ? theHex[i * 2 + 1] : '0';

                // Casting the char to byte keeps only its low 8 bits, so a character outside ASCII
                // may land on a digit's code.
                byte value0 = GetHexBitsValue((byte)ch0);
                byte value1 = GetHexBitsValue((byte)ch1);
                // Two nibbles are combined high then low: '3' and 'c' give (3 << 4) + 12 = 0x3C.
                returnBytes[i] = (byte)((value0 << 4) + value1);

            }
            return returnBytes;
        }
        /// <summary>
        /// Accepts '0'-'9', 'A'-'F' and 'a'-'f', so both letter cases decode alike; any other
        /// character yields 0 and raises no error.
        /// </summary>
        public static byte GetHexBitsValue(byte ch)
        {
            byte value = 0;
            if (ch <= '9' && ch >= '0')
                value = (byte)(ch - '0');
            if (ch <= 'F' && ch >= 'A')
                value = (byte)(ch - 'A' + 10);
            if (ch <= 'f' && ch >= 'a')
                value = (byte)(ch - 'a' + 10);

            return value;
        }

        /// <summary>
        /// 延时
        /// </summary>
        /// <param name="dwMilliseconds">延时时间对应1/1000秒</param>
        public void sleep(int dwMilliseconds)
        {
            // Blocks the calling thread for the given time through the kernel32 Sleep import.
            Sleep(dwMilliseconds);
        }

        /// <summary>
        /// 动态库版本查询
        /// </summary>
        public String lib_ver()
        {
            uint ver = 0x0000;

            // The version is reported only on a zero status and is rendered as a decimal number,
            // not hex.
            if ((lib_ver(ref ver)) == 0x0000)
            {
                return ver.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// 串口初始化
        /// </summary>
        public bool rf_init_com()
        {
            // The enum value is the rate itself, so Baud.baud_115200 is passed as 115200; PortNo
            // is passed unchanged.
            if (rf_init_com(this.PortNo, (int)this.Baud) == 0x00)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public bool rf_closePort()
        {
            if (rf_ClosePort() == 0x00)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 查机机型
        /// </summary>
        public String rf_get_model()
        {
            // The 255-byte buffer is the largest length a byte length field can report, so any
            // length the library returns fits.
            byte[] version = new byte[255];
            byte Length = 0;

            if (rf_get_model(ICDEV, version, ref Length) == 0x0000)
            {
                // The result looks like "MF-800U  Length 7": the model string, then its length in
                // decimal.
                return System.Text.Encoding.ASCII.GetString(version, 0, Length) + "  Length " + Length;
            }

            return string.Empty;
        }

        /// <summary>
        /// 机号设置
        /// </summary>
        /// <param name="icdev">初始为0</param>
        public bool rf_init_device_num(Int16 icdev)
        {
            // Uses the argument, not ICDEV, so this call does not change the device number used by
            // the other wrappers.
            if (rf_init_device_number(icdev) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 机号读取
        /// </summary>
        public string rf_get_device_number()
        {
            short icdev = 0;

            // The number read is only returned as a decimal string; ICDEV is not updated from it.
            if (rf_get_device_number(ref icdev) == 0x0000)
            {
                return icdev.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// 选择卡类型
        /// </summary>
        /// <param name="type">工作方式</param>
        public bool rf_init_type(WorkType type)
        {
            // The enum's byte value is what is sent; for example, WorkType.TYPE_A is sent as 0x41.
            if (rf_init_type(ICDEV, (byte)type) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 启动或关闭天线
        /// </summary>
        /// <param name="model">天线状态</param>
        public bool rf_antenna_sta(AntennaStatus model)
        {
            if (rf_antenna_sta(ICDEV, (byte)model) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 读写模块背光灯
        /// </summary>
        /// <param name="color">灯的颜色</param>
        public bool rf_light(LightColor color)
        {
            // LightColor values run from 0 (die) through 3 (yellow), and that number is what the
            // module receives.
            if (rf_light(ICDEV, (byte)color) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 读写模块蜂鸣器
        /// </summary>
        /// <param name="msec">开始鸣叫的时间</param>
        public void rf_beep(byte msec)
        {
            // The native status is not checked, so a failed beep goes unreported.
            rf_beep(ICDEV, msec);
        }

        /// <summary>
        /// 读时间
        /// </summary>
        public String ReadTime()
        {
            byte[] Data = new byte[255];
            byte Length = 0;

            if (ReadTime(ICDEV, Data, ref Length) == 0x0000)
            {
                // The returned time data is formatted in hex next to its length.
                Array.Resize(ref Data, Length);
                // With Length 7, Data is cut to 7 bytes and the result is 14 hex characters
                // followed by "  length 7".
                return ToHexString(Data) + "  length " + Length;
            }

            return string.Empty;
        }

        /// <summary>
        /// 写时间
        /// </summary>
        /// <param name="pData">时间数据</param>
        public bool WriteTime(Byte[] pData)
        {
            // The array is passed with no length, so its expected size is set by the native side.
            if (WriteTime(ICDEV, pData) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 时间显示控制
        /// </summary>
        /// <param name="bShowFlag">显示开关</param>
        public bool DisplayTime(Byte bShowFlag)
        {
            if (DisPlayTime(ICDEV, bShowFlag) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 显示字符串
        /// </summary>
        /// <param name="pData">待显示的字符串</param>
        /// <param name="pLen">字符串长度</param>
        public bool DisPlayString(Byte[] pData, Byte pLen)
        {
            // The caller supplies the length separately, and it is passed as given without a check
            // against pData.Length.
            if (DisPlayString(ICDEV, pData, pLen) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 寻卡
        /// </summary>
        public bool rf_request(RequestMode mode)
        {
            ushort TagType = 0;

            // Only the success of the call reaches the caller; the tag type written to TagType
            // stays local to this method.
            if (rf_request(ICDEV, (byte)mode, ref TagType) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 卡片防撞
        /// </summary>
        public bool rf_anticoll(ref String serialId)
        {
            byte Length = 0;

            // The serial buffer is a fixed 4 bytes, so serialId is always 8 hex characters on
            // success.
            byte[] Snr = new byte[4];
            unsafe
            {
                // Pinning keeps the array at a fixed address while the native call writes through
                // the pointer made from it.
                fixed (byte* p = Snr)
                {
                    if (rf_anticoll(ICDEV, BCNT, (IntPtr)p, ref Length) == 0x00)
                    {
                        for (int j = 0; j < Length; j++)
                        {
                            Snr[j] = Marshal.ReadByte((IntPtr)p, j);
                        }
                        // serialId is assigned only on success; on failure the caller's string
                        // keeps its previous value.
                        serialId = ToHexString(Snr);
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// 卡片选择
        /// </summary>
        /// <param name="serialId">hex string</param>
        public bool rf_select(String serialId)
        {
            sbyte Size = 0;

            // Expects hex text in the format rf_anticoll produces: 8 characters decode to 4 bytes,
            // and 4 is passed as the serial length.
            byte[] Snr = ToDigitsBytes(serialId);
            unsafe
            {
                fixed (byte* p = Snr)
                {
                    if (rf_select(ICDEV, (IntPtr)p, (Byte)Snr.Length, ref Size) == 0x00)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 卡片挂起
        /// </summary>
        public bool rf_halt()
        {
            if (rf_halt(ICDEV) == 0x0000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// M1卡密码验证
        /// </summary>
        public bool rf_M1_authentication2(KeyModel mode, Byte secnr, String key)
        {
            // The key is hex text decoded to bytes; 12 hex characters give 6 bytes, and only the
            // pointer is passed with no length.
            Byte[] keyByte = ToDigitsBytes(key);

            unsafe
            {
                fixed (byte* p = keyByte)
                {
                    // mode becomes 0x60 for Model_keyA or 0x61 for Model_keyB, and secnr is passed
                    // through unchanged.
                    if (rf_M1_authentication2(ICDEV, (byte)mode, secnr, (IntPtr)p) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// M1初始化
        /// </summary>
        public bool rf_M1_initval(Byte adr, int value)
        {
            // Returns only success or failure; reading the value back needs rf_M1_readval.
            if (rf_M1_initval(ICDEV, adr, value) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// M1增值
        /// </summary>
        public bool rf_M1_increment(Byte adr, int value)
        {
            if (rf_M1_increment(ICDEV, adr, value) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// M1减值
        /// </summary>
        public bool rf_M1_decrement(Byte adr, int value)
        {
            if (rf_M1_decrement(ICDEV, adr, value) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 读取M1值
        /// </summary>
        public int rf_M1_readval(Byte adr)
        {
            int value = 0;


            // A failed read throws, as no returned value could be told apart from a stored one.
            if (rf_M1_readval(ICDEV, adr, ref value) != 0x0000)
            {
                throw new InvalidOperationException("rf_M1_readval failed");
            }
            return value;
        }

        /// <summary>
        /// M1读块信息
        /// </summary>
        public string rf_M1_read(Byte adr)
        {
            Byte Length = 0;

            Byte[] PData = new Byte[16];

            unsafe
            {
                fixed (byte* p = PData)
                {
                    // Both a zero status and a reported length of exactly 16 are required, so a
                    // short read yields an empty string.
                    if (rf_M1_read(ICDEV, adr, (IntPtr)p, ref Length) == 0x00 && Length == 16)
                    {
                        for (int j = 0; j < Length; j++)
                        {
                            PData[j] = Marshal.ReadByte((IntPtr)p, j);
                        }

                        // A full block gives 32 uppercase hex characters, which rf_M1_write
                        // accepts back as input.
                        return ToHexString(PData);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// M1写卡
        /// </summary>
        public bool rf_M1_write(Byte adr, string Data)
        {
            // The native call gets no length and reads the block from the pointer. Data must
            // decode to a full 16 bytes (32 hex characters), or it is refused.
            Byte[] PData = ToDigitsBytes(Data);
            // The check follows the odd-length padding of ToDigitsBytes: 31 hex characters decode
            // to 16 bytes with a low nibble of 0 at the end, so they pass, while 30 decode to 15
            // and are refused.
            if (PData.Length < 16)
            {
                return false;
            }

            unsafe
            {
                fixed (byte* p = PData)
                {
                    // Pinned for the duration of the call, so the native side reads from a stable
                    // address.
                    if (rf_M1_write(ICDEV, adr, (IntPtr)p) == 0x0000)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
