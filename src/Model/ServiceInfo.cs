/*
 * ServiceInfoData holds one string. GetServiceInfoList builds a new list on every call, holding a
 * single entry taken from SystemInfo.ProcessorName.
 */
using Intel.Overclocking.SDK;
using System.Collections.Generic;

namespace HkeyTray.Model
{
    public class ServiceInfoData
    {
        public string Data { get; set; }
    }

    public class ServiceInfo
    {
        /// <summary>
        /// Element 0 is the processor name.
        /// </summary>
        public List<ServiceInfoData> GetServiceInfoList()
        {
            return new List<ServiceInfoData> { new ServiceInfoData { Data = SystemInfo.ProcessorName } };
        }
    }
}
