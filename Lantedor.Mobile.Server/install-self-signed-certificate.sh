#!/bin/sh
# Install step for UseSsl with a self-signed certificate, under Mono (run as root; needs openssl and Mono's certmgr).
# Makes an RSA 2048 certificate for server authentication, puts it in the machine's My store with its private key
# (the SSL workflow finds it there by thumbprint, and binds it to the secured ports), creates the machine's AuthRoot
# store (where the SSL workflow adds a self-signed certificate to trust it) and prints the thumbprint to give in the
# configuration: <SslCertificatesConfiguration CertificateThumbprint="..." />.
# Usage: install-self-signed-certificate.sh [the server's host name]
set -e
name=${1:-$(hostname)}
dir=$(mktemp -d)
cd "$dir"
openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 3650 -subj "/CN=$name" -addext "extendedKeyUsage=serverAuth" \
  -keyout key.pem -out certificate.pem 2>/dev/null
openssl x509 -in certificate.pem -outform DER -out certificate.cer
# Mono reads PKCS#12 with the older ciphers only.
openssl pkcs12 -export -inkey key.pem -in certificate.pem -passout pass:install -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES \
  -macalg sha1 -out certificate.p12
certmgr -add -c -m My certificate.cer >/dev/null
certmgr -importKey -c -m -p install My certificate.p12 >/dev/null
# Mono keeps the machine's stores in /usr/share/.mono/certs/NAME; it has no AuthRoot until one is made.
mkdir -p /usr/share/.mono/certs/AuthRoot
openssl x509 -in certificate.pem -noout -fingerprint -sha1 | sed 's/.*=//; s/://g'
rm -rf "$dir"
