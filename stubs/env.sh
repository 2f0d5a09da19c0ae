# Environment of the setup program on this machine, sourced by start.sh and the tests: backslash
# paths, and a Mono registry of the project's own that holds the .NET 3.5 setup value (Mono
# provides that framework), the service records (CurrentControlSet links to ControlSet001) and
# the LSA rights of the advapi32 stand-in.
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$PWD/.registry}"
ndp="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/net framework setup/ndp/v3.5"
mkdir -p "$ndp"
[ -f "$ndp/values.xml" ] || echo '<values><value name="Install" type="int">1</value></values>' > "$ndp/values.xml"
# As on Windows, CurrentControlSet is the control set in use, ControlSet001.
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/system/controlset001"
[ -e "$MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset" ] || ln -s controlset001 "$MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset"
export FONTCONFIG_FILE="$PWD/stubs/fonts.conf"
