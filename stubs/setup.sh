#!/usr/bin/env bash
# Sets up what stands in here for what the program needs from outside, after installing what is
# missing and building everything: throwaway certificates (a test CA that Mono trusts, the update
# servers' certificate, a "Torritix Inc." and an "Other Vendor" code-signing certificate, and the key
# that signs PlatformUpdate.json), the server names in /etc/hosts, the session API stand-in, the
# signed installer stand-ins, and the update server stand-in, restarted. Run as root; run again freely.
set -euo pipefail
cd "$(dirname "$0")/.."
S=stubs/.state
OUT=IMSilentUpdate/bin/Debug/net48

if ! command -v mono >/dev/null || ! command -v osslsigncode >/dev/null || ! command -v python3 >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete ca-certificates-mono osslsigncode python3 >/dev/null
fi
dotnet build -v quiet -nologo

mkdir -p $S/www/installer/other-signer
leaf() { # name subject extensions
    openssl req -newkey rsa:2048 -nodes -subj "$2" -keyout $S/$1.key -out $S/$1.csr 2>/dev/null
    openssl x509 -req -in $S/$1.csr -CA $S/ca.crt -CAkey $S/ca.key -CAcreateserial -days 365 \
        -extfile <(printf "$3") -out $S/$1.crt 2>/dev/null
}
if [ ! -f $S/ca.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=Stand-in Test CA" -keyout $S/ca.key -out $S/ca.crt \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    leaf server "/CN=updates.vendor.example" "subjectAltName=DNS:updates.vendor.example,DNS:downloads.vendor.example\nextendedKeyUsage=serverAuth"
    leaf torritix "/CN=Torritix Inc./O=Torritix Inc." "extendedKeyUsage=codeSigning"
    leaf other "/CN=Other Vendor/O=Other Vendor" "extendedKeyUsage=codeSigning"
    touch $S/index.txt  # the CA's empty revocation list, so that Mono's chain check finds a revocation status
    openssl ca -gencrl -keyfile $S/ca.key -cert $S/ca.crt -config <(printf '[ca]\ndefault_ca=d\n[d]\ndatabase=%s\ndefault_md=sha256\ndefault_crl_days=365\ncrl_extensions=e\n[e]\nauthorityKeyIdentifier=keyid:always\n' $S/index.txt) 2>/dev/null \
        | openssl crl -outform der -out $S/ca.crl
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=PlatformUpdate signing" \
        -keyout $S/platform.key -outform der -out $S/PlatformUpdate.cer 2>/dev/null
fi
# cert-sync keeps an older stand-in CA of the same name in Mono's TLS store: drop it first.
rm -f ~/.config/.mono/new-certs/Trust/$(openssl x509 -noout -subject_hash -in $S/ca.crt).0
cert-sync --quiet --user $S/ca.crt
cp $S/ca.crl ~/.config/.mono/certs/Trust/stand-in-test-ca.crl
cp $S/PlatformUpdate.cer $OUT/
grep -q "updates.vendor.example" /etc/hosts || echo "127.0.0.1 updates.vendor.example downloads.vendor.example" >> /etc/hosts

gcc -shared -fPIC -Wl,-soname,libWtsapi32.so -o $S/libWtsapi32.so stubs/wtsapi32.c
INSTALLER=stubs/InstallerStandIn/bin/Debug/net48/SOLRATRAInstallationManager.exe
sign() { # certificate output
    rm -f $2
    osslsigncode sign -certs $S/$1.crt -key $S/$1.key -in $INSTALLER -out $2 >/dev/null
}
sign torritix $S/www/installer/SOLRATRAInstallationManager.exe
sign other $S/www/installer/other-signer/SOLRATRAInstallationManager.exe

pkill -f update_server.py || true
nohup python3 stubs/update_server.py $S/www $S/server.crt $S/server.key >$S/server.log 2>&1 </dev/null &
for i in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break
    sleep 0.2
done
echo "Stand-ins ready: serving $S/www on https://updates.vendor.example and https://downloads.vendor.example"
