// Stand-in, on this machine only, for the outgoing mail servers UtilsType.SendEmail reaches (EmailConfig):
// SMTP over SSL on port 465 (the default mail host, pointed here by stubs/azure/start.sh) and plain SMTP on
// 127.0.0.1:25 (EmailConfig.ForLocalHmailServer). It takes every message, signed in or not, and writes each
// one as it came, as an .eml file, to the mail folder; it relays nothing. With --crl it also serves the CA's
// certificate revocation list that the SSL certificate names (MailKit checks it) over HTTP at /ca.crl.
//   node server.js --dir <mail folder> [--cert smtp.crt --key smtp.key] [--ssl-port 465] [--port 25]
//                  [--crl ca.crl --crl-port 8465]
'use strict';
const fs = require('fs');
const path = require('path');
const http = require('http');
const { SMTPServer } = require('smtp-server');

function option(name, fallback) {
  const i = process.argv.indexOf('--' + name);
  return i > 0 && i + 1 < process.argv.length ? process.argv[i + 1] : fallback;
}

const dir = path.resolve(option('dir', process.env.STUB_MAIL_DIR || path.join(__dirname, 'mail')));
fs.mkdirSync(dir, { recursive: true });
let count = 0;

function onData(stream, session, callback) {
  const chunks = [];
  stream.on('data', (chunk) => chunks.push(chunk));
  stream.on('end', () => {
    const name = `${new Date().toISOString().replace(/[:.]/g, '-')}-${process.pid}-${++count}.eml`;
    // Written under a temporary name first, so a reader of the folder never sees half a message.
    fs.writeFileSync(path.join(dir, name + '.tmp'), Buffer.concat(chunks));
    fs.renameSync(path.join(dir, name + '.tmp'), path.join(dir, name));
    console.log(`${name}: from ${session.envelope.mailFrom.address} to ${session.envelope.rcptTo.map((r) => r.address).join(', ')}`);
    callback();
  });
}

const common = {
  authOptional: true,
  allowInsecureAuth: true,
  disabledCommands: [],
  onAuth(auth, session, callback) { callback(null, { user: auth.username }); },
  onData,
  logger: false,
};

const cert = option('cert');
const servers = [[new SMTPServer({ ...common, disabledCommands: ['STARTTLS'] }), Number(option('port', 25))]];
if (cert) {
  servers.push([new SMTPServer({ ...common, secure: true, cert: fs.readFileSync(cert), key: fs.readFileSync(option('key')) }),
    Number(option('ssl-port', 465))]);
}
for (const [server, port] of servers) {
  server.on('error', (err) => console.error(`port ${port}: ${err.message}`));
  server.listen(port, '127.0.0.1', () => console.log(`SMTP stand-in on 127.0.0.1:${port}, mail to ${dir}`));
}

const crl = option('crl');
if (crl) {
  const crlPort = Number(option('crl-port', 8465));
  http.createServer((req, res) => {
    if (req.url !== '/ca.crl') {
      res.writeHead(404).end();
      return;
    }
    res.writeHead(200, { 'Content-Type': 'application/pkix-crl' }).end(fs.readFileSync(crl));
  }).listen(crlPort, '127.0.0.1', () => console.log(`CRL on http://127.0.0.1:${crlPort}/ca.crl`));
}
