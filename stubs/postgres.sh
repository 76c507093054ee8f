# Stand-in for the Primavera ERP (sourced by example/run and tests/run): installs what is missing
# (Debian's packages), starts PostgreSQL, the company's database server, and lets the user postgres in
# with the password of the stand-in's default setting.
for pacote in mono-complete xvfb postgresql xdg-utils; do
    dpkg -s $pacote >/dev/null 2>&1 || faltam="$faltam $pacote"
done
if [ -n "$faltam" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $faltam >/dev/null
fi
# a server killed at the end of a session leaves its socket's lock file, and a start refuses it
# while its process number is taken again
pg_isready -q -h localhost || rm -f /var/run/postgresql/.s.PGSQL.*.lock
service postgresql start >/dev/null
until pg_isready -q -h localhost; do sleep 1; done
su postgres -c "psql -qc \"alter user postgres password 'postgres'\""
export PGHOST=localhost PGUSER=postgres PGPASSWORD=postgres
