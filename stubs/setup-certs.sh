#!/usr/bin/env bash
# Installs the test certificates of stubs/certs for the WSE 2.0 and CysaNix stand-ins: the test CA
# into Mono's trust store, the login and signing certificates with their keys into the user's My store.
set -e
certs="$(cd "$(dirname "$0")" && pwd)/certs"
cert-sync --quiet --user "$certs/ca.crt"
for name in login signing; do
    certmgr -add -c My "$certs/$name.crt" > /dev/null
    certmgr -importKey -c -p test My "$certs/$name.pfx" > /dev/null
done
