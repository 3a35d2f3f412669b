#!/usr/bin/env bash
# Starts on this machine what the server and its tests need: PostgreSQL (with the "clinic" role
# of src/appsettings.json) and the stand-ins kept in stubs/. Returns once they answer.
set -e
cd "$(dirname "$0")"
command -v pg_ctlcluster >/dev/null || (apt-get update -qq && apt-get install -y -qq postgresql >/dev/null)
pg_ctlcluster 15 main start 2>/dev/null || true
until pg_isready -h 127.0.0.1 -q; do sleep 1; done
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'clinic'\" | grep -q 1 || psql -qc \"CREATE ROLE clinic LOGIN SUPERUSER PASSWORD 'clinic'\""

# Messaging gateway stand-in (stubs/gateway.py) on the port of Gateway:BaseUrl.
mkdir -p data
if ! curl -s -o /dev/null http://127.0.0.1:5091/messages; then
    nohup python3 gateway.py 5091 > data/gateway.log 2>&1 &
    until curl -s -o /dev/null http://127.0.0.1:5091/messages; do sleep 0.2; done
fi

# Clinical note AI stand-in (stubs/clinical_note_ai.py) on the port of ClinicalNoteAi:BaseUrl.
if ! curl -s -o /dev/null http://127.0.0.1:5097/; then
    nohup python3 clinical_note_ai.py 5097 > data/clinical_note_ai.log 2>&1 &
    until curl -s -o /dev/null http://127.0.0.1:5097/; do sleep 0.2; done
fi

# Storage stand-ins: Azurite (Azure Blob storage), s3rver (Amazon S3) and stubs/drive.py (Google
# Drive v3), on the ports of Azure:ConnectionString, Aws:ServiceUrl and GoogleDrive:BaseUrl.
[ -x node_modules/.bin/azurite-blob ] && [ -x node_modules/.bin/s3rver ] || npm ci --no-audit --no-fund --silent
if ! curl -s -o /dev/null http://127.0.0.1:10000/; then
    nohup node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location data/azurite --silent --loose \
        --skipApiVersionCheck --disableTelemetry > data/azurite.log 2>&1 &
    until curl -s -o /dev/null http://127.0.0.1:10000/; do sleep 0.2; done
fi
if ! curl -s -o /dev/null http://127.0.0.1:4568/; then
    mkdir -p data/s3
    nohup node_modules/.bin/s3rver -d data/s3 -a 127.0.0.1 -p 4568 --silent --configure-bucket clinic > data/s3rver.log 2>&1 &
    until curl -s -o /dev/null http://127.0.0.1:4568/; do sleep 0.2; done
fi
if ! curl -s -o /dev/null http://127.0.0.1:5094/; then
    nohup python3 drive.py 5094 local-drive-token > data/drive.log 2>&1 &
    until curl -s -o /dev/null http://127.0.0.1:5094/; do sleep 0.2; done
fi
