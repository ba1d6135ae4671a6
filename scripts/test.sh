#!/usr/bin/env bash
# Builds and tests: starts MariaDB and the stand-in, then runs every test.
set -e
source "$(dirname "$0")/services.sh"
cd "$ROOT"
dotnet test tests/Panda.Monitor.Web.Tests
