// Stands in for a MongoDB server on this machine (no mongod can be had here): the in-memory
// data store of the stub, its persistence to the data folder (one BSON file per collection),
// users, unique indexes and the value helpers that let `mingo` work on BSON values.
'use strict';
const fs = require('fs');
const path = require('path');
const BSON = require('bson');
const { Long, Decimal128, ObjectId } = BSON;

// Int64 stays a Long so that it round-trips; Int32/Double become plain numbers.
const DOPTS = { promoteLongs: false };

class CmdError extends Error {
  constructor(code, codeName, msg, extra) { super(msg); this.code = code; this.codeName = codeName; this.extra = extra; }
}

const isPlain = (v) => v !== null && typeof v === 'object' && !Array.isArray(v) &&
  (Object.getPrototypeOf(v) === Object.prototype || Object.getPrototypeOf(v) === null);
const num = (v) => (v == null ? undefined : v._bsontype === 'Long' ? v.toNumber()
  : v._bsontype === 'Decimal128' ? Number(v.toString()) : Number(v));

// A Binary seen by mingo: compared and sorted by subtype and bytes, turned back on output.
class QBin {
  constructor(b) { Object.defineProperty(this, 'raw', { value: b }); }
  toString() { return this.raw.sub_type + ':' + Buffer.from(this.raw.buffer.subarray(0, this.raw.position)).toString('hex'); }
}

// An integer from 2^53 to 2^63 (where doubles are no longer 1 apart: the program's ids are UTC ticks) seen by mingo:
// of type "number" to it, equal by its digits, and ordered by valueOf, a string that sorts as the value does
// and reads as a number on the same side of ±2^53, so that it also compares right with plain numbers.
class QLong {
  constructor(raw, b) { Object.defineProperties(this, { raw: { value: raw }, b: { value: b } }); }
  get [Symbol.toStringTag]() { return 'Number'; }
  toString() { return String(this.b); }
  valueOf() { return this.b < 0n ? '-' + String(2n ** 63n + 2n ** 53n + this.b).padStart(19, '0') : String(this.b).padStart(19, '0'); }
}
const qNum = (raw, n) => (Math.abs(n) >= 2 ** 53 && Math.abs(n) <= 2 ** 63 ? new QLong(raw, raw._bsontype === 'Long' ? raw.toBigInt() : BigInt(n)) : n);

// The "view" of a value that mingo can compare: Long and Decimal128 become numbers (past 2^53, Long and Double a QLong).
function toQ(v) {
  if (typeof v === 'number') return qNum(v, v);
  if (v === null || typeof v !== 'object') return v;
  if (Array.isArray(v)) {
    let ch = false;
    const a = v.map((x) => { const y = toQ(x); if (y !== x) ch = true; return y; });
    return ch ? a : v;
  }
  switch (v._bsontype) {
    case 'Long': return qNum(v, v.toNumber());
    case 'Decimal128': return Number(v.toString());
    case 'Int32': case 'Double': return qNum(v, v.valueOf());
    case 'Binary': return new QBin(v);
  }
  if (!isPlain(v)) return v;
  let out = null;
  for (const k of Object.keys(v)) {
    const x = v[k], y = toQ(x);
    if (y !== x) { if (!out) out = { ...v }; out[k] = y; }
  }
  return out || v;
}

const viewCache = new WeakMap();
const viewToRaw = new WeakMap();
function view(doc) {
  let v = viewCache.get(doc);
  if (!v) { v = toQ(doc); viewCache.set(doc, v); if (v !== doc) viewToRaw.set(v, doc); }
  return v;
}
function fromQ(v) {
  if (v === null || typeof v !== 'object') return v;
  const raw = viewToRaw.get(v);
  if (raw) return raw;
  if (v instanceof QBin || v instanceof QLong) return v.raw;
  if (Array.isArray(v)) return v.map(fromQ);
  if (!isPlain(v)) return v;
  const o = {};
  for (const k of Object.keys(v)) o[k] = fromQ(v[k]);
  return o;
}

