@echo off
rem Installs the gateway server as a Windows service that starts with the machine.
rem %1 = the service program, %2 = the service name.
sc create %2 binPath= %1 start= auto
