# pyftpdlib (python3-pyftpdlib) as `python3 -m pyftpdlib -w` serves, reading what a client uploads and sending what it downloads at 50 KB/s.
# Arguments: port, folder, user, password.
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, ThrottledDTPHandler
from pyftpdlib.servers import FTPServer

port, root, user, password = sys.argv[1:5]
FTPHandler.authorizer = DummyAuthorizer()
FTPHandler.authorizer.add_user(user, password, root, perm="elradfmwMT")
ThrottledDTPHandler.read_limit = 50 * 1024
ThrottledDTPHandler.write_limit = 50 * 1024
FTPHandler.dtp_handler = ThrottledDTPHandler
FTPHandler.passive_ports = range(30000, 40000)
FTPServer(("127.0.0.1", int(port)), FTPHandler).serve_forever()