// Deep copy of plain objects and arrays; BSON values are shared (they are not changed in place).
function clone(v) {
  if (Array.isArray(v)) return v.map(clone);
  if (isPlain(v)) { const o = {}; for (const k of Object.keys(v)) o[k] = clone(v[k]); return o; }
  return v;
}

// A string that is equal for values MongoDB takes as equal (numbers across types).
function keyStr(v) {
  if (v === undefined || v === null) return 'null';
  if (typeof v === 'number') return 'n:' + (Number.isInteger(v) ? BigInt(v) : v);
  if (typeof v === 'string') return 's:' + JSON.stringify(v);
  if (typeof v === 'boolean') return 'b:' + v;
  if (v instanceof Date) return 'd:' + v.getTime();
  if (Array.isArray(v)) return '[' + v.map(keyStr).join(',') + ']';
  switch (v._bsontype) {
    case 'Long': return 'n:' + v.toString();
    case 'Int32': case 'Double': return 'n:' + v.valueOf();
    case 'Decimal128': return 'n:' + Number(v.toString());
    case 'ObjectId': return 'o:' + v.toHexString();
    case 'Binary': return 'x:' + new QBin(v).toString();
  }
  if (isPlain(v)) return '{' + Object.keys(v).map((k) => JSON.stringify(k) + ':' + keyStr(v[k])).join(',') + '}';
  return typeof v + ':' + String(v);
}

function getPath(doc, p) {
  let cur = doc;
  for (const seg of p.split('.')) {
    if (cur === null || typeof cur !== 'object') return undefined;
    if (Array.isArray(cur) && !/^\d+$/.test(seg)) {
      const vals = cur.map((e) => (e !== null && typeof e === 'object' ? e[seg] : undefined)).filter((x) => x !== undefined);
      cur = vals.length ? vals : undefined;
    } else cur = cur[seg];
  }
  return cur;
}

// ---------------------------------------------------------------- collections and files
const dbs = new Map(); // db name -> Map(collection name -> collection)
let dbpath = null;
let seq = 0;
const docSeq = new WeakMap();

function newColl(db, name, options) {
  return { db, name, docs: new Map(), indexes: [{ v: 2, key: { _id: 1 }, name: '_id_' }], options: options || {}, maps: null, uuid: new BSON.UUID() };
}
function getColl(db, name, create) {
  let d = dbs.get(db);
  let c = d && d.get(name);
  if (!c && create) {
    if (!name || name.includes('$') || name.includes('\0')) throw new CmdError(73, 'InvalidNamespace', `Invalid collection name: ${name}`);
    if (!d) dbs.set(db, (d = new Map()));
    d.set(name, (c = newColl(db, name)));
    markDirty(c);
  }
  return c || null;
}
function allDocs(coll) { return coll ? [...coll.docs.values()] : []; }

// Unique index bookkeeping: one Map(key -> doc) per unique index, built when first needed.
const isUnique = (idx) => idx.name === '_id_' || idx.unique === true || idx.unique === 1;
function indexKey(idx, doc) {
  const fields = Object.keys(idx.key);
  const vals = fields.map((f) => getPath(doc, f));
  if (idx.sparse && vals.every((x) => x === undefined)) return null;
  if (idx.partialFilterExpression) {
    const mingo = require('mingo');
    if (!new mingo.Query(toQ(idx.partialFilterExpression)).test(view(doc))) return null;
  }
  return vals.map(keyStr).join('|');
}
function dupError(coll, idx, doc) {
  const keyValue = {};
  for (const f of Object.keys(idx.key)) keyValue[f] = getPath(doc, f) ?? null;
  const shown = Object.entries(keyValue).map(([k, v]) => `${k}: ${BSON.EJSON.stringify(v)}`).join(', ');
  return new CmdError(11000, 'DuplicateKey',
    `E11000 duplicate key error collection: ${coll.db}.${coll.name} index: ${idx.name} dup key: { ${shown} }`,
    { keyPattern: idx.key, keyValue });
}
function buildMap(coll, idx) {
  const m = new Map();
  for (const d of coll.docs.values()) {
    const k = indexKey(idx, d);
    if (k === null) continue;
    if (m.has(k)) throw dupError(coll, idx, d);
    m.set(k, d);
  }
  return m;
}
function maps(coll) {
  if (!coll.maps) {
    coll.maps = new Map();
    for (const idx of coll.indexes) if (isUnique(idx)) coll.maps.set(idx.name, buildMap(coll, idx));
  }
  return coll.maps;
}
function byId(coll, id) { return maps(coll).get('_id_').get(keyStr(id) ) || null; }

