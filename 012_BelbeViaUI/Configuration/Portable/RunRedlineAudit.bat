@echo off
rem Starts the portable collector: runs Helper.bat with administrator rights (the agent needs them).
cd /d "%~dp0"
net session >nul 2>&1
if %errorlevel% == 0 (
    call "%~dp0Helper.bat"
) else (
    call "%~dp0elevate.cmd" "%~dp0Helper.bat"
)
