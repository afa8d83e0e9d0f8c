namespace ZenbeDex.Models
{
    /// <summary>
    /// 寄存器地址
    /// </summary>
    public enum RegisterAddress : ushort
    {
        Reserved = 0x00,//Reserved

        #region Basic Configuration

        Address = 0x03,//飞行器地址, 动态分配的
        HeartBeat = 0x04,  //心跳
        FlightMode = 0x0A, //飞行器状态, 0x40 解锁，0x00 锁定（上锁），0x10 低电量

        #endregion

        #region App Control

        WifiMode = 0x0C,      //WiFi站点设置, 0x00 dongle出站点，0x01 飞机出热点
        Wifi = 0x0B,             //SSID和WIFI密码
        ArriveAlt = 0x10,        //到达高度
        RelativePosition = 0x11, //相对定位
        TargetSpeed = 0x12,      //目标速度
        TargetRotation = 0x13,   //目标旋转 
        Flip = 0x14,             //翻滚
        CurrentPosition = 0x16,  //当前位置
        CurrentPitchRollYaw = 0x19,  //当前方向
        Acceleration = 0x1B,     //当前加速度
        LED = 0x1D,              //指示灯
        WaypointRGB = 0x24,      //航点灯
        /// <summary>
        /// Light_on and Light_off share 0x26. ToString on 0x26 yields only one of the names, and a
        /// switch cannot list both as separate cases.
        /// </summary>
        Light_on = 0x26,         //灯开：0表示开，3078表不变
        Light_off = 0x26,        //灯灭：0表示灭，3078表不变
        AppControl = 0x2C,       //自稳和定高

        /// <summary>
        /// Every address here stays below 0x8000. OR-ing FlightRW.Write therefore never overlaps an
        /// address bit: 0x8000 | 0x30 = 0x8030.
        /// </summary>
        ArmDisarm = 0x30,        //上下锁
        Land = 0x31,             //降落
        TakeOff = 0x32,          //起飞
        ForceDisarm = 0x33,      //强制上锁
        MissionStart = 0x34,     //启动任务
        ScriptTransfer = 0x35,   //导航点文件传输
        TransferResult = 0x36,   //导航点文件解析结果
        PowerOff = 0x3C,         //关机
        SystemReset = 0x3D,      //系统重启
        SwitchUWBorWIFI = 0x3E,  //在UWB和WIFI模式中进行切换
        CompassOffset = 0x3F,    //指南针偏移/罗盘偏移                              
        WifiRead = 0x47,         //读SSID和WiFi密码
        CompassCalibration = 0x4E,//罗盘校准
        SetUavInformation = 0x4F,//信息修改， CCC-CC-C-C
        SyncCmd = 0x79,          //发送同步命令给从机
        SetHvelocity = 0x82,     //设置平移速度大小
        SetVvelocity = 0x83,     //设置上升速度大小                            
        SetAvelocity = 0x84,     //设置偏航速度大小
        Move = 0x85,             //飞行器平移
        MoveCir = 0x93,          //飞行器圆周运动
        MoveArc = 0x94,          //飞行器弧线运动
        YawedBaseNose = 0x88,    //变向
        #endregion

        #region App Controlled Commands, replaced by ID 0x1D with different control

        Take_photo = 0x8a, //拍照
        Tof_ranging = 0x8b,//TOF测距
        Read_qr = 0x8D,//识别二维码
        Detect_qr = 0x8e,//检测到二维码
        Read_alt = 0x91,//读取高度
        #endregion

        Clamp = 0xac,
        MarkerOnOff = 0xAE,//Marker灯开关 0-关 1-开
        Activate = 0xB1,//激活

        /// <summary>
        /// Read_band and Write_band share 0xB4 and are the same value at runtime.
        /// </summary>
        Read_band = 0xB4, //频段寄存器（读写）
        Write_band = 0xB4, //频段寄存器（读写）
    }
}
