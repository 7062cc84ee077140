#!/usr/bin/env bash
# Builds both programs, the stand-ins and the tests, starts the two stand-ins, runs the tests and
# stops the stand-ins. Run as root: it maps the vendor's host names to this machine in /etc/hosts
# and has the machine trust the vendor-site stand-in's certificate (both once per machine), and
# the stand-ins write under /usr/share and listen on 127.0.0.1:443 and 127.0.0.1:48710.
set -euo pipefail
cd "$(dirname "$0")"

names="vendor.example drarara.example product.example central.example"
certs=/var/lib/solmelia-vendor-site
run=$(mktemp -d)
export SOLMELIA_VENDOR_MANIFEST="$run/version.json"   # the manifest file the stand-in serves

# The four vendor host names → 127.0.0.1, once.
grep -q ' vendor.example' /etc/hosts || echo "127.0.0.1 $names" >> /etc/hosts

# A local CA and a certificate for the four names, made once and trusted by the machine.
if [ ! -f "$certs/site.pem" ]; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SOLMELIA stand-in CA" \
    -keyout "$certs/ca.key" -out "$certs/ca.pem" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=vendor.example" \
    -keyout "$certs/site.key" -out "$certs/site.csr" 2>/dev/null
  printf 'subjectAltName=%s\n' "$(printf 'DNS:%s,' $names | sed 's/,$//')" > "$certs/site.ext"
  openssl x509 -req -in "$certs/site.csr" -CA "$certs/ca.pem" -CAkey "$certs/ca.key" -CAcreateserial \
    -days 3650 -extfile "$certs/site.ext" -out "$certs/site.pem" 2>/dev/null
fi
if ! cmp -s "$certs/ca.pem" /usr/local/share/ca-certificates/solmelia-stand-in.crt; then
  cp "$certs/ca.pem" /usr/local/share/ca-certificates/solmelia-stand-in.crt
  update-ca-certificates >/dev/null
fi

dotnet build SolmeLia.sln

pids=()
stop() { for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; rm -rf "$run"; }
trap stop EXIT
dotnet stubs/solmelia-svc/bin/Debug/net10.0/solmelia-svc.dll > "$run/svc.log" 2>&1 &
pids+=($!)
dotnet stubs/vendor-site/bin/Debug/net10.0/vendor-site.dll --Cert "$certs/site.pem" --CertKey "$certs/site.key" \
  --ManifestPath "$SOLMELIA_VENDOR_MANIFEST" > "$run/site.log" 2>&1 &
pids+=($!)
for url in http://127.0.0.1:48710/svc/health https://vendor.example/; do
  for _ in $(seq 60); do curl -s -o /dev/null "$url" && break; sleep 0.5; done
  curl -s -o /dev/null "$url" || { echo "stand-in at $url did not start"; cat "$run"/*.log; exit 1; }
done

dotnet test --no-build tests/SolmeLia.Tests
