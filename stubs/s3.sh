#!/usr/bin/env bash
# S3 stand-in: the cloud can't be had here, so moto's S3 server does the real work on this machine.
# Usage: stubs/s3.sh COMMAND...
# Starts moto_server on 127.0.0.1 on a free port, creates the bucket "trakconnect" with versioning
# on, points the AWS SDK at the server through AWS_ENDPOINT_URL_S3, runs COMMAND and stops the server.
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
moto_server -H 127.0.0.1 -p "$port" > /dev/null 2>&1 &
pid=$!
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:$port
for i in $(seq 100); do curl -s -o /dev/null "$AWS_ENDPOINT_URL_S3" && break; sleep 0.1; done
curl -sf -X PUT "$AWS_ENDPOINT_URL_S3/trakconnect" > /dev/null &&
curl -sf -X PUT "$AWS_ENDPOINT_URL_S3/trakconnect?versioning" -H "Content-Type: application/xml" \
    --data-binary '<VersioningConfiguration><Status>Enabled</Status></VersioningConfiguration>' > /dev/null || echo "S3 stand-in did not start" >&2
"$@"
rc=$?
kill $pid
exit $rc
