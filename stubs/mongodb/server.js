#!/usr/bin/env node
// Stands in for a MongoDB server on this machine (no mongod can be had here): a small server
// speaking the MongoDB wire protocol (OP_MSG, and OP_QUERY for the legacy handshake) on
// 127.0.0.1, with SCRAM-SHA-1/SCRAM-SHA-256 authentication, keeping its data in memory and in
// a data folder. Not a real MongoDB; see README.md.
//
//   node server.js [--port 27017] [--dbpath DIR] [--user db:user:password]... [--verbose]
//   env: MONGO_STUB_PORT, MONGO_STUB_DBPATH, MONGO_STUB_USER (db:user:password)
'use strict';
const net = require('net');
const path = require('path');
const crypto = require('crypto');
const S = require('./store');
const { commands } = require('./commands');
const { BSON, CmdError } = S;

// ---------------------------------------------------------------- settings
const opts = {
  port: Number(process.env.MONGO_STUB_PORT || 27017),
  dbpath: process.env.MONGO_STUB_DBPATH || path.join(__dirname, 'data'),
  users: process.env.MONGO_STUB_USER ? [process.env.MONGO_STUB_USER] : [],
  verbose: false,
};
for (let i = 2; i < process.argv.length; i++) {
  const m = /^--([^=]+)(?:=(.*))?$/.exec(process.argv[i]);
  if (!m) { console.error(`unexpected argument: ${process.argv[i]}`); process.exit(2); }
  const key = m[1];
  if (key === 'verbose') { opts.verbose = true; continue; }
  const val = m[2] !== undefined ? m[2] : process.argv[++i];
  if (val === undefined) { console.error(`--${key} needs a value`); process.exit(2); }
  if (key === 'port') opts.port = Number(val);
  else if (key === 'dbpath') opts.dbpath = val;
  else if (key === 'user') opts.users.push(val);
  else { console.error(`unknown option --${key}`); process.exit(2); }
}

// ---------------------------------------------------------------- handshake and authentication
function hello(conn, cmd) {
  const res = {
    helloOk: true, isWritablePrimary: true, ismaster: true,
    maxBsonObjectSize: 16 * 1024 * 1024, maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000,
    localTime: new Date(), logicalSessionTimeoutMinutes: 30, connectionId: conn.id,
    minWireVersion: 0, maxWireVersion: 21, readOnly: false, ok: 1,
  };
  if (typeof cmd.saslSupportedMechs === 'string' && S.users.has(cmd.saslSupportedMechs)) res.saslSupportedMechs = Object.keys(S.MECHS);
  return res; // speculativeAuthenticate is not answered: the driver then runs saslStart.
}
const payloadStr = (p) => (typeof p === 'string' ? p : Buffer.from(p.buffer.subarray(0, p.position)).toString('utf8'));
const payload = (s) => new BSON.Binary(Buffer.from(s));
function attrs(s) {
  const o = {};
  for (const part of s.split(',')) { const i = part.indexOf('='); if (i > 0) o[part.slice(0, i)] = part.slice(i + 1); }
  return o;
}
const authFailed = () => new CmdError(18, 'AuthenticationFailed', 'Authentication failed.');
function saslStart(conn, cmd, db) {
  const mech = cmd.mechanism;
  if (!S.MECHS[mech]) throw new CmdError(334, 'MechanismUnavailable', `Received authentication for mechanism ${mech} which is not enabled`);
  const m = /^[nyp][^,]*,[^,]*,(.*)$/s.exec(payloadStr(cmd.payload));
  if (!m) throw authFailed();
  const bare = m[1], a = attrs(bare);
  const user = (a.n || '').replace(/=2C/g, ',').replace(/=3D/g, '=');
  const u = S.users.get(`${db}.${user}`);
  if (!u || !u[mech] || !a.r) { console.error(`[mongodb-stub] authentication failed: no user ${user}@${db}`); throw authFailed(); }
  const cr = u[mech];
  const nonce = a.r + crypto.randomBytes(24).toString('base64');
  const serverFirst = `r=${nonce},s=${cr.salt},i=${cr.iter}`;
  const skipEmpty = !!(cmd.options && cmd.options.skipEmptyExchange);
  conn.sasl = { mech, user, db, bare, serverFirst, nonce, cr, skipEmpty, verified: false };
  return { conversationId: 1, done: false, payload: payload(serverFirst), ok: 1 };
}
function saslContinue(conn, cmd) {
  const s = conn.sasl;
  if (!s) throw new CmdError(17, 'ProtocolError', 'No SASL session state found');
  if (s.verified) { conn.sasl = null; return { conversationId: 1, done: true, payload: payload(''), ok: 1 }; }
  conn.sasl = null;
  const msg = payloadStr(cmd.payload);
  const pi = msg.lastIndexOf(',p=');
  const a = attrs(msg);
  if (pi < 0 || a.r !== s.nonce) throw authFailed();
  const authMsg = `${s.bare},${s.serverFirst},${msg.slice(0, pi)}`;
  const h = S.MECHS[s.mech].hash;
  const storedKey = Buffer.from(s.cr.storedKey, 'base64');
  const sig = S.hmac(h, storedKey, authMsg);
  const proof = Buffer.from(a.p, 'base64');
  if (proof.length !== sig.length) throw authFailed();
  const clientKey = Buffer.alloc(sig.length);
  for (let i = 0; i < sig.length; i++) clientKey[i] = proof[i] ^ sig[i];
  if (!crypto.timingSafeEqual(crypto.createHash(h).update(clientKey).digest(), storedKey)) {
    console.error(`[mongodb-stub] authentication failed: wrong password for ${s.user}@${s.db}`);
    throw authFailed();
  }
  conn.authed = { user: s.user, db: s.db };
  const v = 'v=' + S.hmac(h, Buffer.from(s.cr.serverKey, 'base64'), authMsg).toString('base64');
  if (!s.skipEmpty) { s.verified = true; conn.sasl = s; }
  return { conversationId: 1, done: s.skipEmpty, payload: payload(v), ok: 1 };
}

