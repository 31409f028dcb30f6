@echo off
rem Runs the command given as arguments with administrator rights (through elevate.vbs).
if "%~1" == "" (
    echo Usage: elevate.cmd command [arguments]
    exit /b 1
)
cscript //nologo "%~dp0elevate.vbs" %*
