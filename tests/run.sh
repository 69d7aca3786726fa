#!/usr/bin/env bash
# Starts the service through start.sh in a fresh working directory and calls KU as a client would.
root=$(cd "$(dirname "$0")/.." && pwd)
work=$(mktemp -d)
port=$(python3 -c 'import socket
for p in range(18080, 19000, 2):
    try:
        for q in (p, p + 1): socket.socket().bind(("127.0.0.1", q))
        print(p); break
    except OSError: pass')
url=http://127.0.0.1:$port/KUService.asmx
cd "$work"
PORT=$port setsid "$root/start.sh" > "$work/server.log" 2>&1 &
server=$!
trap 'kill -- -$server 2>/dev/null; rm -rf "$work"' EXIT
# the first request compiles the site
for i in $(seq 120); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' "$url")" = 200 ] && break
    sleep 1
done
today=$(date +%d%m%Y)
passed=0 failed=0

# KU(str, tname) over SOAP 1.1; str is sent with "<" escaped
ku() {
    curl -s -H 'Content-Type: text/xml; charset=utf-8' -H 'SOAPAction: "KUService/KU"' --data-binary \
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><KU xmlns=\"KUService\"><str>${1//</\&lt;}</str><tname>$2</tname></KU></soap:Body></soap:Envelope>" "$url"
}

check() {
    if eval "$2"; then passed=$((passed + 1)); echo "ok - $1"
    else failed=$((failed + 1)); echo "FAIL - $1"; fi
}

ku '<a>1</a>' t1 > /dev/null; ku '<b/>' t1 > /dev/null
check "two documents under one name are numbered .001 and .002 in the default folder" \
    '[ "$(cat "c:\\shared/t1-$today.001.xml")" = "<a>1</a>" ] && [ "$(cat "c:\\shared/t1-$today.002.xml")" = "<b/>" ]'

# rounds of twenty calls at once under one name: each call keeps its own file
for r in $(seq 10); do
    calls=(); for i in $(seq 20); do ku "<n>$r.$i</n>" t2 > /dev/null & calls+=($!); done; wait "${calls[@]}"
done
check "documents sent at once under one name are all kept" \
    '[ "$(grep -h . c:\\shared/t2-$today.*.xml | sort -u | wc -l)" = 200 ]'

printf '[other]\ndir=wrong\n[ Path ]\n DIR = %s/out \n' "$work" > 'C:\My.ini'
ku '<c/>' rep > /dev/null
check "C:\\My.ini [path] dir names the folder" \
    '[ "$(cat "out/rep-$today.001.xml")" = "<c/>" ] && [ ! -e wrong ]'

check "a name that leaves the folder is refused" \
    'ku x ../x | grep -q "Invalid name." && [ -z "$(find "$work" -name "x-*")" ]'

[ $failed = 0 ] || cat "$work/server.log"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
