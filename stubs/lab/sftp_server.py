#!/usr/bin/python3
# Lab stand-in for the TechPoint unit's SFTP server (BelsaNex lab, README.md: "The lab").
# Not product code. Run with Debian's /usr/bin/python3 (python3-paramiko):
#   /usr/bin/python3 sftp_server.py --unit techpoint [--config units.conf] [--address A] [--port N]
# SSH on <address>:22 with password login from units.conf; the only
# service is the "sftp" subsystem, rooted at the unit's folder: list, stat, upload, download,
# rename, remove, mkdir, rmdir, set attributes. The host key is made at start under
# $BELSA_LAB_DIR/keys; nothing is written here.

import argparse
import logging
import os
import signal
import socket
import sys
import threading

import paramiko
from paramiko import SFTPAttributes, SFTPHandle, SFTPServer, SFTPServerInterface
from paramiko.sftp import SFTP_FAILURE, SFTP_OK

from lab_units import lab_dir, load_unit, prepare_folder

HERE = os.path.dirname(os.path.abspath(__file__))
log = logging.getLogger('unit')


# --- settings ------------------------------------------------------------------------------------

def host_key(path):
    """RSA host key of the unit, made once and then reused."""
    if not os.path.exists(path):
        os.makedirs(os.path.dirname(path), exist_ok=True)
        paramiko.RSAKey.generate(2048).write_private_key_file(path)
        log.info('made host key %s', path)
    return paramiko.RSAKey.from_private_key_file(path)


# --- SSH: login and channels ------------------------------------------------------------------

class UnitSSH(paramiko.ServerInterface):
    def __init__(self, users, peer):
        self.users = users
        self.peer = peer

    def check_auth_password(self, username, password):
        if username in self.users and self.users[username] == password:
            log.info('%s: %s logged in', self.peer, username)
            return paramiko.AUTH_SUCCESSFUL
        log.info('%s: login refused for %s', self.peer, username)
        return paramiko.AUTH_FAILED

    def get_allowed_auths(self, username):
        return 'password'

    def check_channel_request(self, kind, chanid):
        if kind == 'session':
            return paramiko.OPEN_SUCCEEDED
        return paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED


# --- SFTP: the unit's folder -------------------------------------------------------------------

class Handle(SFTPHandle):
    def stat(self):
        try:
            return SFTPAttributes.from_stat(os.fstat((self.readfile or self.writefile).fileno()))
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)

    def chattr(self, attr):
        try:
            SFTPServer.set_file_attr(self.filename, attr)
            return SFTP_OK
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)


