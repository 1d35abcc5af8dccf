#!/bin/bash
# Lays out the stand-in device and its hosts' files where the code looks for them under Mono
# (CommonApplicationData is /usr/share there). Run after the build, as root.
set -euo pipefail
cd "$(dirname "$0")/.."
cad=/usr/share/Evritra

# The stand-in device's data.
rm -rf "$cad/Device"
mkdir -p "$cad/Device"
cp -r stubs/Device/. "$cad/Device/"
