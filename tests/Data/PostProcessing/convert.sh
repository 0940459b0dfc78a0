#!/bin/sh
# Converter for the post-processing tests: called as "convert.sh I <source> <target>", renames the TYPE.
sed "s/^TYPE: .*/TYPE: Converted/" "$2" > "$3"
