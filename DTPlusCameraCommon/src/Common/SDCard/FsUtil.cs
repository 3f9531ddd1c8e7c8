using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace DTPlusCameraCommon.Common.SDCard
{
    /// <summary>
    /// ファイル操作ユーティリティ。
    /// </summary>
    internal class FsUtil
    {
        /// <summary>
        /// ファイルまたはデバイスを作成、またはオープンします。
        /// </summary>
        /// <param name="lpFileName">ファイル名が入った文字列へのポインタを指定します。<para />
        /// フル パス名、または、ファイル名だけを指定できます。後者の場合、カレント ディレクトリが使用されます。</param>
        /// <param name="dwDesiredAccess">アクセスモードを指定します。</param>
        /// <param name="dwShareMode">共有モードを指定します。</param>
        /// <param name="SecurityAttributes">セキュリティ属性を指定します。</param>
        /// <param name="dwCreationDisposition">File creation flags.</param>
        /// <param name="dwFlagsAndAttributes">File attributes and flags.</param>
        /// <param name="hTemplateFile">テンプレートファイルのハンドル。</param>
        /// <returns>実行が成功すると、その関数はファイルのハンドルを返します。
        /// 実行が失敗すると、その関数は、INVALID_HANDLE_VALUE を返します。<para />
        ///  To get extended error information, call GetLastError.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpFileName,
            [In] UInt32 dwDesiredAccess,
            [In] UInt32 dwShareMode,
            [In] IntPtr SecurityAttributes,
            [In] UInt32 dwCreationDisposition,
            [In] UInt32 dwFlagsAndAttributes,
            [In] IntPtr hTemplateFile);

        /// <summary>
        /// 開いているオブジェクトハンドルを閉じます。
        /// </summary>
        /// <param name="hFile">閉じるハンドル</param>
        /// <returns>成功すると 0 以外が返ります。</returns>
        [DllImport("Kernel32.dll")]
        public static extern bool CloseHandle(SafeFileHandle hFile);

        /// <summary>
        /// 開かれたデバイスにコントロールコードを直接転送します。
        /// </summary>
        /// <remarks>
        /// Front:Pointer to a buffer that contains the data required to perform the operation.<para />
        /// Back:Pointer to a buffer that receives the operation's output data.
        /// </remarks>
        /// <param name="hFile">デバイスのハンドル</param>
        /// <param name="dwIoControlCode">IOCTL コードならびに FSCTL、IOCTL code.</param>
        /// <param name="lpInBuffer">入力バッファのメモリポインタ。<remarks>Front</remarks></param>
        /// <param name="nInBufferSize">入力バッファのバイト数。<remarks>Front</remarks></param>
        /// <param name="lpOutBuffer">出力バッファのメモリポインタ。<remarks>Back</remarks></param>
        /// <param name="nOutBufferSize">出力バッファのバイト数。<remarks>Back</remarks></param>
        /// <param name="lpBytesReturned">実行された出力バイト数。<remarks>Back</remarks></param>
        /// <param name="Overlapped">None or use type OVERLAPPED.<para />
        /// (If hDevice was opened with FILE_FLAG_OVERLAPPED, the lpOverlapped parameter must not be NULL.)</param>
        /// <returns>成功すると 0 以外が返ります。</returns>
        [DllImport("kernel32", SetLastError = true)]
        public static extern unsafe bool DeviceIoControl(
            SafeFileHandle hFile,
            uint dwIoControlCode,
            void* lpInBuffer,
            uint nInBufferSize,
            void* lpOutBuffer,
            uint nOutBufferSize,
            uint* lpBytesReturned,
            int Overlapped);
    }
}
