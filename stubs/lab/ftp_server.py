#!/usr/bin/python3
# Lab stand-in for the TechNode units' FTP/FTPS servers (BelsaNex lab, README.md: "The lab").
# Not product code. Run with Debian's /usr/bin/python3 (python3-pyftpdlib, python3-openssl):
#   /usr/bin/python3 ftp_server.py --unit technode1 [--config units.conf] [--address A]
#                                  [--port N] [--tls-port N]
# Serves the unit's flash folder on <address>:21 (plain FTP, explicit AUTH TLS optional) and
# <address>:990 (implicit TLS, data channel protected by default). The client sees the login
# folder as \FLASH0\/ (subfolders as \FLASH0\/sub); paths may also be given as \FLASH0\... or
# /FLASH0/... (the form FluentFTP normalises \FLASH0\/ to). A completed upload of image.bin into
# the flash folder makes the unit "reboot": its address is removed from the lab interface for a
# few seconds, then added back (units.conf: interface, prefix, reboot_delay, reboot_seconds).
# Key and certificate are made at start under $BELSA_LAB_DIR/keys; nothing is written here.

import argparse
import datetime
import ipaddress
import logging
import os
import re
import shutil
import signal
import subprocess
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS, FilesystemError
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.ioloop import IOLoop
from pyftpdlib.servers import FTPServer

import lab_units
from lab_units import lab_dir, prepare_folder

HERE = os.path.dirname(os.path.abspath(__file__))
FLASH_DISPLAY = '\\FLASH0\\'          # PWD of the login folder is \FLASH0\/
IMAGE_NAME = 'image.bin'
log = logging.getLogger('unit')


# --- settings ------------------------------------------------------------------------------------

def load_unit(config_path, unit):
    sec, settings = lab_units.load_unit(config_path, unit, 'ftp', 21)
    settings.update({
        'tls_port': sec.getint('tls_port', 990),
        'interface': sec.get('interface', 'blan0'),
        'prefix': sec.getint('prefix', 24),
        'reboot_delay': sec.getfloat('reboot_delay', 1.0),
        'reboot_seconds': sec.getfloat('reboot_seconds', 6.0),
    })
    return settings


def make_cert(path, address):
    """Self-signed certificate + key (one PEM file) for the unit, made once and then reused."""
    if os.path.exists(path):
        return
    from cryptography import x509
    from cryptography.hazmat.primitives import hashes, serialization
    from cryptography.hazmat.primitives.asymmetric import rsa
    from cryptography.x509.oid import NameOID
    key = rsa.generate_private_key(public_exponent=65537, key_size=2048)
    subject = x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, address),
                         x509.NameAttribute(NameOID.ORGANIZATION_NAME, 'BelsaNex lab')])
    try:
        alt = x509.IPAddress(ipaddress.ip_address(address))
    except ValueError:
        alt = x509.DNSName(address)
    now = datetime.datetime.now(datetime.timezone.utc)
    cert = (x509.CertificateBuilder()
            .subject_name(subject).issuer_name(subject)
            .public_key(key.public_key())
            .serial_number(x509.random_serial_number())
            .not_valid_before(now - datetime.timedelta(days=1))
            .not_valid_after(now + datetime.timedelta(days=3650))
            .add_extension(x509.SubjectAlternativeName([alt]), critical=False)
            .sign(key, hashes.SHA256()))
    os.makedirs(os.path.dirname(path), exist_ok=True)
    fd = os.open(path, os.O_WRONLY | os.O_CREAT | os.O_TRUNC, 0o600)
    with os.fdopen(fd, 'wb') as f:
        f.write(key.private_bytes(serialization.Encoding.PEM,
                                  serialization.PrivateFormat.TraditionalOpenSSL,
                                  serialization.NoEncryption()))
        f.write(cert.public_bytes(serialization.Encoding.PEM))
    log.info('made certificate %s (CN=%s)', path, address)


