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

# The stand-in ImController plugin, also in the ThinkTouchPad plugin's place, and the
# subscription that lists it with every contract the device data holds.
config=${CONFIGURATION:-Debug}
plugins="$cad/ImController/Plugins"
for name in DevicePlugin ThinkTouchPadPlugin; do
    mkdir -p "$plugins/$name/x64"
    cp "stubs/DevicePlugin/bin/$config/net48/DevicePlugin.dll" "$plugins/$name/x64/$name.dll"
done
{
    echo '<Subscription>'
    echo '  <Plugin name="DevicePlugin">'
    for dir in stubs/Device/*/; do
        echo "    <Contract name=\"$(basename "$dir")\"/>"
    done
    echo '  </Plugin>'
    echo '</Subscription>'
} > "$cad/ImController/Subscription.xml"
