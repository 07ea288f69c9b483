#!/usr/bin/env bash
# Stand-in for the certificate authority and its OCSP server: a test PKI made with openssl, and
# Debian's `openssl ocsp` as the responder that signs good, revoked or unknown answers.
# Usage: ocsp-responder.sh PKI_DIR APP_DIR PORT [ca|delegated|foreign]
#   PKI_DIR  where the test PKI is made once (root, CA, user certificates, signers, index.txt)
#   APP_DIR  the folder of Security.exe; the CA goes to APP_DIR/ca-cert/<CA common name>.cer
#   PORT     the port the responder listens on; the program uses http://127.0.0.1:PORT
#   signer   ca (default) signs with the CA, delegated with its OCSP-signing responder, foreign
#            with a self-signed key the CA never signed, stale with the CA on a clock a day behind,
#            so that each answer's nextUpdate has passed
set -eu
pki=$1 app=$2 port=$3 signer=${4:-ca}
ca_name="Stand-in Issuing CA"
mkdir -p "$pki" "$app/ca-cert"
cd "$pki"

# sign NAME SERIAL DAYS EXTENSIONS: a certificate for CN=NAME, signed by the CA
sign() {
	openssl req -new -newkey rsa:2048 -nodes -keyout "$1.key" -subj "/CN=$1" -out "$1.csr" 2>/dev/null
	printf '%s\n' "$4" > "$1.ext"
	openssl x509 -req -in "$1.csr" -CA ca.pem -CAkey ca.key -set_serial "0x$2" -days "$3" \
		-extfile "$1.ext" -out "$1.pem" 2>/dev/null
}

if [ ! -f index.txt ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -days 3650 \
		-subj "/C=CN/CN=GZCA ROOT CA" -addext "subjectKeyIdentifier=hash" \
		-addext "basicConstraints=critical,CA:TRUE" 2>/dev/null
	openssl req -new -newkey rsa:2048 -nodes -keyout ca.key -subj "/C=CN/CN=$ca_name" -out ca.csr 2>/dev/null
	printf 'basicConstraints=critical,CA:TRUE\nsubjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n' > ca.ext
	openssl x509 -req -in ca.csr -CA root.pem -CAkey root.key -set_serial 0x0100 -days 3650 \
		-extfile ca.ext -out ca.pem 2>/dev/null
	user='authorityKeyIdentifier=keyid'
	sign good 1001 365 "$user"
	sign revoked 1002 365 "$user"
	sign unknown 1003 365 "$user"
	sign expired 1004 -1 "$user"
	sign responder 1005 365 "$user
extendedKeyUsage=OCSPSigning"
	openssl req -x509 -newkey rsa:2048 -nodes -keyout foreign.key -out foreign.pem -days 365 \
		-subj "/CN=Foreign Signer" 2>/dev/null
	printf 'V\t491231235959Z\t\t1001\tunknown\t/CN=good\n' > index.txt
	printf 'R\t491231235959Z\t%s\t1002\tunknown\t/CN=revoked\n' "$(date -u +%y%m%d%H%M%SZ)" >> index.txt
fi

# readIssuerCertFile reads bare Base64 of the DER, with no header lines
openssl x509 -in ca.pem -outform DER | base64 -w0 > "$app/ca-cert/$ca_name.cer"

clock=
case $signer in
	ca) key=ca ;;
	delegated) key=responder ;;
	foreign) key=foreign ;;
	stale) key=ca clock="faketime -f -1d" ;;
	*) echo "unknown signer: $signer" >&2; exit 2 ;;
esac
exec $clock openssl ocsp -index index.txt -port "$port" -rsigner "$key.pem" -rkey "$key.key" -CA ca.pem -nmin 5
