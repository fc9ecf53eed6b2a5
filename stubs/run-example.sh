#!/usr/bin/env bash
# Starts the platform API stand-in, waits for it, runs the example against it with a search text
# (the first argument), and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PLATFORM_API_PORT:-5080}
dotnet build -v q -nologo stubs/PlatformApi/PlatformApi.csproj >/dev/null
dotnet build -v q -nologo examples/Launcher.Example/Launcher.Example.csproj >/dev/null
dotnet stubs/PlatformApi/bin/Debug/net10.0/PlatformApi.dll --urls "http://127.0.0.1:$port" >/dev/null &
stub=$!
trap 'kill $stub 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.5; done
PLATFORM_API_PUBLIC_KEY=VAZxLqyg-qPj4r5tyVf9QtnUqNKGLENp5QKq9rBWUEw \
  dotnet run --no-build --project examples/Launcher.Example -- "http://127.0.0.1:$port" "${1:-}"
