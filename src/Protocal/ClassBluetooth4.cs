namespace DT_171H.Protocal
{
    /// <summary>
    /// 蓝牙4.0适配器(HCI 串口)的命令与应答。命令: 01 + 操作码(低字节在前) + 参数长度 + 参数;
    /// 事件: 04 FF 长度 + 事件码(低字节在前) + 状态 + ...。记录仪特征值句柄 0x0015, 其通知开关 0x0016。
    /// 记录仪命令分两次写: 先 20 字节, 再 11 字节, 都在偏移 8 处。
    /// </summary>
    public class ClassBluetooth4
    {
        //GAP_DeviceInit: 中心角色, 最多5个扫描结果, IRK 与 CSRK 全0, 签名计数1
        public string _device_init_string = "01 00 FE 26 08 05 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 01 00 00 00";
        //GAP_GetParam: 连接间隔最小值、最大值、从机延迟、监督超时
        public byte[] _get_interval_min_byte = { 0x01, 0x31, 0xFE, 0x01, 0x15 };
        public byte[] _get_interval_max_byte = { 0x01, 0x31, 0xFE, 0x01, 0x16 };
        public byte[] _get_latency_byte = { 0x01, 0x31, 0xFE, 0x01, 0x1A };
        public byte[] _get_timeout_byte = { 0x01, 0x31, 0xFE, 0x01, 0x19 };
        //GAP_DeviceDiscoveryRequest: 全部发现, 主动扫描, 不用白名单
        public byte[] _discovery_byte = { 0x01, 0x04, 0xFE, 0x03, 0x03, 0x01, 0x00 };
        //GAP_EstablishLinkRequest 的前7字节, 后接6字节地址
        public byte[] _con_bluetooth_byte = { 0x01, 0x09, 0xFE, 0x09, 0x00, 0x00, 0x00 };
        //GATT_WriteCharValue: 打开句柄 0x0015 的通知
        public byte[] _con_bluetooth_send_byte = { 0x01, 0x92, 0xFD, 0x06, 0x00, 0x00, 0x16, 0x00, 0x01, 0x00 };
        //GAP_TerminateLinkRequest
        public byte[] _discon_bluetooth_byte = { 0x01, 0x0A, 0xFE, 0x03, 0x00, 0x00, 0x13 };

        //记录仪命令的第一次写(20字节): 实时读数、查询下载头、下载全部、设置
        public byte[] sendRealTimeBytes1 = GattWrite(20, 0x06);
        public byte[] sendSelectInfoBytes = GattWrite(20, 0x04);
        public byte[] sendDownloadBytes = GattWrite(20, 0x07);
        public byte[] sendSettingBytes = GattWrite(20, 0x00);
        //第二次写(11字节)
        public byte[] sendRealTimeBytes2 = GattWrite(11, 0x00);

        //GAP_DeviceInit 的命令状态和 GAP_DeviceInitDone(适配器地址 B4 4E 2C 32 5A 0D)
        public byte[] re_device_init1_byte = { 0x04, 0xFF, 0x06, 0x7F, 0x06, 0x00, 0x00, 0xFE, 0x00 };
        public byte[] re_device_init2_byte = { 0x04, 0xFF, 0x2C, 0x00, 0x06, 0x00, 0x0D, 0x5A, 0x32, 0x2C, 0x4E, 0xB4, 0x1B, 0x00, 0x04,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        //GAP_GetParam 的应答: 间隔 0x0050, 延迟 0, 超时 0x07D0
        public byte[] re_get_interval_byte = { 0x04, 0xFF, 0x08, 0x7F, 0x06, 0x00, 0x31, 0xFE, 0x02, 0x50, 0x00 };
        public byte[] re_get_latency_byte = { 0x04, 0xFF, 0x08, 0x7F, 0x06, 0x00, 0x31, 0xFE, 0x02, 0x00, 0x00 };
        public byte[] re_get_timeout_byte = { 0x04, 0xFF, 0x08, 0x7F, 0x06, 0x00, 0x31, 0xFE, 0x02, 0xD0, 0x07 };

        //建立连接: 命令状态(成功/失败), GAP_EstablishLink(中间是地址), GAP_LinkParamUpdate
        public string re_establish1string = "04 FF 06 7F 06 00 09 FE 00";
        public string re_establish1string_fail = "04 FF 06 7F 06 01 09 FE 00";
        public string re_establish2_1string = "04 FF 13 05 06 00 00";
        public string re_establish2_3string = "00 00 50 00 00 00 D0 07 00";
        public string re_establish3string = "04 FF 0B 07 06 00 00 00 50 00 00 00 D0 07";

        //每次写特征值的两个应答: 命令状态, ATT_WriteRsp
        public string re_con_bluetooth_send_1 = "04 FF 06 7F 06 00 92 FD 00";
        public string re_con_bluetooth_send_2 = "04 FF 06 13 05 00 00 00 00";

        //9字节实时读数的通知头 ATT_HandleValueNotification
        public string re_realtime_string = "04 FF 11 1B 05 00 00 00 0B 15 00";

        //写句柄 0x0015, 值长 len, 值以 01 cmd 开头
        private static byte[] GattWrite(int len, byte cmd)
        {
            byte[] bytes = new byte[8 + len];
            byte[] head = { 0x01, 0x92, 0xFD, (byte)(4 + len), 0x00, 0x00, 0x15, 0x00 };
            head.CopyTo(bytes, 0);
            if (cmd != 0)
            {
                bytes[8] = 0x01;
                bytes[9] = cmd;
            }
            return bytes;
        }
    }
}
