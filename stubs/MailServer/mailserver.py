#!/usr/bin/python3
"""Stand-in for the mail server that the app's error reports go to (it cannot be reached from
here): SMTP over implicit TLS with a login, each message it receives written to a folder as an
.eml file. The SMTP work is done by aiosmtpd (Debian's python3-aiosmtpd); the certificate for
localhost comes from setup-cert.sh beside this file.

    /usr/bin/python3 stubs/MailServer/mailserver.py [--port 465] [--dir /tmp/rules-mail]
"""
import argparse
import asyncio
import os
import ssl
import time

from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword

HERE = os.path.dirname(os.path.abspath(__file__))


class Folder:
    """Writes each message, as received, to its own file."""

    def __init__(self, folder):
        self.folder = folder
        os.makedirs(folder, exist_ok=True)

    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(self.folder, "%d.eml" % time.time_ns())
        with open(name + ".part", "wb") as f:
            f.write(envelope.original_content)
        os.replace(name + ".part", name)
        return "250 Message accepted for delivery"


def login(server, session, envelope, mechanism, auth_data):
    """Any login with a user name and a password is taken."""
    ok = isinstance(auth_data, LoginPassword) and bool(auth_data.login) and bool(auth_data.password)
    return AuthResult(success=ok, handled=False)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=465)
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--dir", default="/tmp/rules-mail")
    args = parser.parse_args()

    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(os.path.join(HERE, "certs", "localhost.pem"), os.path.join(HERE, "certs", "localhost.key"))
    handler = Folder(args.dir)

    loop = asyncio.new_event_loop()
    server = loop.run_until_complete(loop.create_server(
        lambda: SMTP(handler, authenticator=login, auth_require_tls=False, hostname="localhost"),
        args.host, args.port, ssl=context))
    print("Mail stand-in on %s:%d (implicit TLS), messages to %s" % (args.host, args.port, args.dir), flush=True)
    try:
        loop.run_forever()
    finally:
        server.close()


if __name__ == "__main__":
    main()
