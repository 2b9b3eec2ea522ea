# Stand-in for the game's web server, http://highscores.example/control.php, which
# cannot be had. The game reaches it as an HTTP proxy (http_proxy=http://127.0.0.1:PORT),
# so requests come with an absolute URI; plain paths are accepted too. Every GET
# gets 200 with an empty body and one line in the log file: the action,
# then the other parameters URL-decoded. Python 3 standard library only.
#
#   python3 stubs/highscores_server.py --port 8765 --log PATH
import argparse
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit


def one_line(text):
    """Keep a value on one line: each line break becomes ".ENTER." (as the game itself
    writes line breaks in feedback text)."""
    return text.replace("\r\n", ".ENTER.").replace("\r", ".ENTER.").replace("\n", ".ENTER.")


def log_line(query):
    pairs = parse_qsl(query, keep_blank_values=True)
    actions = [value for key, value in pairs if key == "action"]
    others = [(key, value) for key, value in pairs if key != "action"]
    parts = ["action=" + one_line(actions[0] if actions else "")]
    parts += [one_line(key) + "=" + one_line(value) for key, value in others]
    return " ".join(parts)


class Handler(BaseHTTPRequestHandler):
    server_version = "highscores-stub"
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        self.server.write_log(log_line(urlsplit(self.path).query))
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, format, *args):
        pass  # quiet: no per-request output


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def __init__(self, address, log_path):
        super().__init__(address, Handler)
        self.log_file = open(log_path, "a", encoding="utf-8")
        self.log_lock = threading.Lock()

    def write_log(self, line):
        with self.log_lock:
            self.log_file.write(line + "\n")
            self.log_file.flush()


def main():
    parser = argparse.ArgumentParser(description="Stand-in for highscores.example/control.php")
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--log", required=True, help="file that gets one line per request")
    args = parser.parse_args()
    server = Server(("127.0.0.1", args.port), args.log)
    sys.stderr.write("highscores stub listening on 127.0.0.1:%d, logging to %s\n"
                     % (server.server_address[1], args.log))
    sys.stderr.flush()
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()
        server.log_file.close()


if __name__ == "__main__":
    main()
