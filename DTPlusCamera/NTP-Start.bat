@echo off
rem Starts the Windows time service (w32time) as an NTP server for the cameras (needs administrator rights).
reg add "HKLM\SYSTEM\CurrentControlSet\Services\W32Time\TimeProviders\NtpServer" /v Enabled /t REG_DWORD /d 1 /f || exit /b 1
sc query w32time | find "RUNNING" >nul || net start w32time || exit /b 1
w32tm /config /update || exit /b 1
exit /b 0
