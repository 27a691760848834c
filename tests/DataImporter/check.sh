#!/usr/bin/env bash
# Runs Porter.DataImporter under Mono against the Workday report stand-in (stubs/WorkdayReports),
# serving the rows of workday-reports.xml beside this script, once unattended (TestMode=false) and
# once through the TestMode menu (keys typed on a pseudo-terminal made by `script`). Checks from the
# importer's log that every report's rows were pulled (counts) and mapped (UPIs), and that each job
# then stops where it needs SQL Server (a SqlException), which these machines lack.
# Needs: dotnet, mono (see the README for the apt packages), `script` (bsdutils). Port 5190 free.
set -uo pipefail
ROOT="$(cd "$(dirname "$0")/../.." && pwd)"
DATA="$ROOT/tests/DataImporter/workday-reports.xml"
CONF="${CONFIGURATION:-Debug}"
WORK="$(mktemp -d)"
passed=0 failed=0
ok()   { echo "ok   - $1"; passed=$((passed + 1)); }
fail() { echo "FAIL - $1"; failed=$((failed + 1)); }
stub_pid=""
cleanup() { [ -n "$stub_pid" ] && kill "$stub_pid" 2>/dev/null; rm -rf "$WORK"; }
trap cleanup EXIT

command -v mono >/dev/null || { echo "mono is not installed"; exit 1; }
dotnet build "$ROOT/Porter.DataImporter/Porter.DataImporter.csproj" -c "$CONF" -v q -nologo >"$WORK/build.log" 2>&1 &&
dotnet build "$ROOT/stubs/WorkdayReports/WorkdayReports.csproj" -c "$CONF" -v q -nologo >>"$WORK/build.log" 2>&1 ||
  { cat "$WORK/build.log"; echo "build failed"; exit 1; }

dotnet "$ROOT/stubs/WorkdayReports/bin/$CONF/net10.0/WorkdayReports.dll" --data "$DATA" >"$WORK/stub.log" 2>&1 &
stub_pid=$!
for _ in $(seq 60); do grep -q 'Now listening on' "$WORK/stub.log" || ! kill -0 "$stub_pid" 2>/dev/null && break; sleep 0.5; done
grep -q 'Now listening on' "$WORK/stub.log" || { cat "$WORK/stub.log"; echo "stand-in did not start"; exit 1; }

# Two copies of the program: the unattended one with TestMode=false, the menu one as configured.
for mode in unattended menu; do
  cp -r "$ROOT/Porter.DataImporter/bin/$CONF/net48" "$WORK/$mode"
  rm -rf "$WORK/$mode/logs"
done
sed -i 's|key="TestMode" value="true"|key="TestMode" value="false"|' "$WORK/unattended/Porter.DataImporter.exe.config"

# Unattended: purge, then every import, each pulling and then failing at the database.
timeout 600 mono --debug "$WORK/unattended/Porter.DataImporter.exe" >"$WORK/unattended.out" 2>&1 </dev/null
LOG="$WORK/unattended/logs/Porter.DataImporter.log"
[ -f "$LOG" ] || { cat "$WORK/unattended.out"; echo "no log written"; exit 1; }
expect() { if grep -qF -- "$2" "$LOG"; then ok "$1"; else fail "$1 (log lacks: $2)"; fi; }
expect "academic units pulled"   "Academic Units - Processing 2 items returned from web service"
expect "FAS persons pulled"      "Persons Extract - FAS - Processing 2 items returned from web service"
expect "FAS person mapped"       "Processing UPI: 10000001"
expect "non-FAS persons pulled"  "People Non-FAS - Processing 1 items returned from web service"
expect "non-FAS person mapped"   "Processing UPI: 10000003"
expect "leaves pulled"           "Leaves - Processing 2 items returned from web service"
expect "schools pulled"          "Schools - Processing 2 items returned from web service"
errors=$(grep -c ' ERROR ' "$LOG")
sql=$(grep -c '^System.Data.SqlClient.SqlException' "$LOG")
if [ "$errors" -eq 6 ] && [ "$sql" -eq 6 ]; then ok "purge and five imports stop at SQL Server, nothing else"
else fail "expected 6 errors, all SqlException; got $errors errors, $sql SqlException"; fi
# Where each stops: the purge at its EXEC query; each import at adding its first mapped row.
stop() { if grep -A1 -F -- "$2" "$LOG" | grep -qF "WorkdayImporter.$3 "; then ok "$1"; else fail "$1 (no $2 under $3)"; fi; }
stop "purge stops at its EXEC query" 'Enumerable.First[TSource]' PurgeWorkdayStagingData
for job in ImportAcademicUnits ImportPersonsFAS ImportPersonsNonFAS ImportLeaves ImportSchools; do
  stop "$job maps its first row, stops at the staging table" 'DbSet`1[TEntity].Add' "$job"
done

# Menu: 5 (leaves), 1 (pull only), then 0 (exit) once the import has logged its end.
MLOG="$WORK/menu/logs/Porter.DataImporter.log"
{
  for _ in $(seq 60); do grep -q 'Which Import' "$WORK/menu.out" 2>/dev/null && break; sleep 0.5; done
  printf 5; sleep 1; printf 1
  for _ in $(seq 240); do grep -q 'while running Leaves\|FINISHED IMPORT: Leaves' "$MLOG" 2>/dev/null && break; sleep 0.5; done
  sleep 1; printf 0; sleep 5
} | timeout 180 script -qfec "mono --debug '$WORK/menu/Porter.DataImporter.exe'" /dev/null >"$WORK/menu.out" 2>&1
menu_rc=$?
if [ "$menu_rc" -eq 0 ] && grep -q 'Leaves - Processing 2 items returned from web service' "$MLOG" 2>/dev/null \
   && [ "$(grep -c 'STARTING' "$MLOG")" -eq 1 ]; then ok "menu: leaves, pull only, exit"
else fail "menu run (exit $menu_rc)"; tail -20 "$WORK/menu.out"; fi

if [ "$failed" -ne 0 ]; then echo "--- importer log"; grep -v '^   at \|^  at ' "$LOG" | tail -60; echo "--- stand-in log"; tail -20 "$WORK/stub.log"; fi
echo "importer: $passed passed, $failed failed"
[ "$failed" -eq 0 ]
