#!/usr/bin/python3
"""Stand-in for the vendor's FTP update server (what Update/FtpConnection downloads from).

Serves the folder given as the first argument read-only on 127.0.0.1:21 to one user
(USER/PASS, CWD, SIZE, RETR, passive and binary transfers). Started by up.sh.
Usage: ftp_server.py ROOT USER PASSWORD
"""
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

root, user, password = sys.argv[1:4]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, root, perm="elr")
FTPHandler.authorizer = authorizer
FTPServer(("127.0.0.1", 21), FTPHandler).serve_forever()
