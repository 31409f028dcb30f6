@echo off
rem Runs the collector agent of this computer's architecture with MemoryzeAuditScript.xml into the next
rem Sessions\AnalysisSession<n> folder, then writes the session file that the analysis program opens.
setlocal
cd /d "%~dp0"
set ARCH=x86
if /i "%PROCESSOR_ARCHITECTURE%" == "AMD64" set ARCH=x64
if /i "%PROCESSOR_ARCHITEW6432%" == "AMD64" set ARCH=x64
for /f "usebackq delims=" %%s in (`cscript //nologo getNextSessionFolder.js`) do set SESSION=%%s
if "%SESSION%" == "" (
    echo Unable to create a session folder under "%~dp0Sessions".
    exit /b 1
)
echo Collecting into "%SESSION%"
"%~dp0%ARCH%\mAgent.exe" -o "%SESSION%\Audits" -script "%~dp0MemoryzeAuditScript.xml" -encoding none
if errorlevel 1 (
    echo The collection failed.
    exit /b 1
)
cscript //nologo finishAnalysis.js "%SESSION%"
endlocal
