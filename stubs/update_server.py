# Stand-in for the vendor's update servers (updates.vendor.example and downloads.vendor.example):
# a static HTTPS file server on 127.0.0.1:443 serving one folder.
# Usage: python3 update_server.py FOLDER CERT KEY
import functools, http.server, ssl, sys

folder, cert, key = sys.argv[1:4]
server = http.server.ThreadingHTTPServer(
    ("127.0.0.1", 443), functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder))
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
