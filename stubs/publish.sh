#!/usr/bin/env bash
# Publishes a file on the update server stand-in (set up by setup.sh), at the path the program's URLs build:
#   publish.sh FILE.xml           as isupdate.xml at the static Intrepid path
#   publish.sh FILE.xml FOLDER    as isupdate.xml at the path of the platform folder FOLDER (dynamic URL)
#   publish.sh FILE.json          signed into the envelope, as PlatformUpdate.json at the device metadata path
set -euo pipefail
S=$(dirname "$0")/.state
P=$S/www/non_du/products
case "$1" in
    *.json)
        mkdir -p $P/FXMetadata2
        printf '{"Payload":"%s","Signature":"%s"}' "$(base64 -w0 "$1")" \
            "$(openssl dgst -sha256 -sign $S/platform.key "$1" | base64 -w0)" > $P/FXMetadata2/PlatformUpdate.json ;;
    *)
        mkdir -p $P/${2:+$2/}InstallManagerUpdate
        cp "$1" $P/${2:+$2/}InstallManagerUpdate/isupdate.xml ;;
esac
