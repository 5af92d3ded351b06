/*
 * Holds system metrics as the server's text, with drive details nested and created up front.
 */
namespace Dortanex.Mobile.Common
{
    public class SysInfoDTO
    {
       public string CPUUsage;
        public string AvailableRAM;
        public string CommittedRAM;

        public DriveInfoDTO DriveInfo = new DriveInfoDTO();
    }

    public class DriveInfoDTO
    {
        public string Drive;
        public string TotalSize;
        public string AvailableSpace;
    }
}