# --- \FLASH0\ view of the flash folder ------------------------------------------------------------

_FLASH_PREFIX = re.compile(r'^(?:\\flash0\\?|/flash0(?=/|$))', re.IGNORECASE)


def shown(ftp_path):
    """What the client sees for a virtual path: / -> \\FLASH0\\/, /sub -> \\FLASH0\\/sub."""
    return FLASH_DISPLAY + ftp_path


class FlashFS(AbstractedFS):
    """The flash folder as root; \\FLASH0\\/x, \\FLASH0\\x and /FLASH0/x all name /x."""

    def ftpnorm(self, ftppath):
        m = _FLASH_PREFIX.match(ftppath)
        if m:
            ftppath = '/' + ftppath[m.end():]
        return super().ftpnorm(ftppath)


# --- handlers ----------------------------------------------------------------------------------

class UnitHandler(TLS_FTPHandler):
    """Plain FTP with optional explicit AUTH TLS (port 21)."""
    abstracted_fs = FlashFS
    reboot = None                      # set in main()

    def ftp_PWD(self, line):
        self.respond('257 "%s" is the current directory.' % shown(self.fs.cwd).replace('"', '""'))

    def ftp_CWD(self, path):
        init_cwd = os.getcwd()
        try:
            self.run_as_current_user(self.fs.chdir, path)
        except (OSError, FilesystemError) as err:
            self.respond('550 %s.' % (getattr(err, 'strerror', None) or err))
            return None
        finally:
            if os.getcwd() != init_cwd:
                os.chdir(init_cwd)
        self.respond('250 "%s" is the current directory.' % shown(self.fs.cwd).replace('"', '""'))
        return path

    def ftp_MKD(self, path):
        try:
            self.run_as_current_user(self.fs.mkdir, path)
        except (OSError, FilesystemError) as err:
            self.respond('550 %s.' % (getattr(err, 'strerror', None) or err))
            return None
        self.respond('257 "%s" directory created.' % shown(self.fs.fs2ftp(path)).replace('"', '""'))
        return path

    def on_file_received(self, file):
        if self.reboot:
            self.reboot.file_received(file)


class ImplicitTLSHandler(UnitHandler):
    """Implicit TLS (port 990): TLS from the first byte; the 220 banner follows the handshake.
    Data connections are protected (PROT P) unless the client asks for PROT C."""

    def __init__(self, conn, server, ioloop=None):
        super().__init__(conn, server, ioloop)
        self._pbsz = self._prot = True

    def flush_account(self):
        super().flush_account()
        self._pbsz = self._prot = True

    def handle(self):
        self.secure_connection(self.ssl_context)

    def handle_ssl_established(self):
        UnitHandler.handle(self)      # on_connect() and the 220 banner, now over TLS


# --- firmware reboot simulation ---------------------------------------------------------------

