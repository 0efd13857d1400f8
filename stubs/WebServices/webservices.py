#!/usr/bin/env python3
"""Stand-in for the web services DrareVia talks to, none of which can be had: one HTTP server on
127.0.0.1 that the program reaches through http_proxy, answering by the request's host:

- www.examprep.example, www.testprep.example, www.studyprep.example, www.exam-prep.example: "/" is
  reachable (200).
- www.examprep.example/ralrevia/getupdates.asp: the content update server. Each group's content is
  SQL text (content-common.sql of the program, then the group's files below); it answers a SQLite
  file: initial=1 the whole database, lu=MM/dd/yyyy before the group's AppDateOfRelease also the
  whole database (ZTBLDELETED naming the rows removed in that release), a later lu the tables empty.
- www.appmaker.example/script/cloudsync/default.aspx: the cloud (a sign-in service, a plain
  stand-in): verifyaccount makes an account on an email's first use and afterwards refuses a wrong
  password, deleteuserdata removes the account, telemetry keeps the uploaded file.
- www.vendor-software.example/script/confetti.asp: the licence server, which always refuses.

Usage: webservices.py [--port 8079] [--data FOLDER]
"""
import argparse, email, json, os, sqlite3, tempfile, threading
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
ASSETS = os.path.join(HERE, '..', '..', 'DrareVia', 'Assets')
GROUP_CONTENT = {
    1: [os.path.join(ASSETS, 'main.sql'), os.path.join(HERE, 'content', 'opr-release-2.sql')],
    2: [os.path.join(HERE, 'content', 'ocp.sql')],
    8: [os.path.join(HERE, 'content', 'ohp.sql')],
}
REACHABLE_HOSTS = {'www.examprep.example', 'www.testprep.example', 'www.studyprep.example', 'www.exam-prep.example'}
lock = threading.Lock()


def read(path):
    with open(path, encoding='utf-8') as f:
        return f.read()


def load_content(db, group_id):
    db.executescript(read(os.path.join(ASSETS, 'content-common.sql')))
    for sql in GROUP_CONTENT[group_id]:
        db.executescript(read(sql))


def group_database(group_id, with_rows):
    """The group's content database as bytes, with or without its rows."""
    fd, path = tempfile.mkstemp(suffix='.db')
    os.close(fd)
    try:
        db = sqlite3.connect(path)
        load_content(db, group_id)
        if not with_rows:
            for (table,) in db.execute("SELECT name FROM sqlite_master WHERE type='table'").fetchall():
                db.execute('DELETE FROM "%s"' % table)
        db.commit()
        db.close()
        with open(path, 'rb') as f:
            return f.read()
    finally:
        os.remove(path)


def release_date(group_id):
    db = sqlite3.connect(':memory:')
    load_content(db, group_id)
    (value,) = db.execute("SELECT ZSVALUE FROM ZTBLSETTINGS WHERE ZSNAME='AppDateOfRelease'").fetchone()
    return datetime.strptime(value, '%Y-%m-%d')


class Handler(BaseHTTPRequestHandler):
    data_folder = '.'

    def do_GET(self):
        self.route(b'')

    def do_POST(self):
        self.route(self.rfile.read(int(self.headers.get('Content-Length', 0))))

    def route(self, body):
        url = urlsplit(self.path)
        host = (url.netloc or self.headers.get('Host', '')).split(':')[0].lower()
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        path = url.path.lower()
        if host == 'www.examprep.example' and path == '/ralrevia/getupdates.asp':
            self.updates(query)
        elif host in REACHABLE_HOSTS and path in ('', '/'):
            self.answer(200, 'OK')
        elif host == 'www.appmaker.example' and path == '/script/cloudsync/default.aspx':
            self.cloud(query, body)
        elif host == 'www.vendor-software.example' and path == '/script/confetti.asp':
            self.answer(403, 'The unlock code was refused by the licence server.')
        else:
            self.answer(404, 'Not found')

    def updates(self, query):
        group_id = int(query.get('gid', '0') or 0)
        if group_id not in GROUP_CONTENT:
            return self.answer(404, 'No content for this group.')
        if query.get('initial') == '1':
            with_rows = True
        else:
            with_rows = datetime.strptime(query.get('lu', '01/01/1900'), '%m/%d/%Y') < release_date(group_id)
        self.answer(200, group_database(group_id, with_rows), 'application/octet-stream')

    def cloud(self, query, body):
        action = query.get('action', '')
        account = bytes.fromhex(query.get('email', '')).decode('utf-8')
        password = bytes.fromhex(query.get('password', '')).decode('utf-8')
        with lock:
            accounts_file = os.path.join(self.data_folder, 'accounts.json')
            accounts = json.loads(read(accounts_file)) if os.path.exists(accounts_file) else {}
            if action == 'telemetry':
                return self.keep_upload(body)
            if action not in ('verifyaccount', 'deleteuserdata'):
                return self.answer(404, 'Unknown cloud action.')
            if account in accounts and accounts[account] != password:
                return self.answer(401, 'The password is not correct for this account.')
            if action == 'verifyaccount':
                accounts[account] = password
            elif account in accounts:
                del accounts[account]
            else:
                return self.answer(404, 'There is no account for this email.')
            with open(accounts_file, 'w') as f:
                json.dump(accounts, f)
        if action == 'verifyaccount':
            self.answer(200, json.dumps({'Id': sorted(accounts).index(account) + 1, 'Email': account, 'FirstName': '', 'LastName': ''}))
        else:
            self.answer(200, 'OK')

    def keep_upload(self, body):
        message = email.message_from_bytes(b'Content-Type: ' + self.headers['Content-Type'].encode() + b'\r\n\r\n' + body)
        for part in message.walk():
            if part.get_filename():
                name = 'telemetry-%s-%s' % (datetime.now().strftime('%Y%m%d%H%M%S%f'), os.path.basename(part.get_filename()))
                with open(os.path.join(self.data_folder, name), 'wb') as f:
                    f.write(part.get_payload(decode=True))
        self.answer(200, 'OK')

    def answer(self, status, content, content_type='text/plain; charset=utf-8'):
        data = content if isinstance(content, bytes) else content.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the web services DrareVia uses.')
    parser.add_argument('--port', type=int, default=8079)
    parser.add_argument('--data', default=os.path.join(tempfile.gettempdir(), 'drarevia-webservices'))
    args = parser.parse_args()
    os.makedirs(args.data, exist_ok=True)
    Handler.data_folder = args.data
    ThreadingHTTPServer(('127.0.0.1', args.port), Handler).serve_forever()


if __name__ == '__main__':
    main()
