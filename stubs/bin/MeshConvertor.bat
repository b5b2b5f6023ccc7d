#!/bin/sh
# A plain stand-in for the real tool MeshConvertor.bat: prints the folder it runs in and its arguments, exits 0.
echo "MeshConvertor.bat in $(pwd): $*"
exit 0
