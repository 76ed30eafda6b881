#!/bin/sh
# Stand-in for Windows' own command-line tools, which this machine lacks; each tool the program
# runs is a link to this script. It prints the tool's name and arguments, and writes the file
# that the real tool would write where its arguments name one.
name=$(basename "$0")
line="$name $*"
printf '%s\n' "$line"
case "$name $1" in
    "reg.exe export" | "wevtutil.exe epl") printf '%s\n' "$line" > "$3" ;;
    "msinfo32.exe /report") printf '%s\n' "$line" > "$(printf '%s' "$2" | tr '\\' /)" ;;
esac
