#!/usr/bin/python3
# Lab stand-ins' shared settings: reads a unit's section of units.conf and prepares its folder
# under $BELSA_LAB_DIR (default /tmp/belsa-lab). Used by ftp_server.py and sftp_server.py.

import configparser
import logging
import os
import shutil
import sys

log = logging.getLogger('unit')


def lab_dir():
    return os.environ.get('BELSA_LAB_DIR') or '/tmp/belsa-lab'


def load_unit(config_path, unit, kind, port):
    """The unit's section and its common settings: name, kind, address, port, users, folder."""
    cp = configparser.ConfigParser(interpolation=None)
    if not cp.read(config_path):
        sys.exit('cannot read %s' % config_path)
    if not cp.has_section(unit):
        sys.exit('unit %r not in %s (units: %s)' % (unit, config_path, ', '.join(cp.sections())))
    sec = cp[unit]
    users = {}
    for line in sec.get('users', '').splitlines():
        if line.strip():
            name, _, password = line.strip().partition(':')
            users[name] = password
    samples = sec.get('samples', '')
    return sec, {
        'unit': unit,
        'name': sec.get('name', unit),
        'kind': sec.get('kind', kind),
        'address': sec.get('address', '127.0.0.1'),
        'port': sec.getint('port', port),
        'users': users,
        'folder': os.path.join(lab_dir(), sec.get('folder', unit)),
        'samples': os.path.join(os.path.dirname(os.path.abspath(config_path)), samples) if samples else '',
    }


def prepare_folder(folder, samples):
    os.makedirs(folder, exist_ok=True)
    if not os.listdir(folder) and samples and os.path.isdir(samples):
        for name in sorted(os.listdir(samples)):
            shutil.copy(os.path.join(samples, name), folder)
        log.info('%s: sample files copied', folder)