// Put doc in place of old (or add it when old is null); refuses duplicate keys, changes nothing then.
function putDoc(coll, old, doc) {
  const m = maps(coll);
  const changes = [];
  for (const idx of coll.indexes) {
    if (!isUnique(idx)) continue;
    const mp = m.get(idx.name);
    const ko = old ? indexKey(idx, old) : null;
    const kn = indexKey(idx, doc);
    if (kn !== null && kn !== ko && mp.has(kn) && mp.get(kn) !== old) throw dupError(coll, idx, doc);
    changes.push([mp, ko, kn]);
  }
  for (const [mp, ko, kn] of changes) {
    if (ko !== null && mp.get(ko) === old) mp.delete(ko);
    if (kn !== null) mp.set(kn, doc);
  }
  const s = old ? docSeq.get(old) : ++seq;
  docSeq.set(doc, s);
  coll.docs.set(s, doc);
  markDirty(coll);
}
function removeDoc(coll, doc) {
  const m = maps(coll);
  for (const idx of coll.indexes) {
    if (!isUnique(idx)) continue;
    const k = indexKey(idx, doc);
    if (k !== null && m.get(idx.name).get(k) === doc) m.get(idx.name).delete(k);
  }
  coll.docs.delete(docSeq.get(doc));
  markDirty(coll);
}
function addIndex(coll, spec) {
  const idx = { v: 2, ...spec };
  if (isUnique(idx)) { const m = buildMap(coll, idx); maps(coll).set(idx.name, m); }
  coll.indexes.push(idx);
  markDirty(coll);
}
function dropIndex(coll, name) {
  coll.indexes = coll.indexes.filter((i) => i.name !== name);
  coll.maps = null;
  markDirty(coll);
}
function dropColl(db, name) {
  const d = dbs.get(db);
  const c = d && d.get(name);
  if (!c) return null;
  d.delete(name);
  if (!d.size) dbs.delete(db);
  dirty.set(fileBase(db, name), null);
  schedule();
  return c;
}