class UnitFiles(SFTPServerInterface):
    root = None                         # set in main()

    def real(self, path):
        # canonicalize() makes an absolute, normalised path ('..' cannot climb above '/').
        return os.path.join(self.root, self.canonicalize(path).lstrip('/'))

    def list_folder(self, path):
        real = self.real(path)
        try:
            out = []
            for name in sorted(os.listdir(real)):
                attr = SFTPAttributes.from_stat(os.lstat(os.path.join(real, name)))
                attr.filename = name
                out.append(attr)
            return out
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)

    def stat(self, path):
        try:
            return SFTPAttributes.from_stat(os.stat(self.real(path)))
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)

    def lstat(self, path):
        try:
            return SFTPAttributes.from_stat(os.lstat(self.real(path)))
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)

    def open(self, path, flags, attr):
        real = self.real(path)
        try:
            fd = os.open(real, flags, (getattr(attr, 'st_mode', None) or 0o644) & 0o7777)
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)
        if flags & os.O_WRONLY:
            fmode = 'ab' if flags & os.O_APPEND else 'wb'
        elif flags & os.O_RDWR:
            fmode = 'a+b' if flags & os.O_APPEND else 'r+b'
        else:
            fmode = 'rb'
        f = os.fdopen(fd, fmode)
        handle = Handle(flags)
        handle.filename = real
        handle.readfile = f if fmode != 'wb' and fmode != 'ab' else None
        handle.writefile = f if fmode != 'rb' else None
        log.info('open %s (%s)', self.canonicalize(path), 'read' if fmode == 'rb' else 'write')
        return handle

    def remove(self, path):
        return self._do('remove', os.remove, path)

    def rename(self, oldpath, newpath):
        if os.path.lexists(self.real(newpath)):
            return SFTP_FAILURE                          # SFTP v3: the target must not exist
        return self.posix_rename(oldpath, newpath)

    def posix_rename(self, oldpath, newpath):
        try:
            os.rename(self.real(oldpath), self.real(newpath))
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)
        log.info('rename %s -> %s', self.canonicalize(oldpath), self.canonicalize(newpath))
        return SFTP_OK

    def mkdir(self, path, attr):
        result = self._do('mkdir', os.mkdir, path)
        if result == SFTP_OK and attr is not None:
            try:
                SFTPServer.set_file_attr(self.real(path), attr)
            except OSError:
                pass
        return result

    def rmdir(self, path):
        return self._do('rmdir', os.rmdir, path)

    def chattr(self, path, attr):
        try:
            SFTPServer.set_file_attr(self.real(path), attr)
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)
        return SFTP_OK

    def _do(self, what, func, path):
        try:
            func(self.real(path))
        except OSError as e:
            return SFTPServer.convert_errno(e.errno)
        log.info('%s %s', what, self.canonicalize(path))
        return SFTP_OK


# --- main ---------------------------------------------------------------------------------------

def main():
    ap = argparse.ArgumentParser(description='TechPoint unit SFTP server (lab stand-in)')
    ap.add_argument('--unit', required=True, help='section of units.conf, e.g. techpoint')
    ap.add_argument('--config', default=os.path.join(HERE, 'units.conf'))
    ap.add_argument('--address', help="bind here instead of the unit's address (e.g. 127.0.0.1)")
    ap.add_argument('--port', type=int, help='SSH port (default: units.conf)')
    args = ap.parse_args()

    sys.stdout.reconfigure(line_buffering=True)
    logging.basicConfig(stream=sys.stdout, level=logging.INFO,
                        format='%(asctime)s [' + args.unit + ' sftp] %(message)s')
    logging.getLogger('paramiko').setLevel(logging.WARNING)

    unit = load_unit(args.config, args.unit, 'sftp', 22)[1]
    if unit['kind'] != 'sftp':
        sys.exit('unit %s is kind %s, not sftp' % (args.unit, unit['kind']))
    address = args.address or unit['address']
    port = unit['port'] if args.port is None else args.port

    prepare_folder(unit['folder'], unit['samples'])
    key = host_key(os.path.join(lab_dir(), 'keys', args.unit + '-ssh_host_rsa_key'))
    UnitFiles.root = os.path.realpath(unit['folder'])

    listener = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind((address, port))
    listener.listen(16)
    listener.settimeout(0.5)
    log.info('%s: SFTP on %s:%d, folder %s', unit['name'], address, port, unit['folder'])

    stop = threading.Event()
    signal.signal(signal.SIGTERM, lambda *_: stop.set())
    signal.signal(signal.SIGINT, lambda *_: stop.set())
    transports = []
    while not stop.is_set():
        try:
            conn, peer = listener.accept()
        except socket.timeout:
            transports = [t for t in transports if t.is_active()]
            continue
        except OSError:
            continue
        peer = '%s:%d' % peer
        log.info('%s: connected', peer)
        try:
            t = paramiko.Transport(conn)
            t.add_server_key(key)
            t.set_subsystem_handler('sftp', SFTPServer, UnitFiles)
            t.start_server(threading.Event(), UnitSSH(unit['users'], peer))   # own thread
            transports.append(t)
        except Exception as e:                                    # bad client: drop it, keep serving
            log.info('%s: %s', peer, e)
            conn.close()
    log.info('stopping')
    listener.close()
    for t in transports:
        t.close()


if __name__ == '__main__':
    main()
