/*
 * Wraps the native card-reader functions of MasterRD.dll and SL_Paper.dll (with kernel32 Sleep) in
 * instance methods that turn a native return code of 0 into true, a string or a value. Every
 * device call except rf_init_device_num passes the shared static device number ICDEV, and
 * anticollision also passes the static BCNT. Card data moves as hex strings. ToHexString encodes
 * native results, and ToDigitsBytes parses the serial, key and block data given to select,
 * authentication and write. The card methods follow the usual ISO 14443 order: open the port, then
 * request, anticoll to get a serial, select it, authenticate a sector, then read, write or change
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace RFID_MF_800U
{
    /// <summary>
    /// Every field is static, so all instances share one device number and one native library
    /// state; creating several instances gives no separate readers.
    /// </summary>
    public class MF_800U
    {
        /// <summary>
        /// Stays 0 throughout the shown code. rf_init_device_num takes its own argument and does
        /// not change this field.
        /// </summary>
        private static short ICDEV = 0;
        /// <summary>
        /// Passed unchanged as the bcnt argument of the native anticollision call.
        /// </summary>
        private static byte BCNT = 4;
        /// <summary>
        /// Uppercase only, so ToHexString output never contains lowercase letters.
        /// </summary>
        private static char[] hexDigits = new char[]{'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'};

        /* 基本函数*/
        [DllImport("kernel32.dll")]
        static extern void Sleep(int dwMilliseconds);
        /// <summary>
        /// The wrappers below read a native return of 0 as success. Pointer parameters are fed from
        /// arrays pinned with fixed, so the address stays valid for the whole call.
        /// </summary>
        [DllImport("MasterRD.dll")]
        static extern int lib_ver(ref UInt32 pVer);
        [DllImport("MasterRD.dll")]
        static extern int rf_init_com(Int32 port, Int32 baud);
        [DllImport("MasterRD.dll")]
        static extern int rf_ClosePort();
        [DllImport("MasterRD.dll")]
        static extern int rf_get_model(Int16 icdev, byte[] pVersion, ref byte pLen);
        [DllImport("MasterRD.dll")]
        static extern int rf_init_device_number(Int16 icdev);
        [DllImport("MasterRD.dll")]
        static extern int rf_get_device_number(ref Int16 icdev);
        [DllImport("MasterRD.dll")]
        static extern int rf_init_type(Int16 icdev, byte type);
        [DllImport("MasterRD.dll")]
        static extern int rf_antenna_sta(Int16 icdev, byte model);
        [DllImport("MasterRD.dll")]
        static extern int rf_light(Int16 icdev, byte color);
        [DllImport("MasterRD.dll")]
        static extern int rf_beep(Int16 icdev, byte msec);
        [DllImport("MasterRD.dll")]
        static extern int des_encrypt(IntPtr szOut,IntPtr szIn,Int32 inlen,IntPtr key,Int32 keylen);
        [DllImport("MasterRD.dll")]
        static extern int des_decrypt(IntPtr szOut, IntPtr szIn, Int32 inlen, IntPtr key, Int32 keylen);
        [DllImport("SL_Paper.dll")]
        static extern int ReadTime(Int16 icdev, byte[] pData, ref byte pLen);
        [DllImport("SL_Paper.dll")]
        static extern int WriteTime(Int16 icdev, byte[] pData);
        [DllImport("SL_Paper.dll")]
        static extern int DisPlayTime(Int16 icdev, byte bShowFlag);
        [DllImport("SL_Paper.dll")]
        static extern int DisPlayString(Int16 icdev, byte[] pData, byte Len);

        /* 非接基本函数*/
        [DllImport("MasterRD.dll")]
        static extern int rf_request(Int16 icdev, byte mode, ref UInt16 pTagType);
        [DllImport("MasterRD.dll")]
        static extern int rf_anticoll(Int16 icdev, byte bcnt, IntPtr pSnr,ref byte srcLen);
        [DllImport("MasterRD.dll")]
        static extern int rf_select(Int16 icdev, IntPtr pSnr, byte srcLen, ref sbyte Size);
        [DllImport("MasterRD.dll")]
        static extern int rf_halt(Int16 icdev);

        /* M1卡操作函数 */
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_authentication2(Int16 icdev, byte mode, byte secnr, IntPtr pKey);
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_initval(Int16 icdev, byte adr, Int32 value);
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_increment(Int16 icdev, byte adr, Int32 value);
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_decrement(Int16 icdev, byte adr, Int32 value);
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_readval(Int16 icdev, byte adr, ref Int32 pValue);
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_read(Int16 icdev, byte adr, IntPtr pData, ref byte pLen);
        [DllImport("MasterRD.dll")]
        static extern int rf_M1_write(Int16 icdev, byte adr, IntPtr pData);

        /// <summary>
        /// Packs two hex digits per byte, high nibble first. An odd-length string gets '0' as the
        /// missing low nibble: "ABC" gives length 2, bytes 0xAB and 0xC0. Characters that are not
        /// hex digits become nibble 0, so bad input is never rejected.
        /// </summary>
        public static byte[] ToDigitsBytes(string theHex)
        {
            byte[] _data = new byte[theHex.Length / 2 + (theHex.Length % 2 > 0 ? 1 : 0)];
            for (int n = 0; (n < _data.Length); n++)
            {
                char ch1 = theHex[n * 2];
                char ch2 = (n * 2 + 1 < theHex.Length ? theHex[n * 2 + 1] : '0');
                int i1 = GetHexBitsValue((byte)ch1);
                int i2 = GetHexBitsValue((byte)ch2);
                _data[n] = (byte)((i1 << 4) + (i2));
            }
            return _data;
        }

        /// <summary>
        /// Writes each byte as two characters, high nibble first. For example, 0x3C gives "3C". An
        /// empty array gives an empty string.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; (i < bytes.Length); i++)
            {
                int b = bytes[i];
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }
            return new string(chars);
        }

        /// <summary>
        /// Maps '0'-'9' to 0-9, 'A'-'F' to 10-15 and 'a'-'f' to 10-15. For example, 'b' is 0x62,
        /// and 0x62 - 0x57 gives 11. Any other byte returns 0, so a bad digit cannot be told apart
        /// from '0'.
        /// </summary>
        public static byte GetHexBitsValue(byte ch)
        {
            byte rv = 0;
            if ((ch <= 0x39) && (ch >= 0x30))
                rv = (byte)(ch - 0x30);
            if ((ch <= 0x46) && (ch >= 0x41))
                rv = (byte)(ch - 0x37);
            if ((ch <= 0x66) && (ch >= 0x61))
                rv = (byte)(ch - 0x57);
            return rv;
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        public void sleep(int dwMilliseconds)
        {
            Sleep(dwMilliseconds);
        }

        /// <summary>
        /// Returns the numeric version as a decimal string, or an empty string when the native call
        /// fails.
        /// </summary>
        public string lib_ver()
        {
            UInt32 version = 0;
            if (lib_ver(ref version) == 0)
            {
                return version.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The Baud enum value is the bit rate itself, so it is passed straight through as an int.
        /// </summary>
        public bool rf_init_com(Int32 PortNo, Baud baud)
        {
            int ret = rf_init_com(PortNo, (int)baud);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool rf_closePort()
        {
            int ret = rf_ClosePort();
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The 255-byte buffer covers any length a byte-sized pLen can report, so decoding pLen
        /// bytes stays inside it.
        /// </summary>
        public string rf_get_model()
        {
            byte[] pVersion = new byte[255];
            byte pLen = 0;
            int ret = rf_get_model(ICDEV, pVersion, ref pLen);
            if (ret == 0)
            {
                // The result is display text only: the model string and the reported length.
                return System.Text.Encoding.ASCII.GetString(pVersion, 0, pLen) + "  "+"Length "+ pLen.ToString() ;
            }
            else
            { 
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the caller's icdev, not ICDEV. Later wrappers keep addressing device 0 regardless.
        /// </summary>
        public bool rf_init_device_num(Int16 icdev)
        {
            int ret = rf_init_device_number(icdev);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the device number as a decimal string, or an empty string on failure.
        /// </summary>
        public string rf_get_device_number()
        {
            Int16 icdev=0;
            int ret=rf_get_device_number(ref icdev);
            if (ret == 0)
            {
                return icdev.ToString();
            }
            return string.Empty;
        }

        public bool rf_init_type(WorkType type)
        {
            int ret = rf_init_type(ICDEV, (byte)type);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool rf_antenna_sta(AntennaStatus model)
        {
            int ret = rf_antenna_sta(ICDEV, (byte)model);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool rf_light(LightColor color)
        {
            int ret = rf_light(ICDEV,(byte)color);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The native return code is ignored, so the caller cannot learn whether the beep ran.
        /// </summary>
        public void rf_beep(byte msec)
        {
            rf_beep(ICDEV, msec);
        }

        public string ReadTime()
        {
            byte[] pData = new byte[255];
            byte pLen = 0;
            int ret = ReadTime(ICDEV, pData, ref pLen);
            if (ret == 0)
            {
                // The time data is returned in hex, along with the reported length.
                Array.Resize(ref pData, pLen);
                // pData was just trimmed to pLen bytes, so the hex holds 2 × pLen digits: pLen 7
                // gives 14 digits.
                return ToHexString(pData) + "  " +"length "+ pLen.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// No length is passed, so the array goes to the native call as it is.
        /// </summary>
        public bool WriteTime(byte[] pData)
        {
            int ret = WriteTime(ICDEV, pData);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DisplayTime(byte bShowFlag)
        {
            int ret = DisPlayTime(ICDEV, bShowFlag);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Passes the string's bytes plus its length.
        /// </summary>
        public bool DisPlayString(byte[] pData, byte pLen)
        {
            // The length comes from pLen, not from pData.Length, so the two must agree.
            int ret = DisPlayString(ICDEV, pData, pLen);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The tag type the native call writes into tag is dropped; only success is reported.
        /// </summary>
        public bool rf_request(RequestMode mode)
        {
            UInt16 tag=0;
            int ret = rf_request(ICDEV, (byte)mode, ref tag);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills a 5-byte buffer through the native call, which also reports the serial length in
        /// srcLen. ToHexString then encodes all five bytes, so serialId is always 10 hex digits
        /// whatever srcLen is. serialId keeps its old value on failure.
        /// </summary>
        public  bool rf_anticoll(ref string serialId)
        {
            byte srcLen=0;
            byte[] src = new byte[5];

            unsafe 
            {
                // Pins src so the native call and the Marshal.ReadByte loop see the same memory.
                // The loop therefore copies bytes onto themselves.
                fixed(byte * ptr =src)
                {
                    int ret = rf_anticoll(ICDEV, BCNT, (IntPtr)ptr,ref srcLen);
                    if (ret == 0)
                    {
                        for (int i = 0; i < srcLen; i++)
                        {
                            src[i] = System.Runtime.InteropServices.Marshal.ReadByte((IntPtr)ptr, i);
                        }
                        serialId = ToHexString(src);
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Parses the hex serial and passes one less than its byte count as the length. For
        /// example, the 10-digit serial from rf_anticoll gives 5 bytes and length 4. The size the
        /// native call reports is discarded.
        /// </summary>
        public bool rf_select(string serialId)
        {
            sbyte Size=0;
            byte[] Snr = ToDigitsBytes(serialId);
            unsafe
            {
                fixed (byte* ptr = Snr)
                {
                    if (rf_select(ICDEV, (IntPtr)ptr, (byte)(Snr.Length - 1), ref Size) == 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Success only means the native halt returned 0.
        /// </summary>
        public bool rf_halt()
        {
            int ret=rf_halt(ICDEV);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The key string is parsed as hex. A standard Mifare key of 12 hex digits gives the 6
        /// bytes passed by pointer. The key length is not checked here, and secnr is passed through
        /// unchanged.
        /// </summary>
        public bool rf_M1_authentication2(KeyModel mode,byte secnr,string key)
        {
            byte[] pKey=ToDigitsBytes(key);
            unsafe
            {
                fixed (byte* ptr = pKey)
                {
                    if (rf_M1_authentication2(ICDEV, (byte)mode, secnr, (IntPtr)ptr) == 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// The value-block calls pass adr and the amount straight through. This one and the
        /// increment and decrement wrappers report only success, not the resulting value.
        /// </summary>
        public bool rf_M1_initval(byte adr, Int32 value)
        {
            int ret=rf_M1_initval(ICDEV, adr, value);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool rf_M1_increment(byte adr,Int32 value)
        {
            int ret = rf_M1_increment(ICDEV, adr, value);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool rf_M1_decrement(byte adr,Int32 value)
        {
            int ret = rf_M1_decrement(ICDEV, adr, value);
            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Int32 rf_M1_readval(byte adr)
        {
            Int32 pValue = 0;
            // A failed read throws, as no returned value could be told apart from a stored one.
            if (rf_M1_readval(ICDEV, adr, ref pValue) != 0)
            {
                throw new InvalidOperationException("rf_M1_readval failed");
            }
            return pValue;
        }

        /// <summary>
        /// Succeeds only when the native read reports exactly 16 bytes. The result is then 32
        /// uppercase hex digits, so an empty string always means failure.
        /// </summary>
        public string rf_M1_read(byte adr)
        {
            byte[] pData = new byte[16];
            byte pLen=0;
            unsafe
            {
                fixed (byte* ptr = pData)
                {
                    int ret = rf_M1_read(ICDEV, adr, (IntPtr)ptr, ref pLen);
                    if (ret == 0 && pLen == 16)
                    {
                        for (int i = 0; i < pLen; i++)
                        {
                            pData[i] = System.Runtime.InteropServices.Marshal.ReadByte((IntPtr)ptr, i);
                        }
                        return ToHexString(pData);
                    }
                    return string.Empty;
                }
            }
        }

        public bool rf_M1_write(byte adr, string Data)
        {
            // Fewer than 32 hex digits can't fill the 16-byte block the native write reads, so
            // such data is refused.
            byte[] pData = ToDigitsBytes(Data);
            // For example, 32 digits give 16 bytes and go through. 30 digits give 15 bytes and
            // return false without any device call. 31 digits pad to 16 bytes with a final low
            // nibble of 0 and pass.
            if (pData.Length < 16)
            {
                return false;
            }
            unsafe
            {
                fixed (byte* ptr = pData)
                {
                    if (rf_M1_write(ICDEV, adr, (IntPtr)ptr) == 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        } 

        /// <summary>
        /// Cast to a byte for the native antenna call.
        /// </summary>
        public enum AntennaStatus
        {
            disable=0,//工作线圈无效
            enable=1 //工作线圈有效
        }

        /// <summary>
        /// Cast to a byte and passed as the colour code to the native light call.
        /// </summary>
        public enum LightColor
        {
            die=0,
            red=1,
            green=2,
            yellow=3
        }

        /// <summary>
        /// Cast to a byte for rf_init_type, so every value must fit in 0-255.
        /// </summary>
        public enum WorkType
        {
            TYPE_A=65,
            TYPE_B=66,
            AT88RF020=114,
            ST=115,
            ISO15693=49
        }

        /// <summary>
        /// Cast to the mode byte for the native request call.
        /// </summary>
        public enum RequestMode
        {
            Halt_Mode=38,
            All_Mode=82
        }

        /// <summary>
        /// Cast to the mode byte of the native authentication call, which selects the key A or key
        /// B check.
        /// </summary>
        public enum KeyModel
        {
            Model_keyA=96,
            Model_keyB=97
        }

        /// <summary>
        /// Each value equals its bit rate, which lets rf_init_com pass it on unchanged.
        /// </summary>
        public enum Baud
        {
            baud_9600=9600,
            baud_14400=14400,
            baud_19200=19200,
            baud_28800=28800,
            baud_38400=38400,
            baud_57600=57600,
            baud_115200=115200
        }

        /// <summary>
        /// Holds 16-bit tag type codes, the same width as the tag value the native request reports.
        /// </summary>
        public enum RequestTagTpe
        {
            ultra_light=0x4400,
            Mifare_One_S50=0x0400,
            Mifare_One_S70=0x0200,
            Mifare_DESFire=0x4403,
            Mifare_Pro=0x0800,
            Mifare_ProX=0x0403,
            SHC1102=0x33
        }
    }
}
