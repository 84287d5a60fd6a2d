/*
 * Plain data holders for a device, its channels and a screen rectangle. A DeviceInfo owns a list
 * of ChannelsInfo, and a TreeNodeTag pairs one channel with its device. None of these types has
 * methods, so other code sets and reads all of their state through public fields.
 */
using System.Collections.Generic;

namespace MiveMex.Controller.Hikvision
{
    public class DeviceInfo
    {
        public string strDeviceNickName;
        public string strDeviceIP;
        public string strHttpPort;
        public string strUsername;
        public string strPassword;
        public int nChannelNum;
        public bool bIsLogin;
        public bool bIsAlarmStart;
        public int nRtspPort;
        public string strDeviceType;
        public int nSupportMetadata = -1;
        public int timeDifference;

        /// <summary>
        /// Starts as an empty list, so a new DeviceInfo has no null channel list until code assigns
        /// one.
        /// </summary>
        public List<ChannelsInfo> struChannelsInfoList = new List<ChannelsInfo>();
    }

    public class ChannelsInfo
    {
        public int nChannelType;
        public int nID;
        public string strName;
        public string strIPAddress;
        public string strManagePortNo;
        public bool bIPChannelOnline;
        public bool bZeroChannelEnable;
        public int nProxyProtocol;
        public bool bMetadata;
    }

    public class TreeNodeTag
    {
        public ChannelsInfo struChannelInfo;
        public DeviceInfo struDeviceInfo;
    }

    public class Position
    {
        public int x;
        public int y;
        public int witch;
        public int heigth;
    }
}