// Persistence: <dbpath>/<db>/<collection>.bson holds the documents one after the other,
// <collection>.json the indexes and options. Written shortly after each change.
const dirty = new Map(); // file base -> collection (null = removed)
let timer = null;
const enc = (s) => encodeURIComponent(s);
const fileBase = (db, name) => path.join(dbpath, enc(db), enc(name));
function markDirty(coll) { dirty.set(fileBase(coll.db, coll.name), coll); schedule(); }
function schedule() { if (!timer) timer = setTimeout(flush, 200); }
function writeAtomic(file, data) {
  fs.mkdirSync(path.dirname(file), { recursive: true });
  fs.writeFileSync(file + '.tmp', data);
  fs.renameSync(file + '.tmp', file);
}
function flush() {
  if (timer) { clearTimeout(timer); timer = null; }
  for (const [base, coll] of dirty) {
    try {
      if (!coll) {
        for (const ext of ['.bson', '.json']) fs.rmSync(base + ext, { force: true });
        try { fs.rmdirSync(path.dirname(base)); } catch { /* not empty */ }
        continue;
      }
      const parts = [];
      for (const d of coll.docs.values()) parts.push(BSON.serialize(d));
      writeAtomic(base + '.bson', Buffer.concat(parts));
      writeAtomic(base + '.json', BSON.EJSON.stringify({ indexes: coll.indexes, options: coll.options, uuid: coll.uuid }, null, 1, { relaxed: false }));
    } catch (e) { console.error(`[mongodb-stub] could not write ${base}: ${e.message}`); }
  }
  dirty.clear();
}
function load(dir) {
  dbpath = path.resolve(dir);
  fs.mkdirSync(dbpath, { recursive: true });
  for (const dd of fs.readdirSync(dbpath, { withFileTypes: true })) {
    if (!dd.isDirectory()) continue;
    const db = decodeURIComponent(dd.name);
    for (const f of fs.readdirSync(path.join(dbpath, dd.name))) {
      if (!f.endsWith('.bson')) continue;
      const name = decodeURIComponent(f.slice(0, -5));
      const base = path.join(dbpath, dd.name, f.slice(0, -5));
      const coll = newColl(db, name);
      if (fs.existsSync(base + '.json')) {
        const meta = BSON.EJSON.parse(fs.readFileSync(base + '.json', 'utf8'), { relaxed: false });
        coll.indexes = meta.indexes || coll.indexes;
        coll.options = meta.options || {};
        if (meta.uuid) coll.uuid = meta.uuid;
      }
      const buf = fs.readFileSync(base + '.bson');
      for (let p = 0; p + 4 <= buf.length;) {
        const n = buf.readInt32LE(p);
        const d = BSON.deserialize(buf.subarray(p, p + n), DOPTS);
        const s = ++seq;
        docSeq.set(d, s);
        coll.docs.set(s, d);
        p += n;
      }
      if (!dbs.has(db)) dbs.set(db, new Map());
      dbs.get(db).set(name, coll);
    }
  }
}

// ---------------------------------------------------------------- users (SCRAM credentials)
const crypto = require('crypto');
const users = new Map(); // "db.user" -> { db, user, roles, 'SCRAM-SHA-1': {...}, 'SCRAM-SHA-256': {...} }
const MECHS = { 'SCRAM-SHA-1': { hash: 'sha1', len: 20, iter: 10000 }, 'SCRAM-SHA-256': { hash: 'sha256', len: 32, iter: 15000 } };
const hmac = (h, key, s) => crypto.createHmac(h, key).update(s).digest();
function scramCreds(mech, user, pwd) {
  const m = MECHS[mech];
  const pass = mech === 'SCRAM-SHA-1' ? crypto.createHash('md5').update(`${user}:mongo:${pwd}`).digest('hex') : pwd.normalize('NFKC');
  const salt = crypto.randomBytes(m.len === 20 ? 16 : 28);
  const salted = crypto.pbkdf2Sync(pass, salt, m.iter, m.len, m.hash);
  const clientKey = hmac(m.hash, salted, 'Client Key');
  return {
    iter: m.iter, salt: salt.toString('base64'),
    storedKey: crypto.createHash(m.hash).update(clientKey).digest('base64'),
    serverKey: hmac(m.hash, salted, 'Server Key').toString('base64'),
  };
}
const usersFile = () => path.join(dbpath, 'users.json');
function loadUsers() {
  if (fs.existsSync(usersFile())) for (const u of JSON.parse(fs.readFileSync(usersFile(), 'utf8'))) users.set(`${u.db}.${u.user}`, u);
}
function setUser(db, user, pwd, roles) {
  const u = { db, user, roles: roles || [{ role: 'root', db: 'admin' }] };
  for (const mech of Object.keys(MECHS)) u[mech] = scramCreds(mech, user, pwd);
  users.set(`${db}.${user}`, u);
  writeAtomic(usersFile(), JSON.stringify([...users.values()], null, 1));
}

module.exports = {
  BSON, DOPTS, CmdError, isPlain, num, toQ, view, fromQ, clone, keyStr, getPath,
  dbs, getColl, allDocs, byId, putDoc, removeDoc, addIndex, dropIndex, dropColl, markDirty, flush, load,
  users, MECHS, hmac, loadUsers, setUser, ObjectId, Long, Decimal128,
};
