#!/bin/bash
# Installs what is missing and builds the portal into web/bin/.
# ./build.sh test   also builds the tests and runs them (they start the site on a free port).
set -e
cd "$(dirname "$0")"
missing=""
for p in mono-complete mono-fastcgi-server4 nginx-light python3-aiosmtpd; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
host/frontend.sh   # front-end libraries from npm and stand-ins into web/TypeLibrary/; returns at once when in place
dotnet build Portal.csproj -nologo -v q -clp:ErrorsOnly
[ "$1" = test ] || exit 0
dotnet build tests/Portal.Tests.csproj -nologo -v q -clp:ErrorsOnly
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
result=$(mktemp)
set +e
MONO_IOMAP=all mono "$runner" tests/bin/Portal.Tests.dll -noshadow -parallel none -xml "$result"
code=$?
set -e
python3 - "$result" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print("%s passed, %s failed, %s skipped" % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0)), a.get('skipped')))
PY
exit $code
