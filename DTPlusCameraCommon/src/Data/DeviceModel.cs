/*
 * A plain mutable record of one device: train, name, MAC address, test date and test result, all
 * as strings.
 */
namespace DTPlusCameraCommon.Data
{
    public class DeviceModel
    {
        public string TrainName;
        public string Name;
        public string MACAddress;
        public string TestDate;
        public string TestResult;
    }
}
