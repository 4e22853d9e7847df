"""FTP server on 127.0.0.1 for the Ethernet module transfer tests: its banner hands out a seed, and
it takes only the SHA256 login (user name and password both SHA256(seed + user + password), hex).
Usage: sha256_ftp_server.py PORT ROOT_DIR USER PASSWORD; prints "ready" once it listens."""
import hashlib, json, logging, secrets, sys
from pyftpdlib.authorizers import AuthenticationFailed, DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

port, root, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]


class Sha256Authorizer(DummyAuthorizer):
    def validate_authentication(self, username, line, handler):
        expected = hashlib.sha256((handler.seed + user + password).encode("ascii")).hexdigest().upper()
        if username != expected or line != expected:
            raise AuthenticationFailed("Login incorrect.")
        if not self.has_user(username):
            self.add_user(username, "", root, perm="elradfmw")


class SeedHandler(FTPHandler):
    authorizer = Sha256Authorizer()
    auth_failed_timeout = 0

    def on_connect(self):
        self.seed = secrets.token_hex(8)
        self.banner = json.dumps({"err": 0, "status": "ok", "seed": self.seed})


logging.basicConfig(level=logging.ERROR)
server = FTPServer(("127.0.0.1", port), SeedHandler)
print("ready", flush=True)
server.serve_forever()