// ---------------------------------------------------------------- dispatch
const OPEN = new Set(['hello', 'ismaster', 'buildinfo', 'saslstart', 'saslcontinue', 'ping', 'endsessions']);
function runCommand(conn, cmd) {
  const name = Object.keys(cmd)[0] || '';
  const lname = name.toLowerCase();
  const db = cmd.$db || 'admin';
  if (opts.verbose) console.error(`[mongodb-stub] #${conn.id} ${db} ${name}${cmd.mechanism ? ' ' + cmd.mechanism : ''}`);
  try {
    if (lname === 'hello' || lname === 'ismaster') return hello(conn, cmd);
    if (lname === 'saslstart') return saslStart(conn, cmd, db);
    if (lname === 'saslcontinue') return saslContinue(conn, cmd);
    if (S.users.size && !conn.authed && !OPEN.has(lname)) throw new CmdError(13, 'Unauthorized', `Command ${name} requires authentication`);
    const h = Object.prototype.hasOwnProperty.call(commands, lname) ? commands[lname] : null;
    if (!h) {
      console.error(`[mongodb-stub] unknown command '${name}' on ${db}: ${BSON.EJSON.stringify(cmd).slice(0, 400)}`);
      return { ok: 0, errmsg: `no such command: '${name}'`, code: 59, codeName: 'CommandNotFound' };
    }
    return h(cmd, db, conn);
  } catch (e) {
    if (!(e instanceof CmdError)) console.error(`[mongodb-stub] ${name} failed:`, e);
    const err = e instanceof CmdError ? e : new CmdError(2, 'BadValue', e.message);
    return { ok: 0, errmsg: err.message, code: err.code, codeName: err.codeName, ...(err.extra || {}) };
  }
}

// ---------------------------------------------------------------- wire protocol
const OP_REPLY = 1, OP_QUERY = 2004, OP_COMPRESSED = 2012, OP_MSG = 2013;
let requestSeq = 0;
const header = (len, responseTo, op) => {
  const h = Buffer.alloc(16);
  h.writeInt32LE(len, 0); h.writeInt32LE(++requestSeq & 0x7fffffff, 4); h.writeInt32LE(responseTo, 8); h.writeInt32LE(op, 12);
  return h;
};
const ser = (doc) => Buffer.from(BSON.serialize(doc, { ignoreUndefined: true }));

