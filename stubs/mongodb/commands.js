// Stands in for a MongoDB server on this machine (no mongod can be had here): the database
// commands of the stub. Filters, updates, projections, sorting and aggregation are done by `mingo`.
'use strict';
const mingo = require('mingo');
require('mingo/init/system');
const { createUpdater } = require('mingo/updater');
const { compare } = require('mingo/util');
const S = require('./store');
const { BSON, CmdError, isPlain, num, toQ, view, fromQ, clone, keyStr, getPath, Long, Decimal128, ObjectId } = S;

const mingoUpdate = createUpdater({ cloneMode: 'none' });
const MAX_BATCH_BYTES = 16 * 1024 * 1024 - 64 * 1024;

const notFound = (ns) => new CmdError(26, 'NamespaceNotFound', `ns not found: ${ns}`);
const ensureIdFirst = (d) => {
  const keys = Object.keys(d);
  if (!('_id' in d) || keys[0] === '_id') return d;
  const { _id, ...rest } = d;
  return { _id, ...rest };
};

// ---------------------------------------------------------------- selecting documents
function select(coll, filter, sort, limit) {
  if (!coll) return [];
  filter = filter || {};
  const keys = Object.keys(filter);
  if (keys.length === 1 && keys[0] === '_id' && !isPlain(filter._id) && !Array.isArray(filter._id) && !(filter._id instanceof RegExp)) {
    const d = S.byId(coll, filter._id);
    return d ? [d] : [];
  }
  const q = new mingo.Query(toQ(filter));
  const noSort = !sort || !Object.keys(sort).length;
  let out = [];
  for (const d of coll.docs.values()) {
    if (q.test(view(d))) { out.push(d); if (noSort && limit && out.length >= limit) break; }
  }
  if (!noSort) {
    const sortQ = {};
    for (const [k, v] of Object.entries(sort)) if (typeof v !== 'object') sortQ[k] = num(v) < 0 ? -1 : 1;
    const vm = new Map(out.map((d) => [view(d), d]));
    out = new mingo.Aggregator([{ $sort: sortQ }]).run([...vm.keys()]).map((v) => vm.get(v));
  }
  return out;
}
function project(docs, projection) {
  if (!projection || !Object.keys(projection).length) return docs;
  return new mingo.Query({}).find(docs, projection).all().map(ensureIdFirst);
}

// ---------------------------------------------------------------- cursors
const cursors = new Map();
let cursorSeq = 0;
function batch(cur, size) {
  const out = [];
  let bytes = 0;
  while (cur.pos < cur.docs.length && (!size || out.length < size)) {
    const n = BSON.calculateObjectSize(cur.docs[cur.pos]);
    if (out.length && bytes + n > MAX_BATCH_BYTES) break;
    out.push(cur.docs[cur.pos++]);
    bytes += n;
  }
  return out;
}
function cursorReply(ns, docs, batchSize, singleBatch) {
  const cur = { ns, docs, pos: 0, used: Date.now() };
  const bs = batchSize === undefined ? 101 : batchSize;
  const first = bs === 0 ? [] : batch(cur, bs);
  let id = Long.ZERO;
  if (cur.pos < docs.length && !singleBatch) {
    id = Long.fromNumber(++cursorSeq);
    cursors.set(id.toString(), cur);
  }
  return { cursor: { firstBatch: first, id, ns }, ok: 1 };
}
setInterval(() => {
  const old = Date.now() - 10 * 60 * 1000;
  for (const [k, c] of cursors) if (c.used < old) cursors.delete(k);
}, 60 * 1000).unref();

