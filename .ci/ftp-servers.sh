#!/bin/bash
# Local FTP (vsftpd) and SFTP (openssh-server) servers for the Extractor upload / results jobs.
# Run as root; safe to run again. Both listen on 127.0.0.1 only:
#   FTP  127.0.0.1:21   SFTP 127.0.0.1:22
#   user: extractor   password: extractor   home: /home/extractor with folders SMS (upload) and Result (download)
# These match the shipped torsatra.transportation.config (ftp 127.0.0.1:21, sftp 127.0.0.1:22).
set -e
FTP_USER=extractor
FTP_PASS=extractor

command -v vsftpd >/dev/null && [ -x /usr/sbin/sshd ] || {
    apt-get install -y vsftpd openssh-server || { apt-get update && apt-get install -y vsftpd openssh-server; }
}

# Test user with the remote folders the Extractor uses.
id -u "$FTP_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$FTP_USER"
echo "$FTP_USER:$FTP_PASS" | chpasswd
install -d -o "$FTP_USER" -g "$FTP_USER" "/home/$FTP_USER/SMS" "/home/$FTP_USER/Result"

# vsftpd: local users, writable, passive mode, loopback only.
mkdir -p /var/run/vsftpd/empty
cat > /etc/vsftpd-extractor.conf <<CONF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=21
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
pasv_enable=YES
pasv_address=127.0.0.1
seccomp_sandbox=NO
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
ssl_enable=NO
CONF
ss -ltn | grep -q '127.0.0.1:21 ' || vsftpd /etc/vsftpd-extractor.conf

# sshd: password login, SFTP subsystem, loopback only.
mkdir -p /run/sshd
ssh-keygen -A >/dev/null
cat > /etc/ssh/sshd_config.d/extractor.conf <<CONF
ListenAddress 127.0.0.1
Port 22
PasswordAuthentication yes
CONF
ss -ltn | grep -q '127.0.0.1:22 ' || /usr/sbin/sshd

for i in $(seq 1 20); do
    ss -ltn | grep -q '127.0.0.1:21 ' && ss -ltn | grep -q '127.0.0.1:22 ' && exit 0
    sleep 0.5
done
echo "ftp-servers.sh: FTP or SFTP server did not start" >&2
exit 1
