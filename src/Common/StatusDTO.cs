/*
 * Carries one server's status as text. StatusService fills it, and the nested error and
 * system-info objects start non-null.
 */
using System;

namespace Dortanex.Mobile.Common
{
    public class StatusDTO
    {
        public string Version;
        public string Status;
        public string DateImported;
        public string DateExtracted;
        public string DatastoreName;
        public string Data;

        /// <summary>
        /// Holds the whole parsed JSON response, turned back into text.
        /// </summary>
        public string Content;

        public StatusErrorDTO StatusError = new StatusErrorDTO();
        public SysInfoDTO SysInfo = new SysInfoDTO();

        
    }
}
