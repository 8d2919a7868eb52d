/*
 * Runs a WMI query over Win32_DiskDrive and returns the first serial number that is non-empty
 * after trimming, or an empty string when no drive reports one.
 */
using System.Management;

namespace JalreRix.Components
{
    public partial class HttpRequestUtil
    {
        /// <summary>
        /// 通过WMI读取硬盘序列号
        /// </summary>
        /// <returns></returns>
        private string GetDiskSerialNumber()
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive");
            foreach (ManagementObject disk in searcher.Get())
            {
                string serial = disk["SerialNumber"]?.ToString()?.Trim();
                if (!string.IsNullOrEmpty(serial))
                {
                    return serial;
                }
            }

            return string.Empty;
        }
    }
}
