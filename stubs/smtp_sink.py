# SMTP stand-in for the mail server that IEmailService (Performance.Services/EmailService.cs, settings
# section Email) sends to. Accepts every message and saves it as <folder>/<n>.eml; nothing is relayed.
# Python 3.11 standard library (smtpd/asyncore, removed in 3.12).
# Usage: python3 stubs/smtp_sink.py <folder> [port, default 2525]   (listens on 127.0.0.1)
import os
import sys
import time
import warnings

warnings.filterwarnings("ignore", category=DeprecationWarning)
import asyncore  # noqa: E402
import smtpd  # noqa: E402


class Sink(smtpd.SMTPServer):
    def process_message(self, peer, mailfrom, rcpttos, data, **kwargs):
        path = os.path.join(folder, f"{time.time_ns()}.eml")
        with open(path + ".part", "wb") as f:
            f.write(data)
        os.replace(path + ".part", path)


folder = sys.argv[1]
os.makedirs(folder, exist_ok=True)
Sink(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 2525), None, decode_data=False)
print("smtp sink listening", flush=True)
asyncore.loop()
