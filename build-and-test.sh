#!/usr/bin/env bash
# Installs what the machine lacks, starts CUPS with the cups-pdf printer as the default, builds, runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
PACKAGES="mono-runtime mono-devel libmono-system-windows-forms4.0-cil libmono-system-data4.0-cil libmono-system-xml-linq4.0-cil xvfb xauth fonts-noto-cjk cups cups-pdf poppler-utils xdotool"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES >/dev/null
fi
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 20); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
dotnet build ZENLEREX.sln -v q -nologo
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
timeout 1200 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$RUNNER" tests/bin/Debug/net48/ZENLEREX.Tests.dll -parallel none
