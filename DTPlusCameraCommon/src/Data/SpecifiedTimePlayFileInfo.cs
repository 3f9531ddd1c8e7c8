/*
 * An immutable record of one file for specified-time playback. It holds name, size and time as
 * strings plus a flag for whether the file is still recording, all set once in the constructor.
 */
namespace DTPlusCameraCommon.Data
{
    public class SpecifiedTimePlayFileInfo
    {
        public string fileName { get; private set; }

        public string fileSize { get; private set; }

        public string timeInfo { get; private set; }

        public bool IsRecording { get; private set; }

        public SpecifiedTimePlayFileInfo(string fileName_, string fileSize_, string timeInfo_, bool isRecording_)
        {
            fileName = fileName_;
            fileSize = fileSize_;
            timeInfo = timeInfo_;
            IsRecording = isRecording_;
        }
    }
}