function handleMessage(conn, sock, msg) {
  const reqId = msg.readInt32LE(4), op = msg.readInt32LE(12);
  if (op === OP_MSG) {
    const flags = msg.readUInt32LE(16);
    const end = msg.length - (flags & 1 ? 4 : 0);
    let p = 20, cmd = null;
    const seqs = [];
    while (p < end) {
      const kind = msg[p++];
      if (kind === 0) {
        const n = msg.readInt32LE(p);
        cmd = BSON.deserialize(msg.subarray(p, p + n), S.DOPTS);
        p += n;
      } else if (kind === 1) {
        const sEnd = p + msg.readInt32LE(p);
        const z = msg.indexOf(0, p + 4);
        const id = msg.toString('utf8', p + 4, z);
        const docs = [];
        for (let q = z + 1; q < sEnd;) { const n = msg.readInt32LE(q); docs.push(BSON.deserialize(msg.subarray(q, q + n), S.DOPTS)); q += n; }
        seqs.push([id, docs]);
        p = sEnd;
      } else throw new Error(`unknown OP_MSG section kind ${kind}`);
    }
    for (const [id, docs] of seqs) cmd[id] = docs;
    const reply = runCommand(conn, cmd);
    if (flags & 2) return; // moreToCome: the client wants no answer
    const body = ser(reply);
    const pre = Buffer.alloc(5); // flagBits 0, section kind 0
    sock.write(Buffer.concat([header(16 + 5 + body.length, reqId, OP_MSG), pre, body]));
  } else if (op === OP_QUERY) {
    const z = msg.indexOf(0, 20);
    const ns = msg.toString('utf8', 20, z);
    let p = z + 1 + 8;
    const q = BSON.deserialize(msg.subarray(p, p + msg.readInt32LE(p)), S.DOPTS);
    let cmd = q.$query || q.query || q;
    const [db, coll] = [ns.slice(0, ns.indexOf('.')), ns.slice(ns.indexOf('.') + 1)];
    cmd = coll === '$cmd' ? { ...cmd, $db: db } : null;
    const reply = cmd ? runCommand(conn, cmd) : { ok: 0, errmsg: 'OP_QUERY is only supported for commands', code: 5739101, codeName: 'Location5739101' };
    const body = ser(reply);
    const fixed = Buffer.alloc(20); // responseFlags, cursorID (0), startingFrom
    fixed.writeInt32LE(1, 16); // numberReturned
    sock.write(Buffer.concat([header(16 + 20 + body.length, reqId, OP_REPLY), fixed, body]));
  } else {
    console.error(`[mongodb-stub] unsupported opCode ${op}${op === OP_COMPRESSED ? ' (compression is not offered)' : ''}; closing connection`);
    sock.destroy();
  }
}

let connSeq = 0;
const server = net.createServer((sock) => {
  const conn = { id: ++connSeq, authed: null, sasl: null };
  let chunks = [], total = 0, need = 0;
  sock.setNoDelay(true);
  sock.on('error', () => {});
  sock.on('data', (chunk) => {
    chunks.push(chunk);
    total += chunk.length;
    while (total >= 4) {
      if (!need) {
        if (chunks.length > 1) chunks = [Buffer.concat(chunks)];
        need = chunks[0].readInt32LE(0);
        if (need < 16 || need > 64 * 1024 * 1024) { sock.destroy(); return; }
      }
      if (total < need) return;
      const all = chunks.length > 1 ? Buffer.concat(chunks) : chunks[0];
      const msg = all.subarray(0, need);
      const rest = all.subarray(need);
      chunks = rest.length ? [rest] : [];
      total = rest.length;
      need = 0;
      try { handleMessage(conn, sock, msg); } catch (e) {
        console.error('[mongodb-stub] bad message, closing connection:', e);
        sock.destroy();
        return;
      }
    }
  });
});

// ---------------------------------------------------------------- start
S.load(opts.dbpath);
S.loadUsers();
for (const spec of opts.users) {
  const m = /^([^:]+):([^:]+):(.*)$/s.exec(spec);
  if (!m) { console.error(`--user wants db:user:password, got ${spec}`); process.exit(2); }
  S.setUser(m[1], m[2], m[3]);
}
const stop = () => { S.flush(); process.exit(0); };
process.on('SIGINT', stop);
process.on('SIGTERM', stop);
process.on('exit', () => S.flush());
server.on('error', (e) => { console.error(`[mongodb-stub] ${e.message}`); process.exit(1); });
server.listen(opts.port, '127.0.0.1', () => {
  console.log(`mongodb-stub listening on 127.0.0.1:${server.address().port} (dbpath ${path.resolve(opts.dbpath)}, ${S.users.size} user(s))`);
});
