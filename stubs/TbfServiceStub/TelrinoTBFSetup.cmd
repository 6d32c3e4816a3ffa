@echo off
rem Installer stand-in served by the service stand-in (stubs/): Check for Updates downloads
rem and runs it in place of a real installer. It installs nothing.
echo This is the installer stand-in of the service stand-in; nothing is installed.
pause
