@echo off
rem Turns off the NTP server of the Windows time service (w32time) and stops the service (needs administrator rights).
reg add "HKLM\SYSTEM\CurrentControlSet\Services\W32Time\TimeProviders\NtpServer" /v Enabled /t REG_DWORD /d 0 /f || exit /b 1
sc query w32time | find "RUNNING" >nul || exit /b 0
net stop w32time || exit /b 1
exit /b 0
