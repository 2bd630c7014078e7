#!/bin/bash
# The one test command: fresh test database, then build and run every test of the solution.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh reset performance_test
dotnet build Performance.sln
dotnet test Performance.sln --no-build