class Reboot:
    def __init__(self, unit, address, ioloop):
        self.unit = unit
        self.address = address
        self.ioloop = ioloop
        self.root = os.path.realpath(unit['folder'])
        self.busy = False

    def file_received(self, path):
        if (os.path.basename(path).lower() != IMAGE_NAME
                or os.path.dirname(os.path.realpath(path)) != self.root or self.busy):
            return
        self.busy = True
        log.info('%s received (%d bytes): unit reboots in %.1f s', IMAGE_NAME,
                 os.path.getsize(path), self.unit['reboot_delay'])
        self.ioloop.call_later(self.unit['reboot_delay'], self.go_down)

    def ip(self, *args):
        cmd = [shutil.which('ip') or '/usr/sbin/ip'] + list(args)
        r = subprocess.run(cmd, capture_output=True, text=True)
        if r.returncode != 0:
            log.warning('%s: %s', ' '.join(cmd), r.stderr.strip())
        return r.returncode == 0

    def addr_args(self, op):
        return ['addr', op, '%s/%d' % (self.address, self.unit['prefix']), 'dev', self.unit['interface']]

    def go_down(self):
        # A rebooting unit drops its sessions, then its address stops answering.
        dropped = 0
        for obj in list(self.ioloop.socket_map.values()):
            if isinstance(obj, FTPHandler):
                obj.close()
                dropped += 1
        if ipaddress.ip_address(self.address).is_loopback:
            log.info('reboot: %d session(s) dropped (loopback address left alone)', dropped)
        else:
            # Deleting a primary address would take the subnet's secondaries (the other units)
            # with it unless secondaries are promoted.
            try:
                with open('/proc/sys/net/ipv4/conf/%s/promote_secondaries' % self.unit['interface'], 'w') as f:
                    f.write('1')
            except OSError:
                pass
            if self.ip(*self.addr_args('del')):
                log.info('reboot: %d session(s) dropped, %s removed from %s for %.1f s', dropped,
                         self.address, self.unit['interface'], self.unit['reboot_seconds'])
        self.ioloop.call_later(self.unit['reboot_seconds'], self.come_up)

    def come_up(self):
        if not ipaddress.ip_address(self.address).is_loopback:
            self.ip(*self.addr_args('add'))
        log.info('reboot done: %s is back', self.address)
        self.busy = False


# --- main ---------------------------------------------------------------------------------------

def main():
    ap = argparse.ArgumentParser(description='TechNode unit FTP/FTPS server (lab stand-in)')
    ap.add_argument('--unit', required=True, help='section of units.conf, e.g. technode1')
    ap.add_argument('--config', default=os.path.join(HERE, 'units.conf'))
    ap.add_argument('--address', help="bind here instead of the unit's address (e.g. 127.0.0.1)")
    ap.add_argument('--port', type=int, help='plain/explicit FTP port (default: units.conf)')
    ap.add_argument('--tls-port', type=int, help='implicit FTPS port (default: units.conf); 0 = off')
    args = ap.parse_args()

    sys.stdout.reconfigure(line_buffering=True)
    logging.basicConfig(stream=sys.stdout, level=logging.INFO,
                        format='%(asctime)s [' + args.unit + ' ftp] %(message)s')

    unit = load_unit(args.config, args.unit)
    if unit['kind'] != 'ftp':
        sys.exit('unit %s is kind %s, not ftp' % (args.unit, unit['kind']))
    address = args.address or unit['address']
    port = unit['port'] if args.port is None else args.port
    tls_port = unit['tls_port'] if args.tls_port is None else args.tls_port

    prepare_folder(unit['folder'], unit['samples'])
    certfile = os.path.join(lab_dir(), 'keys', args.unit + '-ftps.pem')
    make_cert(certfile, unit['address'])

    authorizer = DummyAuthorizer()
    for user, password in unit['users'].items():
        authorizer.add_user(user, password, unit['folder'], perm='elradfmwMT')

    ioloop = IOLoop()
    UnitHandler.authorizer = authorizer
    UnitHandler.certfile = certfile
    UnitHandler.banner = '%s FTP server (lab stand-in) ready.' % unit['name']
    UnitHandler.reboot = Reboot(unit, address, ioloop)

    servers = [FTPServer((address, port), UnitHandler, ioloop=ioloop)]
    log.info('%s: FTP (AUTH TLS optional) on %s:%d, folder %s', unit['name'], address, port, unit['folder'])
    if tls_port:
        servers.append(FTPServer((address, tls_port), ImplicitTLSHandler, ioloop=ioloop))
        log.info('%s: implicit FTPS on %s:%d', unit['name'], address, tls_port)

    stop = []
    signal.signal(signal.SIGTERM, lambda *_: stop.append(1))
    signal.signal(signal.SIGINT, lambda *_: stop.append(1))
    while not stop:
        ioloop.loop(timeout=0.5, blocking=False)
    log.info('stopping')
    ioloop.close()


if __name__ == '__main__':
    main()
