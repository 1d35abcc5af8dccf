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

# The add-ins, each DLL under Addins\VelraRo\<its version>\; they bind to the host's
# Evritra.Stubs and Newtonsoft.Json.
version_of() { monodis --assembly "$1" | awk '/^Version:/ {print $2}'; }
addins="$cad/Vantage/Addins"
rm -rf "$addins"
for dll in 001_EvritraVantageInstaller/bin/$config/net48/EvritraVantageInstaller.dll 006_VelraRo/bin/$config/net48/VelraRo.dll; do
    mkdir -p "$addins/VelraRo/$(version_of "$dll")"
    cp "$dll" "$addins/VelraRo/$(version_of "$dll")/"
done

# Stand-ins for what the add-in launches: each appends its name and arguments to
# LocalApplicationData\Evritra\Logs\launches.log; LaunchPinVantageToolbarToast starts 007.
launcher() { # path, command line to run after logging
    printf '#!/bin/bash\nlog="${XDG_DATA_HOME:-$HOME/.local/share}/Evritra/Logs"\nmkdir -p "$log"\necho "$(basename "$0") $*" >> "$log/launches.log"\n%s\n' "$2" > "$1"
    chmod +x "$1"
}
bin="$addins/VelraRo/$(version_of 006_VelraRo/bin/$config/net48/VelraRo.dll)/x64"
mkdir -p "$bin"
echo "Stand-in for the battery gauge library: a placeholder the add-in checks before it launches." > "$bin/EvmeLia.dll"
launcher "$bin/BGHelper.exe" ""
links="$cad/Vantage/AddinData/VelraRo/x64"
rm -rf "$cad/Vantage/AddinData"
mkdir -p "$links"
for command in ShowBatteryGauge HideBatteryGauge UnpinFromTaskbar UnloadBatteryGaugeFromExplorer UpdateBatteryGaugeToastInfo SetMenuItemNameofBatteryGauge; do
    launcher "$links/$command.lnk" ""
done
launcher "$links/LaunchPinVantageToolbarToast.lnk" "MONO_IOMAP=all exec mono \"$PWD/007_PinVantageToolbarToast/bin/$config/net48/PinVantageToolbarToast.exe\""
sha256sum "$bin/EvmeLia.dll" "$bin/BGHelper.exe" "$links"/*.lnk | awk '{print $1}' > "$cad/TrustCatalog.txt"
