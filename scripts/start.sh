#!/usr/bin/env bash
# Starts MariaDB, the stand-in and the program on 127.0.0.1:5000.
set -e
source "$(dirname "$0")/services.sh"
cd "$ROOT/src"
dotnet run --urls http://127.0.0.1:5000
