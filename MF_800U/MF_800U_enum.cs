namespace MF_800U
{
    /// <summary>
    /// 波特率
    /// </summary>
    public enum Baud
    {
        /// <summary>
        /// Each member's value is the numeric rate handed straight to rf_init_com.
        /// </summary>
        baud_9600 = 9600,
        baud_14400 = 14400,
        baud_19200 = 19200,
        baud_28800 = 28800,
        baud_38400 = 38400,
        baud_57600 = 57600,
        baud_115200 = 115200
    }

    /// <summary>
    /// 选择工作方式
    /// </summary>
    public enum WorkType
    {
        /// <summary>
        /// The values are the ASCII codes for 'A', 'B', 'r', 's' and '1', sent as the card-type
        /// byte.
        /// </summary>
        TYPE_A = 0x41,
        TYPE_B = 0x42,
        AT88RF020 = 0x72,
        ST = 0x73,
        ISO15693 = 0x31
    }

    /// <summary>
    /// 天线状态
    /// </summary>
    public enum AntennaStatus
    {
        disable = 0,//0：关闭天线
        enable = 1//1：打开天线
    }

    /// <summary>
    /// 读写模块指示灯控制
    /// </summary>
    public enum LightColor
    {
        die = 0,//熄灭指示灯
        red,//红色
        green,//绿色
        yellow//黄色
    }

    /// <summary>
    /// 寻卡
    /// </summary>
    public enum RequestMode
    {
        /// <summary>
        /// Sent as the request mode byte to rf_request.
        /// </summary>
        Halt_Mode = 0x26,
        All_Mode = 0x52

    }

    /// <summary>
    /// 返回检测到的卡片类型返回值
    /// </summary>
    public enum RequestTagTpe
    {
        /// <summary>
        /// Compare these values against the tag type reported by rf_request. rf_request in this
        /// wrapper does not return it.
        /// </summary>
        ultra_light = 17408,
        Mifare_One_S50 = 1024,
        Mifare_One_S70 = 512,
        Mifare_DESFire = 17411,
        Mifare_Pro = 2048,
        Mifare_ProX = 1027,
        SHC1102 = 51
    }


    /// <summary>
    /// 密钥验证密钥类别
    /// </summary>
    public enum KeyModel
    {
        /// <summary>
        /// Sent as the authentication mode byte in rf_M1_authentication2.
        /// </summary>
        Model_keyA = 0x60,
        Model_keyB = 0x61,
    }
}
