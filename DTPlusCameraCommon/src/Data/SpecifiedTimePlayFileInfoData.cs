/*
 * Holds an initially empty, mutable list of specified-time playback file records.
 */
using System.Collections.Generic;

namespace DTPlusCameraCommon.Data
{
    public class SpecifiedTimePlayFileInfoData
    {
        public List<SpecifiedTimePlayFileInfo> FileInfoList = new List<SpecifiedTimePlayFileInfo>();
    }
}
