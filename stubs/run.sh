#!/usr/bin/env bash
# Start command: runs IMSilentUpdate.exe under mono as the scheduler would, with the session API
# stand-in loaded, and prints its exit code. STANDIN_CONSOLE_SESSION=N reports console session N as
# active; unset, there is no console session.
cd "$(dirname "$0")/.."
LD_PRELOAD=$PWD/stubs/.state/libWtsapi32.so LD_LIBRARY_PATH=$PWD/stubs/.state \
    mono IMSilentUpdate/bin/Debug/net48/IMSilentUpdate.exe
code=$?
echo "IMSilentUpdate exit code: $code"
exit $code
