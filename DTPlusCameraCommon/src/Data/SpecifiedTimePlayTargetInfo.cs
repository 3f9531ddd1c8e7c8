/*
 * Pairs a download file record with its start time, and parses that time from a raw file name.
 */
using System;
using System.Linq;

namespace DTPlusCameraCommon.Data
{
    /// <summary>
    /// 逆算用の統合データライブラリ
    /// </summary>
    public class SpecifiedTimePlayTargetInfo
    {
        public DateTime startDtInfo { get; private set; }

        public DLFileInfo fInfo { get; private set; }

        public SpecifiedTimePlayTargetInfo(DateTime dt_, DLFileInfo fi_)
        {
            startDtInfo = dt_;
            fInfo = fi_;
        }

        /// <summary>
        /// Uses the last two '_' tokens. Characters 0–1, 2–3 and 4–5 of the second-to-last give
        /// year (with "20" prepended), month and day; the same positions in the last token give
        /// hour, minute and second. Anything after six characters, such as an extension, is
        /// ignored. Fewer than two tokens or six characters, non-digits, or an impossible date all
        /// throw.
        /// </summary>
        public static DateTime CreateDateTimeFromRawName(String fileName_)
        {
            String[] splitData = fileName_.Split('_');
            //後ろから2つ目の値が年月日、最後の値が時分秒

            var year = Int32.Parse("20" + splitData[splitData.Count() - 2].Substring(0, 2));
            var month = Int32.Parse(splitData[splitData.Count() - 2].Substring(2, 2));
            var day = Int32.Parse(splitData[splitData.Count() - 2].Substring(4, 2));
            var hour = Int32.Parse(splitData[splitData.Count() - 1].Substring(0, 2));
            var min = Int32.Parse(splitData[splitData.Count() - 1].Substring(2, 2));
            var sec = Int32.Parse(splitData[splitData.Count() - 1].Substring(4, 2));
            return new DateTime(year, month, day, hour, min, sec);
        }
    }
}
