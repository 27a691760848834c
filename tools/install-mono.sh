#!/usr/bin/env bash
# Installs the Mono runtime and the framework assemblies the importer (net48) needs, from Debian's
# packages, when they are missing.
set -euo pipefail
if dpkg -s libmono-system-servicemodel-web4.0-cil >/dev/null 2>&1; then exit 0; fi
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends mono-runtime \
  libmono-system-servicemodel4.0a-cil libmono-system-servicemodel-web4.0-cil \
  libmono-system-configuration4.0-cil libmono-system-data4.0-cil libmono-microsoft-csharp4.0-cil \
  libmono-system-componentmodel-dataannotations4.0-cil libmono-system-runtime-serialization4.0-cil \
  libmono-system-xml-linq4.0-cil libmono-system-transactions4.0-cil >/dev/null
