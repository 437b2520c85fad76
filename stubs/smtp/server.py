# Stand-in for the alert mail's SMTP server: Debian's python3-aiosmtpd on 127.0.0.1 with STARTTLS
# (self-signed certificate for localhost) and LOGIN/PLAIN authentication for one user.
# Each message received is written to the mail folder as one JSON file: from, to, subject, body.
import argparse, asyncio, json, os, ssl, time
from email import message_from_bytes, policy
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

p = argparse.ArgumentParser()
p.add_argument("--port", type=int, default=2525)
p.add_argument("--user", required=True)
p.add_argument("--password", required=True)
p.add_argument("--cert", required=True)
p.add_argument("--key", required=True)
p.add_argument("--maildir", required=True)
args = p.parse_args()


def authenticator(server, session, envelope, mechanism, auth_data):
    ok = (isinstance(auth_data, LoginPassword) and auth_data.login.decode() == args.user
          and auth_data.password.decode() == args.password)
    return AuthResult(success=ok)


class Handler:
    async def handle_DATA(self, server, session, envelope):
        msg = message_from_bytes(envelope.original_content or envelope.content, policy=policy.default)
        body = msg.get_body(preferencelist=("plain",))
        mail = {"from": envelope.mail_from, "to": envelope.rcpt_tos, "subject": msg["subject"],
                "body": body.get_content() if body else ""}
        os.makedirs(args.maildir, exist_ok=True)
        path = os.path.join(args.maildir, "%d.json" % time.time_ns())
        with open(path + ".tmp", "w", encoding="utf-8") as f:
            json.dump(mail, f, ensure_ascii=False)
        os.replace(path + ".tmp", path)
        return "250 OK"


ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
ctx.load_cert_chain(args.cert, args.key)
controller = Controller(Handler(), hostname="127.0.0.1", port=args.port, tls_context=ctx,
                        require_starttls=True, authenticator=authenticator, auth_require_tls=True)
controller.start()
print("smtp stand-in on 127.0.0.1:%d, mail in %s" % (args.port, args.maildir), flush=True)
try:
    asyncio.get_event_loop().run_forever()
finally:
    controller.stop()
