#!/bin/bash
# Stand-in for the Active Directory domain: a Samba AD domain controller (Debian's samba) for
# EXAMPLE.COM on 127.0.0.1, provisioned once into .domain/ and seeded with what the tries and
# tests use. Usage: stubs/domain.sh start | stop
cd "$(dirname "$0")/.."
dir="$PWD/.domain"
conf="$dir/etc/smb.conf"
tool() { samba-tool "$@" -s "$conf" -H "$dir/private/sam.ldb" > /dev/null; }

if [ "$1" = stop ]; then
    [ -f "$dir/samba.pid" ] && kill "$(cat "$dir/samba.pid")" 2> /dev/null
    rm -f "$dir/samba.pid"
    exit 0
fi

if ! command -v samba > /dev/null; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq samba samba-ad-dc samba-dsdb-modules ldb-tools ldap-utils > /dev/null || exit 1
fi

if [ ! -f "$conf" ]; then
    rm -rf "$dir"
    samba-tool domain provision --targetdir="$dir" --realm=EXAMPLE.COM --domain=EXAMPLE --server-role=dc \
        --dns-backend=NONE --use-rfc2307 --adminpass='Passw0rd!Admin' --host-name=dc1 > "$dir.log" 2>&1 || { cat "$dir.log"; exit 1; }
    sed -i "/^\[global\]/a\\
	server services = ldap, cldap\\
	interfaces = 127.0.0.1/8\\
	bind interfaces only = yes\\
	ldap server require strong auth = no\\
	pid directory = $dir/run\\
	ncalrpc dir = $dir/run/ncalrpc\\
	winbindd socket directory = $dir/run/winbindd\\
	ntp signd socket directory = $dir/run/ntp_signd\\
	log file = $dir/samba.log" "$conf"
    # The program binds anonymously, its stand-in for running as a domain administrator.
    tool forest directory_service dsheuristics 0000002
    tool dsacl set --objectdn=DC=example,DC=com --sddl='(A;CI;GA;;;AN)'
    tool ou create OU=Staff,DC=example,DC=com
    for u in svcreset alice bob; do
        tool user create $u 'Passw0rd!1' --userou=OU=Staff
    done
    tool group add Helpdesk
    tool group add Employees
    tool group addmembers Employees alice,bob
    mkdir -p "$dir/run"
fi

for name in RootDSE example.com; do
    grep -q "^127.0.0.1 $name\$" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done

if [ -f "$dir/samba.pid" ] && kill -0 "$(cat "$dir/samba.pid")" 2> /dev/null; then
    exit 0
fi
samba -s "$conf" -i -M single --debug-stdout > "$dir/samba.out" 2>&1 &
echo $! > "$dir/samba.pid"
for i in $(seq 1 60); do
    ldapsearch -x -H ldap://127.0.0.1 -s base -b '' defaultNamingContext > /dev/null 2>&1 && exit 0
    sleep 0.5
done
cat "$dir/samba.out"
exit 1