// ---------------------------------------------------------------- updates
function parseDec(s) {
  const m = /^(-?)(\d*)(?:\.(\d*))?(?:E([+-]?\d+))?$/i.exec(String(s));
  if (!m) return null;
  let scale = (m[3] || '').length - Number(m[4] || 0);
  let mant = BigInt((m[1] || '') + ((m[2] || '') + (m[3] || '') || '0'));
  if (scale < 0) { mant *= 10n ** BigInt(-scale); scale = 0; }
  return { mant, scale };
}
function fmtDec({ mant, scale }) {
  const neg = mant < 0n;
  let s = (neg ? -mant : mant).toString().padStart(scale + 1, '0');
  if (scale) s = s.slice(0, -scale) + '.' + s.slice(-scale);
  return Decimal128.fromString((neg ? '-' : '') + s);
}
function arith(a, b, op, p) {
  const t = (x) => (typeof x === 'number' ? 'num' : x && (x._bsontype === 'Long' || x._bsontype === 'Decimal128') ? x._bsontype : null);
  if (!t(a) || !t(b)) throw new CmdError(14, 'TypeMismatch', `Cannot apply ${op} to a value of non-numeric type (field '${p}')`);
  if (op === '$min' || op === '$max') {
    const c = compare(toQ(a), toQ(b));
    return (op === '$min' ? c <= 0 : c >= 0) ? a : b;
  }
  if (t(a) === 'Decimal128' || t(b) === 'Decimal128') {
    const x = parseDec(a.toString()), y = parseDec(b.toString());
    if (x && y) {
      if (op === '$mul') return fmtDec({ mant: x.mant * y.mant, scale: x.scale + y.scale });
      const sc = Math.max(x.scale, y.scale);
      return fmtDec({ mant: x.mant * 10n ** BigInt(sc - x.scale) + y.mant * 10n ** BigInt(sc - y.scale), scale: sc });
    }
  }
  const na = num(a), nb = num(b);
  if ((t(a) === 'Long' || t(b) === 'Long') && Number.isInteger(na) && Number.isInteger(nb)) {
    const x = BigInt(a.toString()), y = BigInt(b.toString());
    return Long.fromBigInt(op === '$inc' ? x + y : x * y);
  }
  return op === '$inc' ? na + nb : na * nb;
}
function numericOp(d, op, expr, arrayFilters, query) {
  for (const [p, by] of Object.entries(expr)) {
    if (p.includes('$')) { mingoUpdate(d, { [op]: { [p]: by } }, arrayFilters, {}); continue; }
    const segs = p.split('.');
    let parent = d;
    for (const s of segs.slice(0, -1)) {
      if (parent[s] === undefined) parent[s] = {};
      parent = parent[s];
      if (parent === null || typeof parent !== 'object') throw new CmdError(28, 'PathNotViable', `Cannot create field in path '${p}'`);
    }
    const k = segs[segs.length - 1], cur = parent[k];
    if (cur === undefined) parent[k] = op === '$mul' ? (typeof by === 'number' ? 0 : arith(by, 0, '$mul', p)) : by;
    else parent[k] = arith(cur, by, op, p);
  }
}
// Resolves the positional "$" of a path to the index of the first array element the query matched.
function positional(d, p, query) {
  const i = p.indexOf('.$.') >= 0 ? p.indexOf('.$.') : p.endsWith('.$') ? p.length - 2 : -1;
  if (i < 0 || p.startsWith('$[', i + 1)) return p;
  const arrPath = p.slice(0, i);
  const arr = getPath(d, arrPath);
  if (!Array.isArray(arr)) throw new CmdError(2, 'BadValue', `The positional operator did not find the match needed from the query.`);
  const sub = {};
  for (const [k, v] of Object.entries(query || {})) if (k === arrPath || k.startsWith(arrPath + '.')) sub[k] = v;
  const q = new mingo.Query(toQ(sub));
  for (let n = 0; n < arr.length; n++) {
    const probe = {};
    let o = probe;
    const segs = arrPath.split('.');
    segs.forEach((s, j) => { o[s] = j === segs.length - 1 ? [toQ(arr[n])] : {}; o = o[s]; });
    if (q.test(probe)) return p.slice(0, i) + '.' + n + p.slice(i + 2);
  }
  throw new CmdError(2, 'BadValue', `The positional operator did not find the match needed from the query.`);
}
function applyUpdate(raw, u, arrayFilters, query, isInsert) {
  if (Array.isArray(u)) {
    const out = new mingo.Aggregator(u).run([clone(raw)])[0];
    return ensureIdFirst(out);
  }
  const ops = Object.keys(u);
  if (!ops.length || !ops[0].startsWith('$')) {
    if (ops.some((k) => k.startsWith('$'))) throw new CmdError(9, 'FailedToParse', 'Unknown modifier mixed with replacement fields');
    if (u._id !== undefined && raw._id !== undefined && keyStr(u._id) !== keyStr(raw._id))
      throw new CmdError(66, 'ImmutableField', `After applying the update, the (immutable) field '_id' was found to have been altered to _id: ${BSON.EJSON.stringify(u._id)}`);
    const { _id, ...rest } = u;
    return raw._id !== undefined ? { _id: raw._id, ...rest } : ensureIdFirst({ ...u });
  }
  const d = clone(raw);
  for (const op of ops) {
    let expr = u[op];
    if (!isPlain(expr)) throw new CmdError(9, 'FailedToParse', `Modifiers operate on fields but we found another type instead: ${op}`);
    const fixed = {};
    for (const [p, v] of Object.entries(expr)) fixed[positional(d, p, query)] = v;
    expr = fixed;
    if (op === '$setOnInsert') { if (isInsert) mingoUpdate(d, { $set: expr }); continue; }
    if (['$inc', '$mul', '$min', '$max'].includes(op)) { numericOp(d, op, expr, arrayFilters || [], query); continue; }
    if (op === '$currentDate') { for (const p of Object.keys(expr)) mingoUpdate(d, { $set: { [p]: new Date() } }); continue; }
    try { mingoUpdate(d, { [op]: expr }, arrayFilters || [], {}); } catch (e) { throw new CmdError(9, 'FailedToParse', e.message); }
  }
  if (raw._id !== undefined && keyStr(d._id) !== keyStr(raw._id))
    throw new CmdError(66, 'ImmutableField', "Performing an update on the path '_id' would modify the immutable field '_id'");
  return d;
}
// The document an upsert starts from: the equality conditions of the query.
function seed(q, d = {}) {
  for (const [k, v] of Object.entries(q || {})) {
    if (k === '$and') { for (const s of v) seed(s, d); continue; }
    if (k.startsWith('$')) continue;
    let val = v;
    if (isPlain(v) && Object.keys(v).some((x) => x.startsWith('$'))) { if (!('$eq' in v)) continue; val = v.$eq; }
    if (v instanceof RegExp) continue;
    mingoUpdate(d, { $set: { [k]: val } });
  }
  return d;
}
function upsertDoc(coll, q, u, arrayFilters) {
  let d;
  if (Array.isArray(u) || Object.keys(u).some((k) => k.startsWith('$'))) d = applyUpdate(seed(q), u, arrayFilters, q, true);
  else { const s = seed(q); d = { ...u }; if (d._id === undefined && s._id !== undefined) d._id = s._id; }
  if (d._id === undefined) d._id = new ObjectId();
  d = ensureIdFirst(d);
  S.putDoc(coll, null, d);
  return d;
}
const same = (a, b) => Buffer.from(BSON.serialize(a)).equals(Buffer.from(BSON.serialize(b)));

