#!/usr/bin/env bash
# Starts the site (start.sh), then runs the end-to-end tests of tests/ against http://127.0.0.1:8080
set -euo pipefail
cd "$(dirname "$0")"
./start.sh
dotnet test tests/backManament_aspnet.Tests.csproj -nologo
