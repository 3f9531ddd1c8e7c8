/*
 * Scans every drive the system reports. For each ready removable drive whose boot sector says
 * FAT32 and whose volume label fits the expected pattern, it checks the first directory cluster
 * for entries marked free that still hold data, and patches them. DTPlusCameraCommonException
 * errors are logged and not passed to the caller. Other exception types, such as one from opening
 * the volume, are not caught here.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using System;
using System.IO;

namespace DTPlusCameraCommon.Common.SDCard
{
    public class FsRecoveryExecutor
    {
        public static void Exec()
        {
            // SD カード接続時のルートディレクトリへのアクセスがエラーになる場合がある不具合への対応
            try
            {
                // ルートディレクトリの情報から接続しているたSDカードを探す。
                LogUtil.Info("SDカード破損の確認処理開始。");
                var driveInfos = System.IO.DriveInfo.GetDrives();
                LogUtil.Info(string.Format("検知したドライブ数 : {0}", driveInfos.Length));
                for (int i = 0; i < driveInfos.Length; i++)
                {
                    // IO.DriveInfo の結果は、デバイス名に ¥ がつくので削る
                    string deviceName = driveInfos[i].Name.Substring(0, driveInfos[i].Name.Length - 1).ToLower();
                    // DriveInfo names end in a backslash, so "E:\" becomes "e:", the form FsSector
                    // appends to \\.\ when opening the volume.
                    LogUtil.Info(string.Format("確認対象ドライブ : {0}", deviceName));
                    if (driveInfos[i].DriveType == DriveType.Removable && driveInfos[i].IsReady)
                    {
                        LogUtil.Info(string.Format("DriveType - {0} , IsReady - {1}", driveInfos[i].DriveType, driveInfos[i].IsReady));
                        // SD カードの破損の確認処理
                        // 破損があった場合は挿さっているSDカード向けに修復処理を実行する。
                        var fsSector = new FsSector(deviceName);
                        // The short-circuit order matters. The first two checks only inspect the
                        // boot sector that the FsSector constructor already read, and
                        // IsInvalidOnRDE reads directory sectors only when both pass.
                        if (fsSector.IsFat32() && fsSector.IsTargetSDCard() && fsSector.IsInvalidOnRDE())
                        {
                            LogUtil.Info("SDカードに破損があります。");
                            try
                            {
                                fsSector.RecoveryRDE();
                            }
                            catch (DTPlusCameraCommonException)
                            {
                                LogUtil.Error("SDカードの修復中にエラーが発生しました。");
                                // The rethrow leaves the for loop, so drives after a failed repair
                                // are not checked. The outer catch logs the same exception a
                                // second time.
                                throw;
                            }
                            LogUtil.Info("SDカード破損の修復完了。");
                        }
                    }
                    else
                    {
                        LogUtil.Info(string.Format("修復対象のドライブでないため、処理をバイパスします。 : DriveType - {0} , IsReady - {1}", driveInfos[i].DriveType, driveInfos[i].IsReady));
                    }
                }
                LogUtil.Info("SDカード破損の確認処理完了。");
            }
            catch (DTPlusCameraCommonException dae)
            {
                LogUtil.Error("SDカードの破損確認処理中にエラーが発生しました。", dae);
            }
        }
    }
}