// Computed integers past the Int32 range (e.g. a $sum of Int64 fields) go back as Int64.
function longs(v) {
  if (typeof v === 'number') return Number.isSafeInteger(v) && (v > 2147483647 || v < -2147483648) ? Long.fromNumber(v) : v;
  if (Array.isArray(v)) return v.map(longs);
  if (!isPlain(v)) return v;
  const o = {};
  for (const k of Object.keys(v)) o[k] = longs(v[k]);
  return o;
}

// ---------------------------------------------------------------- commands
const dbList = () => {
  const names = new Set(['admin', ...S.dbs.keys()]);
  return [...names].sort();
};
const dbSize = (db) => { let n = 0; for (const c of (S.dbs.get(db) || new Map()).values()) for (const d of c.docs.values()) n += BSON.calculateObjectSize(d); return n; };
const writeErr = (i, e) => ({ index: i, code: e.code || 2, codeName: e.codeName, errmsg: e.message, ...(e.extra || {}) });
const wrap = (e) => (e instanceof CmdError ? e : new CmdError(2, 'BadValue', e.message));

const commands = {
  ping: () => ({ ok: 1 }),
  buildinfo: () => ({
    version: '7.0.0', gitVersion: 'mongodb-stub', versionArray: [7, 0, 0, 0], bits: 64, debug: false,
    maxBsonObjectSize: 16 * 1024 * 1024, storageEngines: ['memory'], modules: [], javascriptEngine: 'none', ok: 1,
  }),
  getparameter: (cmd) => {
    const known = { featureCompatibilityVersion: { version: '7.0' }, authenticationMechanisms: Object.keys(S.MECHS) };
    const out = {};
    for (const k of Object.keys(known)) if (cmd.getParameter === '*' || (typeof cmd.getParameter === 'object' && cmd.getParameter.allParameters) || k in cmd) out[k] = known[k];
    return { ...out, ok: 1 };
  },
  getlog: (cmd) => (cmd.getLog === '*' ? { names: ['global', 'startupWarnings'], ok: 1 } : { totalLinesWritten: 0, log: [], ok: 1 }),
  endsessions: () => ({ ok: 1 }),
  killsessions: () => ({ ok: 1 }),
  refreshsessions: () => ({ ok: 1 }),
  aborttransaction: () => ({ ok: 1 }),
  committransaction: () => ({ ok: 1 }),

  createuser: (cmd, db) => {
    const user = cmd.createUser;
    if (typeof user !== 'string' || !user) throw new CmdError(2, 'BadValue', 'createUser needs a user name');
    if (typeof cmd.pwd !== 'string' || !cmd.pwd) throw new CmdError(2, 'BadValue', 'Must provide a \'pwd\' field for all user documents, except those with \'$external\' as the user\'s source db');
    if (S.users.has(`${db}.${user}`)) throw new CmdError(51003, 'Location51003', `User "${user}@${db}" already exists`);
    const roles = (cmd.roles || []).map((r) => (typeof r === 'string' ? { role: r, db } : { role: r.role, db: r.db }));
    S.setUser(db, user, cmd.pwd, roles);
    return { ok: 1 };
  },

  listdatabases: (cmd) => {
    let list = dbList().map((name) => (cmd.nameOnly ? { name } : { name, sizeOnDisk: dbSize(name), empty: !S.dbs.has(name) }));
    if (cmd.filter && Object.keys(cmd.filter).length) list = new mingo.Query(toQ(cmd.filter)).find(list).all();
    const res = { databases: list, ok: 1 };
    if (!cmd.nameOnly) res.totalSize = list.reduce((a, d) => a + d.sizeOnDisk, 0);
    return res;
  },
  listcollections: (cmd, db) => {
    let list = [...(S.dbs.get(db) || new Map()).values()].map((c) => (cmd.nameOnly ? { name: c.name, type: 'collection' } : {
      name: c.name, type: 'collection', options: c.options, info: { readOnly: false, uuid: c.uuid }, idIndex: { v: 2, key: { _id: 1 }, name: '_id_' },
    }));
    if (cmd.filter && Object.keys(cmd.filter).length) list = new mingo.Query(toQ(cmd.filter)).find(list).all();
    return cursorReply(`${db}.$cmd.listCollections`, list, cmd.cursor && num(cmd.cursor.batchSize));
  },
  create: (cmd, db) => {
    if (S.getColl(db, cmd.create)) throw new CmdError(48, 'NamespaceExists', `Collection ${db}.${cmd.create} already exists.`);
    const { create, $db, lsid, $clusterTime, writeConcern, $readPreference, ...options } = cmd;
    S.getColl(db, cmd.create, true).options = options;
    return { ok: 1 };
  },
  drop: (cmd, db) => {
    const c = S.dropColl(db, cmd.drop);
    if (!c) throw notFound(`${db}.${cmd.drop}`);
    return { nIndexesWas: c.indexes.length, ns: `${db}.${cmd.drop}`, ok: 1 };
  },
  dropdatabase: (cmd, db) => {
    for (const name of [...(S.dbs.get(db) || new Map()).keys()]) S.dropColl(db, name);
    return { dropped: db, ok: 1 };
  },

  find: (cmd, db) => {
    const coll = S.getColl(db, cmd.find);
    const skip = num(cmd.skip) || 0, limit = Math.abs(num(cmd.limit) || 0);
    let docs = select(coll, cmd.filter, cmd.sort, limit ? skip + limit : 0).slice(skip);
    if (limit) docs = docs.slice(0, limit);
    docs = project(docs, cmd.projection);
    return cursorReply(`${db}.${cmd.find}`, docs, num(cmd.batchSize), cmd.singleBatch || num(cmd.limit) < 0);
  },
  getmore: (cmd) => {
    const key = cmd.getMore.toString();
    const cur = cursors.get(key);
    if (!cur) throw new CmdError(43, 'CursorNotFound', `cursor id ${key} not found`);
    cur.used = Date.now();
    const docs = batch(cur, num(cmd.batchSize));
    const done = cur.pos >= cur.docs.length;
    if (done) cursors.delete(key);
    return { cursor: { nextBatch: docs, id: done ? Long.ZERO : cmd.getMore, ns: cur.ns }, ok: 1 };
  },
  killcursors: (cmd) => {
    const killed = [], missing = [];
    for (const id of cmd.cursors || []) (cursors.delete(id.toString()) ? killed : missing).push(id);
    return { cursorsKilled: killed, cursorsNotFound: missing, cursorsAlive: [], cursorsUnknown: [], ok: 1 };
  },
  count: (cmd, db) => {
    const coll = S.getColl(db, cmd.count);
    const skip = num(cmd.skip) || 0, limit = Math.abs(num(cmd.limit) || 0);
    let n = Math.max(0, select(coll, cmd.query).length - skip);
    if (limit) n = Math.min(n, limit);
    return { n, ok: 1 };
  },
  distinct: (cmd, db) => {
    const seen = new Map();
    for (const d of select(S.getColl(db, cmd.distinct), cmd.query)) {
      let v = getPath(d, cmd.key);
      if (v === undefined) continue;
      for (const x of Array.isArray(v) ? v : [v]) if (!seen.has(keyStr(x))) seen.set(keyStr(x), x);
    }
    return { values: [...seen.values()], ok: 1 };
  },
  aggregate: (cmd, db) => {
    if (typeof cmd.aggregate !== 'string') throw new CmdError(2, 'BadValue', 'aggregate on a database (aggregate: 1) is not supported by this stub');
    if (cmd.explain) throw new CmdError(2, 'BadValue', 'explain is not supported by this stub');
    const pipeline = cmd.pipeline || [];
    const stages = pipeline.map((s) => Object.keys(s)[0]);
    if (stages.some((s) => s === '$out' || s === '$merge')) throw new CmdError(2, 'BadValue', '$out/$merge are not supported by this stub');
    const safe = stages.every((s) => ['$match', '$sort', '$skip', '$limit', '$count', '$group', '$sortByCount', '$project'].includes(s));
    const input = S.allDocs(S.getColl(db, cmd.aggregate)).map((d) => (safe ? view(d) : clone(view(d))));
    const agg = new mingo.Aggregator(toQ(pipeline), {
      collectionResolver: (name) => S.allDocs(S.getColl(db, name)).map((d) => clone(view(d))),
    });
    const out = agg.run(input).map((d) => longs(fromQ(d)));
    return cursorReply(`${db}.${cmd.aggregate}`, out, cmd.cursor && num(cmd.cursor.batchSize));
  },

  insert: (cmd, db) => {
    const coll = S.getColl(db, cmd.insert, true);
    const writeErrors = [];
    let n = 0;
    (cmd.documents || []).forEach((doc, i) => {
      if (writeErrors.length && cmd.ordered !== false) return;
      try {
        const d = ensureIdFirst(doc._id === undefined ? { _id: new ObjectId(), ...doc } : doc);
        S.putDoc(coll, null, d);
        n++;
      } catch (e) { writeErrors.push(writeErr(i, wrap(e))); }
    });
    return writeErrors.length ? { n, writeErrors, ok: 1 } : { n, ok: 1 };
  },
  update: (cmd, db) => {
    const coll = S.getColl(db, cmd.update, true);
    const writeErrors = [], upserted = [];
    let n = 0, nModified = 0;
    (cmd.updates || []).forEach((st, i) => {
      if (writeErrors.length && cmd.ordered !== false) return;
      try {
        const matches = select(coll, st.q, st.sort, st.multi ? 0 : 1);
        const todo = st.multi ? matches : matches.slice(0, 1);
        if (!todo.length && st.upsert) {
          const d = upsertDoc(coll, st.q, st.u, st.arrayFilters);
          upserted.push({ index: i, _id: d._id });
          n++;
          return;
        }
        for (const raw of todo) {
          const d = applyUpdate(raw, st.u, st.arrayFilters, st.q, false);
          n++;
          if (same(raw, d)) continue;
          S.putDoc(coll, raw, d);
          nModified++;
        }
      } catch (e) { writeErrors.push(writeErr(i, wrap(e))); }
    });
    const res = { n, nModified, ok: 1 };
    if (upserted.length) res.upserted = upserted;
    if (writeErrors.length) res.writeErrors = writeErrors;
    return res;
  },
  delete: (cmd, db) => {
    const coll = S.getColl(db, cmd.delete);
    const writeErrors = [];
    let n = 0;
    (cmd.deletes || []).forEach((st, i) => {
      if (writeErrors.length && cmd.ordered !== false) return;
      try {
        const one = num(st.limit) === 1;
        const matches = select(coll, st.q, null, one ? 1 : 0);
        for (const d of one ? matches.slice(0, 1) : matches) { S.removeDoc(coll, d); n++; }
      } catch (e) { writeErrors.push(writeErr(i, wrap(e))); }
    });
    return writeErrors.length ? { n, writeErrors, ok: 1 } : { n, ok: 1 };
  },
  findandmodify: (cmd, db) => {
    const name = cmd.findAndModify || cmd.findandmodify;
    const coll = S.getColl(db, name, !cmd.remove);
    const raw = select(coll, cmd.query, cmd.sort, 1)[0];
    const out = (d) => (d ? project([d], cmd.fields)[0] : null);
    if (cmd.remove) {
      if (raw) S.removeDoc(coll, raw);
      return { lastErrorObject: { n: raw ? 1 : 0 }, value: out(raw), ok: 1 };
    }
    if (!cmd.update) throw new CmdError(9, 'FailedToParse', 'Either an update or remove=true must be specified');
    if (raw) {
      const d = applyUpdate(raw, cmd.update, cmd.arrayFilters, cmd.query, false);
      if (!same(raw, d)) S.putDoc(coll, raw, d);
      return { lastErrorObject: { n: 1, updatedExisting: true }, value: out(cmd.new ? d : raw), ok: 1 };
    }
    if (cmd.upsert) {
      const d = upsertDoc(coll, cmd.query, cmd.update, cmd.arrayFilters);
      return { lastErrorObject: { n: 1, updatedExisting: false, upserted: d._id }, value: out(cmd.new ? d : null), ok: 1 };
    }
    return { lastErrorObject: { n: 0, updatedExisting: false }, value: null, ok: 1 };
  },

  createindexes: (cmd, db) => {
    const existed = !!S.getColl(db, cmd.createIndexes);
    const coll = S.getColl(db, cmd.createIndexes, true);
    const before = coll.indexes.length;
    for (const spec of cmd.indexes || []) {
      const keyS = keyStr(toQ(spec.key));
      const same = coll.indexes.find((x) => x.name === spec.name || keyStr(toQ(x.key)) === keyS);
      if (same) {
        if (same.name !== spec.name) throw new CmdError(85, 'IndexOptionsConflict', `Index already exists with a different name: ${same.name}`);
        if (keyStr(toQ(same.key)) !== keyS) throw new CmdError(86, 'IndexKeySpecsConflict', `An existing index has the same name as the requested index but different keys: ${spec.name}`);
        continue;
      }
      S.addIndex(coll, spec);
    }
    return { createdCollectionAutomatically: !existed, numIndexesBefore: before, numIndexesAfter: coll.indexes.length, ok: 1 };
  },
  listindexes: (cmd, db) => {
    const coll = S.getColl(db, cmd.listIndexes);
    if (!coll) throw notFound(`${db}.${cmd.listIndexes}`);
    return cursorReply(`${db}.${cmd.listIndexes}`, coll.indexes, cmd.cursor && num(cmd.cursor.batchSize));
  },
  dropindexes: (cmd, db) => {
    const name = cmd.dropIndexes || cmd.deleteIndexes;
    const coll = S.getColl(db, name);
    if (!coll) throw notFound(`${db}.${name}`);
    const was = coll.indexes.length;
    let names;
    if (cmd.index === '*') names = coll.indexes.filter((i) => i.name !== '_id_').map((i) => i.name);
    else if (Array.isArray(cmd.index)) names = cmd.index;
    else if (typeof cmd.index === 'string') names = [cmd.index];
    else {
      const f = coll.indexes.find((i) => keyStr(toQ(i.key)) === keyStr(toQ(cmd.index)));
      names = [f ? f.name : BSON.EJSON.stringify(cmd.index)];
    }
    for (const nm of names) {
      if (nm === '_id_') throw new CmdError(72, 'InvalidOptions', 'cannot drop _id index');
      if (!coll.indexes.some((i) => i.name === nm)) throw new CmdError(27, 'IndexNotFound', `index not found with name [${nm}]`);
    }
    for (const nm of names) S.dropIndex(coll, nm);
    return { nIndexesWas: was, ok: 1 };
  },
};
commands.deleteindexes = commands.dropindexes;

module.exports = { commands };
