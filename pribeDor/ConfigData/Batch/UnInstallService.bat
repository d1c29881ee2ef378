@echo off
rem Stops and removes a Windows service. %1 = the service name.
sc stop %1
sc delete %1
