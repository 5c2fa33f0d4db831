#!/bin/sh
# Stand-in for an installed Excel: creates HKCU\Software\Microsoft\Office\<version>\Excel\Options
# in Mono's registry of the current $HOME (Mono keeps each key as a folder, its name in lower
# case), so that the add-in manager finds an installed Excel.
# Usage: install-excel.sh [version ...]   (default: 16.0)
[ $# -gt 0 ] || set -- 16.0
for version in "$@"; do
    mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/office/$version/excel/options"
    echo "Excel $version stand-in registered in $HOME/.mono/registry"
done
