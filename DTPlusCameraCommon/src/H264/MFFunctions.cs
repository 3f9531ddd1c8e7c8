/*
 * Wraps a native H.264-to-YUV decoder library through P/Invoke and limits it to one active session
 * at a time. Init waits for any earlier session to be closed, marks the decoder as in use, then
 * initializes the native side. Raw H.264 goes in through InputH264RawData, decoded frames come out
 * through FetchYUVData, and Close releases the native session and clears the in-use flag. Each
 * native call reports its outcome through the resultCode reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.H264
{
    public static class MFFunctions
    {
        /// <summary>
        /// 結果コード
        /// </summary>
        public enum MFResultCode
        {
            /// <summary>
            /// Success = 0,
            /// </summary>
            Success = 0,

            /// <summary>
            /// NeedMoreData = 1
            /// </summary>
            NeedMoreData = 1,

            /// <summary>
            /// NotInitialized = 2
            /// </summary>
            NotInitialized = 2,

            /// <summary>
            /// CantInputData = 3,
            /// </summary>
            CantInputData = 3,

            /// <summary>
            /// AlreadyInitialized = 4
            /// </summary>
            AlreadyInitialized = 4,

            /// <summary>
            /// Error = 99,
            /// </summary>
            Error = 99,
        }

        [DllImport("H264ToYUVTranscoder.Dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void SetLogDir(
            [MarshalAs(UnmanagedType.LPStr)] String dirPath);

        /// <summary>
        /// Set by Init and cleared by Close; while it is true, another Init waits.
        /// </summary>
        private static bool UsedMF = false;

        /// <summary>UsedMF の確認と設定を排他するためのロック</summary>
        private static readonly object mfLock = new object();

        [DllImport("H264ToYUVTranscoder.Dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
        private static extern void InitMF(
            [MarshalAs(UnmanagedType.I4)] uint width,
            [MarshalAs(UnmanagedType.I4)] uint height,
            [MarshalAs(UnmanagedType.I4)] uint fps,
            ref IntPtr resultCode);

        /// <summary>
        /// While the decoder is in use, polls the flag once a second under mfLock. It sleeps after
        /// each of the first four failed checks and throws MFInitializeError on the fifth, about
        /// four seconds in. Other Init callers block on the lock meanwhile. Close doesn't take the
        /// lock, which is what lets a waiting Init see the flag cleared. The native Init runs after
        /// the lock is released.
        /// </summary>
        public static void Init(UInt32 width, UInt32 height, UInt32 fps, ref IntPtr resultCode)
        {

            int retryCount = 0;
            lock (mfLock)
            {
                while(true)
                {
                    LogUtil.Info("MediaFoundation 初期化のリトライ:" + retryCount);
                    if (UsedMF)
                    {
                        ++retryCount;

                        if (5 <= retryCount)
                        {
                            throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.MFInitializeError);
                        }

                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    break;
                }

                UsedMF = true;
            }
            InitMF(width, height, fps, ref resultCode);
            System.Threading.Thread.Sleep(100); //ここでやってる処理毎に入る処理時間が異なるため（遅くすると変換失敗数が減る）
        }

        [DllImport("H264ToYUVTranscoder.Dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InputH264RawData(
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Byte[] recvData,
            [MarshalAs(UnmanagedType.I4)] uint recvDataLength,
            ref IntPtr resultCode);

        /// <summary>
        /// The output buffer is marshalled as 1920 × 1080 × 3 / 2 bytes: one 1920×1080 frame in
        /// 4:2:0 layout, that is, a full-size luma plane plus two quarter-size chroma planes.
        /// </summary>
        [DllImport("H264ToYUVTranscoder.Dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FetchYUVData(
            [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1920 * 1080 * 3 / 2)] Byte[] outputData,
            ref IntPtr resultCode);

        [DllImport("H264ToYUVTranscoder.Dll", EntryPoint = "Close", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CloseMF();

        /// <summary>
        /// Clears the flag only after the native close returns, so a waiting Init proceeds only
        /// once the native session is shut down.
        /// </summary>
        public static void Close()
        {
            CloseMF();
            UsedMF = false;
        }

        [DllImport("H264ToYUVTranscoder.Dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Flush();
    }
}
