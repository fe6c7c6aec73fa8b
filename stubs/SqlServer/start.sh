#!/usr/bin/env bash
# Stand-in for SQL Server used by ImpresionDeKardex's tests and start command: the program's SQL is
# handed to PostgreSQL. This script installs what is missing (PostgreSQL, and Mono, libgdiplus and
# Xvfb for the program itself), starts PostgreSQL, rebuilds the database escolar from scratch as
# role kardex (stubs/SqlServer/setup.sql, db/escolar.sql, then tests/data/*.sql in order), builds
# the stand-in and (re)starts it on 127.0.0.1:${KARDEX_PUERTO:-1433}. Run it as root, from anywhere;
# every run starts over.
set -e
set -o pipefail

cd "$(dirname "${BASH_SOURCE[0]}")"
AQUI="$(pwd)"
RAIZ="$(cd ../.. && pwd)"
PUERTO="${KARDEX_PUERTO:-1433}"
PIDFILE="/tmp/kardex-sqlserver-$PUERTO.pid"
LOG="/tmp/kardex-sqlserver-$PUERTO.log"

# --- packages -------------------------------------------------------------------------------
faltan=()
for paquete in postgresql mono-devel libgdiplus xvfb xauth; do
    dpkg -s "$paquete" >/dev/null 2>&1 || faltan+=("$paquete")
done
if [ "${#faltan[@]}" -gt 0 ]; then
    echo "start.sh: installing ${faltan[*]}"
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${faltan[@]}"
fi

# --- PostgreSQL -----------------------------------------------------------------------------
read -r PGVER PGCLUSTER PGPUERTO < <(pg_lsclusters -h | awk 'NR==1 {print $1, $2, $3}') || true
if [ -z "$PGVER" ]; then
    PGVER="$(ls /usr/lib/postgresql | sort -V | tail -1)"
    PGCLUSTER=main
    pg_createcluster "$PGVER" "$PGCLUSTER"
    PGPUERTO="$(pg_lsclusters -h | awk -v v="$PGVER" '$1 == v && $2 == "main" {print $3}')"
fi
pg_ctlcluster "$PGVER" "$PGCLUSTER" status >/dev/null 2>&1 || pg_ctlcluster "$PGVER" "$PGCLUSTER" start
export PGHOST=127.0.0.1 PGPORT="$PGPUERTO" PGCLIENTENCODING=UTF8
for _ in $(seq 60); do
    pg_isready -q -h "$PGHOST" -p "$PGPORT" && break
    sleep 1
done
pg_isready -q -h "$PGHOST" -p "$PGPORT" || { echo "start.sh: PostgreSQL does not answer on port $PGPORT" >&2; exit 1; }

# --- the stand-in left from an earlier run ----------------------------------------------------
if [ -f "$PIDFILE" ]; then
    viejo="$(cat "$PIDFILE")"
    if [ -n "$viejo" ] && grep -q SqlServerStandIn "/proc/$viejo/cmdline" 2>/dev/null; then
        kill "$viejo" 2>/dev/null || true
        for _ in $(seq 50); do [ -d "/proc/$viejo" ] || break; sleep 0.2; done
        kill -9 "$viejo" 2>/dev/null || true
    fi
    rm -f "$PIDFILE"
fi
for _ in $(seq 20); do
    (exec 3<>"/dev/tcp/127.0.0.1/$PUERTO") 2>/dev/null || break
    sleep 0.5
done
if (exec 3<>"/dev/tcp/127.0.0.1/$PUERTO") 2>/dev/null; then
    echo "start.sh: port $PUERTO is taken by a process this script did not start; set KARDEX_PUERTO or stop it" >&2
    exit 1
fi

# --- role kardex and database escolar, from scratch -------------------------------------------
admin() { (cd / && runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 -h /var/run/postgresql -p "$PGPORT" -d postgres "$@"); }
admin -c "SET client_min_messages = warning" -c "DROP DATABASE IF EXISTS escolar WITH (FORCE)"
admin -c "DO \$\$ BEGIN
    IF EXISTS (SELECT FROM pg_roles WHERE rolname = 'kardex') THEN
        ALTER ROLE kardex WITH LOGIN PASSWORD 'kardex';
    ELSE
        CREATE ROLE kardex WITH LOGIN PASSWORD 'kardex';
    END IF;
END \$\$"
admin -c "CREATE DATABASE escolar OWNER kardex ENCODING 'UTF8' LOCALE 'C.UTF-8' TEMPLATE template0"

carga() {
    echo "start.sh: loading ${1#$RAIZ/}"
    PGPASSWORD=kardex psql -X -q -v ON_ERROR_STOP=1 -h "$PGHOST" -p "$PGPORT" -U kardex -d escolar -f "$1" >/dev/null
}
carga "$AQUI/setup.sql"
carga "$RAIZ/db/escolar.sql"
shopt -s nullglob
datos=("$RAIZ"/tests/data/*.sql)
shopt -u nullglob
if [ "${#datos[@]}" -gt 0 ]; then
    while IFS= read -r archivo; do carga "$archivo"; done < <(printf '%s\n' "${datos[@]}" | LC_ALL=C sort)
fi

# --- build and start the stand-in ---------------------------------------------------------
if ! dotnet build "$AQUI/SqlServerStandIn.csproj" -c Release -nologo -v q >/tmp/kardex-sqlserver-build.log 2>&1; then
    cat /tmp/kardex-sqlserver-build.log >&2
    echo "start.sh: the stand-in for SQL Server does not build" >&2
    exit 1
fi
nohup dotnet "$AQUI/bin/Release/net10.0/SqlServerStandIn.dll" "$PUERTO" >"$LOG" 2>&1 </dev/null &
echo $! >"$PIDFILE"

for _ in $(seq 120); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$PUERTO") 2>/dev/null; then
        echo "start.sh: stand-in for SQL Server answering on 127.0.0.1:$PUERTO (PostgreSQL on port $PGPORT, log $LOG)"
        exit 0
    fi
    if ! kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then break; fi
    sleep 0.5
done
echo "start.sh: the stand-in for SQL Server did not answer on 127.0.0.1:$PUERTO; its log:" >&2
cat "$LOG" >&2
exit 1
