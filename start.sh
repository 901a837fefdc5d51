#!/usr/bin/env bash
# Starts the SearchCloud stand-in (port 80) and the site (SitecoreHost, port 8080) in the background.
# Stop them with: kill $(cat .site/pids)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
if [ -f .site/pids ] && kill -0 $(cat .site/pids) 2>/dev/null; then
  echo "Already running; stop first with: kill \$(cat .site/pids)"; exit 1
fi
dotnet build stubs/SearchCloud/SearchCloud.csproj -nologo -v q
dotnet build stubs/SitecoreHost/SitecoreHost.csproj -nologo -v q
logs=${TMPDIR:-/tmp}
nohup mono stubs/SearchCloud/bin/Debug/net48/SearchCloud.exe >"$logs/searchcloud.log" 2>&1 &
cloud=$!
nohup mono stubs/SitecoreHost/bin/Debug/net48/SitecoreHost.exe 8080 >"$logs/sitecorehost.log" 2>&1 &
host=$!
wait_for() { # pid url log
  for _ in $(seq 120); do
    curl -sf -o /dev/null "$2" && return 0
    kill -0 "$1" 2>/dev/null || { echo "Failed to start; see $3:"; tail -20 "$3"; kill $cloud $host 2>/dev/null; exit 1; }
    sleep 1
  done
  echo "No answer from $2 after 120 s; see $3"; kill $cloud $host; exit 1
}
wait_for $cloud http://127.0.0.1/health "$logs/searchcloud.log"
wait_for $host http://127.0.0.1:8080/milabex/configuration "$logs/sitecorehost.log"
echo "$cloud $host" > .site/pids
cat <<EOF
SearchCloud (hosted search service and its Solr): http://127.0.0.1/   (user demo@example.com / demo-password)
Site:                  http://127.0.0.1:8080/milabex/configuration
Search page rendering: http://127.0.0.1:8080/api/sitecore/MilaBexPage/Index?item=/sitecore/content/Home/Search
Admin pages:           http://127.0.0.1:8080/sitecore/admin/indexes (also rebuild, populate, command, dialog, healthchecks)
Logs: $logs/searchcloud.log, $logs/sitecorehost.log
Stop: kill \$(cat .site/pids)
EOF
