#!/bin/bash
# The one start command (run as root): MariaDB with the database performance (schema.sql + seed.sql, made only if missing)
# and the HIS stand-in database his (scripts/his*.sql), the hospital-side API stand-in stubs/HisApi on 127.0.0.1:5101
# in the background, then the API on 127.0.0.1:5000 (ASPNETCORE_ENVIRONMENT, default Production).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
mariadb performance -e 'select 1' >/dev/null 2>&1 || bash scripts/db.sh reset performance
bash scripts/db.sh his his
dotnet build stubs/HisApi/HisApi.csproj
dotnet build Performance.Api/Performance.Api.csproj
export ASPNETCORE_ENVIRONMENT=${ASPNETCORE_ENVIRONMENT:-Production}
(cd stubs/HisApi && exec dotnet bin/Debug/net10.0/HisApi.dll --urls http://127.0.0.1:5101) &
stub=$!
trap 'kill $stub 2>/dev/null' EXIT
cd Performance.Api
dotnet run --no-build --urls http://127.0.0.1:5000
