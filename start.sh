#!/usr/bin/env bash
# Starts the stand-in server on 127.0.0.1:5080, unless it runs already, then the example pointed at it.
set -e
cd "$(dirname "$0")"
dotnet build example -v q --nologo && dotnet build stubs/Server -v q --nologo
(: < /dev/tcp/127.0.0.1/5080) 2>/dev/null || { dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5080 >> server.log 2>&1 & sleep 3; }
HTTP_PROXY=http://127.0.0.1:5080 dotnet example/bin/Debug/net10.0/Example.dll
