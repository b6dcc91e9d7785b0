// Stands in for Azure Service Bus messaging (AMQP 1.0 over TLS, 127.0.0.1:5671), on this machine
// only, for what Azure.Messaging.ServiceBus does in 002 (SetupQueueMessageHandlers' processors)
// and in the library's MessageService: SASL MSSBCBS, the CBS put-token exchange (any token is
// accepted), a sender to a topic, scheduling and cancelling through the topic's $management node,
// and peek-lock receivers on `topic/Subscriptions/name` with complete, abandon and lock renewal.
// Topics, subscriptions and rules are the ones server.js's administration REST keeps: this module
// runs in the same process and reads the same state object. Messages, scheduled ones and the
// sequence number live there too (under `amqp`), so they outlast a restart. A message whose
// scheduled enqueue time lies ahead waits until then; at its time it goes to each subscription
// with a rule that matches it ($Default's 1=1, TrueFilter, or a correlation filter).
// Built on the rhea package (AMQP 1.0).
'use strict';
const rhea = require('rhea');
const crypto = require('crypto');
const types = rhea.types;

const SEC_HEADER = 0x70;
const SEC_DELIVERY_ANNOTATIONS = 0x71;
const SEC_MESSAGE_ANNOTATIONS = 0x72;
const SECTION_CODES = { 'amqp:header:list': 0x70, 'amqp:delivery-annotations:map': 0x71, 'amqp:message-annotations:map': 0x72 };
const TIMESTAMP_ARRAY = 0x83;
const LONG_ARRAY = 0x81;

// rhea hands a receiver the decoded message only; the bytes the client sent are kept beside it, so
// that the message is delivered exactly as it was sent.
const decode = rhea.message.decode;
rhea.message.decode = (buffer) => Object.defineProperty(decode(buffer), 'raw', { value: buffer });

function start({ namespace, save, extractElement, key, cert, port, log }) {
  const state = () => {
    const ns = namespace();
    ns.amqp ||= { nextSeq: 1, scheduled: [], queues: {} };
    return ns;
  };
  const locks = new Map(); // lock token (hex, AMQP uuid byte order) -> { msg, queue, until, delivery }
  const consumers = new Map(); // queue key ("topic/sub", lower case) -> Set of sending links

  // ------------------------------------------------------------ entities and rules
  function subscription(queue) {
    const [t, s] = queue.split('/');
    const topic = state().topics[t];
    return topic && topic.subs[s];
  }
  function duration(inner, name, fallbackMs) {
    const m = /^P(?:(\d+)D)?(?:T(?:(\d+)H)?(?:(\d+)M)?(?:([\d.]+)S)?)?$/.exec((extractElement(inner, name) || '').trim());
    if (!m) return fallbackMs;
    return (((Number(m[1] || 0) * 24 + Number(m[2] || 0)) * 60 + Number(m[3] || 0)) * 60 + Number(m[4] || 0)) * 1000;
  }
  const unescape = (s) => s.replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&quot;/g, '"').replace(/&apos;/g, "'").replace(/&amp;/g, '&');
  function ruleMatches(inner, msg) {
    const type = ((/<(?:[\w.-]+:)?Filter\b[^>]*?\btype="(?:[\w.-]+:)?(\w+)"/.exec(inner)) || [])[1];
    if (type === 'TrueFilter') return true;
    if (type === 'SqlFilter') return /^\s*1\s*=\s*1\s*$/.test(extractElement(inner, 'SqlExpression') || '');
    if (type !== 'CorrelationFilter') return false;
    const filter = extractElement(inner, 'Filter') || '';
    const p = msg;
    const system = {
      CorrelationId: p.correlation_id, MessageId: p.message_id, To: p.to, ReplyTo: p.reply_to, Label: p.subject,
      SessionId: p.group_id, ReplyToSessionId: p.reply_to_group_id, ContentType: p.content_type,
    };
    for (const [name, value] of Object.entries(system)) {
      const want = extractElement(filter.replace(/<(?:[\w.-]+:)?Properties\b[\s\S]*?<\/(?:[\w.-]+:)?Properties>/, ''), name);
      if (want && unescape(want) !== String(value)) return false;
    }
    const props = msg.application_properties || {};
    for (const kv of filter.matchAll(/<(?:[\w.-]+:)?KeyValueOfstringanyType>([\s\S]*?)<\/(?:[\w.-]+:)?KeyValueOfstringanyType>/g)) {
      const k = unescape(extractElement(kv[1], 'Key') || '');
      const v = unescape(extractElement(kv[1], 'Value') || '');
      if (!(k in props) || String(props[k]) !== v) return false;
    }
    return true;
  }

  // ------------------------------------------------------------ messages
  function accept(topicKey, raw) {
    const ns = state();
    const seq = ns.amqp.nextSeq++;
    const at = rhea.message.decode(raw).message_annotations?.['x-opt-scheduled-enqueue-time'];
    const time = at instanceof Date ? at.getTime() : 0;
    ns.amqp.scheduled.push({ topic: topicKey, seq, at: time, raw: raw.toString('base64') });
    save();
    if (time <= Date.now()) tick();
    else log(`service bus: message ${seq} on ${topicKey} scheduled for ${new Date(time).toISOString()}`);
    return seq;
  }
  function enqueueDue() {
    const ns = state();
    const now = Date.now();
    const due = ns.amqp.scheduled.filter(m => m.at <= now);
    if (!due.length) return;
    ns.amqp.scheduled = ns.amqp.scheduled.filter(m => m.at > now);
    for (const m of due) {
      const topic = ns.topics[m.topic];
      const decoded = rhea.message.decode(Buffer.from(m.raw, 'base64'));
      const to = [];
      for (const [subKey, sub] of Object.entries(topic ? topic.subs : {})) {
        if (!Object.values(sub.rules).some(r => ruleMatches(r.inner, decoded))) continue;
        const queue = `${m.topic}/${subKey}`;
        (ns.amqp.queues[queue] ||= []).push({ seq: m.seq, enqueued: now, raw: m.raw, deliveries: 0 });
        to.push(subKey);
      }
      log(`service bus: message ${m.seq} on ${m.topic} enqueued to [${to.join(', ')}]`);
    }
    save();
  }
  // The payload as delivered: the sent sections, with the header's delivery count and the broker's
  // annotations (sequence number, enqueued time, lock expiry) set.
  function payload(msg, lockedUntil) {
    const reader = new types.Reader(Buffer.from(msg.raw, 'base64'));
    let header = [];
    let annotations = [];
    const rest = [];
    while (reader.remaining()) {
      const section = reader.read();
      const d = section.descriptor && section.descriptor.value;
      const code = typeof d === 'string' ? SECTION_CODES[d] : Number(d);
      if (code === SEC_HEADER) header = section.value.slice();
      else if (code === SEC_MESSAGE_ANNOTATIONS) annotations = section.value.slice();
      else if (code !== SEC_DELIVERY_ANNOTATIONS) rest.push(section);
    }
    while (header.length < 5) header.push(types.Null());
    header[4] = types.wrap_uint(msg.deliveries - 1);
    const own = {
      'x-opt-sequence-number': types.wrap_long(msg.seq),
      'x-opt-enqueued-time': types.wrap_timestamp(msg.enqueued),
      'x-opt-locked-until': types.wrap_timestamp(lockedUntil),
    };
    const kept = [];
    for (let i = 0; i + 1 < annotations.length; i += 2) {
      if (!(String(annotations[i].value) in own)) kept.push(annotations[i], annotations[i + 1]);
    }
    for (const [k, v] of Object.entries(own)) kept.push(types.wrap_symbol(k), v);
    const writer = new types.Writer();
    writer.write(types.described(types.wrap_ulong(SEC_HEADER), types.wrap_list(header)));
    writer.write(types.described(types.wrap_ulong(SEC_MESSAGE_ANNOTATIONS), types.Map32(kept)));
    rest.forEach(s => writer.write(s));
    return writer.toBuffer();
  }
  // .NET reads the delivery tag as a Guid (first three fields little-endian); the management
  // requests carry it as an AMQP uuid (big-endian), which is the form the locks are kept under.
  const uuidOfTag = (t) => Buffer.concat([Buffer.from(t.subarray(0, 4)).reverse(), Buffer.from(t.subarray(4, 6)).reverse(),
    Buffer.from(t.subarray(6, 8)).reverse(), t.subarray(8, 16)]).toString('hex');

  function pump(queue) {
    const links = consumers.get(queue);
    const sub = subscription(queue);
    const messages = state().amqp.queues[queue] || [];
    if (!links || !sub) return;
    const lockMs = duration(sub.inner, 'LockDuration', 60000);
    const maxDeliveries = Number(extractElement(sub.inner, 'MaxDeliveryCount')) || 10;
    let changed = false;
    for (const link of links) {
      if (!link.is_open()) continue;
      for (const msg of messages) {
        if (!link.sendable()) break;
        if ([...locks.values()].some(l => l.msg === msg)) continue;
        if (msg.deliveries >= maxDeliveries) continue;
        msg.deliveries++;
        changed = true;
        const tag = crypto.randomBytes(16);
        const until = Date.now() + lockMs;
        const delivery = link.send(payload(msg, until), tag, 0);
        const token = uuidOfTag(tag);
        delivery.lockToken = token;
        locks.set(token, { msg, queue, until, delivery });
      }
    }
    // Messages past their maximum delivery count leave the subscription (Service Bus moves them to
    // its dead-letter queue, which nothing here reads).
    const dead = messages.filter(m => m.deliveries >= maxDeliveries && ![...locks.values()].some(l => l.msg === m));
    for (const m of dead) {
      messages.splice(messages.indexOf(m), 1);
      log(`service bus: message ${m.seq} in ${queue} dead-lettered after ${m.deliveries} deliveries`);
      changed = true;
    }
    if (changed) save();
  }
  function settle(token, completed) {
    const lock = locks.get(token);
    if (!lock) return false;
    locks.delete(token);
    if (completed) {
      const list = state().amqp.queues[lock.queue] || [];
      const i = list.indexOf(lock.msg);
      if (i >= 0) list.splice(i, 1);
      save();
      log(`service bus: message ${lock.msg.seq} in ${lock.queue} completed`);
    }
    setImmediate(() => pump(lock.queue));
    return true;
  }
  function tick() {
    enqueueDue();
    const now = Date.now();
    for (const [token, lock] of locks) if (lock.until <= now) settle(token, false);
    for (const queue of consumers.keys()) pump(queue);
  }
  setInterval(tick, 1000).unref();

  // ------------------------------------------------------------ management and CBS
  function reply(context, request, status, description, body) {
    const connection = context.connection;
    const to = request.reply_to;
    const link = connection.find_sender(l => l.remote.attach && l.remote.attach.target && l.remote.attach.target.address === to) ||
      connection.find_sender(l => l.remote.attach && l.remote.attach.source && l.remote.attach.source.address === context.receiver.remote.attach.target.address);
    if (!link) return log(`service bus: no reply link for ${to}`);
    link.send({
      correlation_id: request.message_id,
      to,
      application_properties: {
        'status-code': types.wrap_int(status), 'status-description': description,
        statusCode: types.wrap_int(status), statusDescription: description,
      },
      body: body === undefined ? null : body,
    });
  }
  function management(context, address, request) {
    const op = request.application_properties && request.application_properties.operation;
    const body = request.body || {};
    const entity = address.slice(0, -'/$management'.length).toLowerCase();
    const ns = state();
    if (op === 'com.microsoft:schedule-message') {
      const topicKey = entity;
      if (!ns.topics[topicKey]) return reply(context, request, 404, `Entity '${entity}' was not found.`);
      const seqs = (body.messages || []).map(m => accept(topicKey, Buffer.from(m.message)));
      return reply(context, request, 200, 'OK', { 'sequence-numbers': types.wrap_array(seqs, LONG_ARRAY) });
    }
    if (op === 'com.microsoft:cancel-scheduled-message') {
      const cancel = new Set((body['sequence-numbers'] || []).map(Number));
      ns.amqp.scheduled = ns.amqp.scheduled.filter(m => !(m.topic === entity && cancel.has(m.seq)));
      save();
      log(`service bus: cancelled scheduled [${[...cancel].join(', ')}] on ${entity}`);
      return reply(context, request, 200, 'OK', {});
    }
    if (op === 'com.microsoft:renew-lock') {
      const tokens = (body['lock-tokens'] || []).map(t => Buffer.from(t).toString('hex'));
      if (tokens.some(t => !locks.has(t))) return reply(context, request, 410, 'The lock supplied is invalid: it has expired or the message was already removed.');
      const expirations = tokens.map(t => {
        const lock = locks.get(t);
        lock.until = Date.now() + duration(subscription(lock.queue).inner, 'LockDuration', 60000);
        return lock.until;
      });
      return reply(context, request, 200, 'OK', { expirations: types.wrap_array(expirations, TIMESTAMP_ARRAY) });
    }
    if (op === 'com.microsoft:update-disposition') {
      const status = body['disposition-status'];
      const tokens = (body['lock-tokens'] || []).map(t => Buffer.from(t).toString('hex'));
      if (status !== 'completed' && status !== 'abandoned') return reply(context, request, 501, `disposition ${status} is not served`);
      if (tokens.some(t => !locks.has(t))) return reply(context, request, 410, 'The lock supplied is invalid: it has expired or the message was already removed.');
      tokens.forEach(t => settle(t, status === 'completed'));
      return reply(context, request, 200, 'OK', {});
    }
    return reply(context, request, 501, `operation ${op} is not served`);
  }

  // ------------------------------------------------------------ links
  function mirror(link, maxMessageSize) {
    const remote = link.remote.attach;
    link.set_source(remote.source || {});
    link.set_target(remote.target || {});
    link.local.attach.snd_settle_mode = remote.snd_settle_mode;
    link.local.attach.rcv_settle_mode = remote.rcv_settle_mode;
    if (maxMessageSize) link.local.attach.max_message_size = maxMessageSize;
  }
  function refuse(link, description) {
    log(`service bus: refused link: ${description}`);
    link.close({ condition: 'amqp:not-found', description });
  }
  // Link addresses may come as the whole URI (amqps://host/entity) or with a leading slash.
  const entityPath = (terminus) => ((terminus && terminus.address) || '').replace(/^amqps?:\/\/[^/]*/i, '').replace(/^\/+/, '');
  const isNode = (a) => a === '$cbs' || /\/\$management$/i.test(a);

  const container = rhea.create_container({ id: 'servicebus-stand-in' });
  container.sasl_server_mechanisms.enable_anonymous();
  container.sasl_server_mechanisms.MSSBCBS = container.sasl_server_mechanisms.ANONYMOUS;

  container.on('receiver_open', (context) => {
    const link = context.receiver;
    const address = entityPath(link.remote.attach.target);
    if (isNode(address)) return mirror(link);
    const topicKey = address.toLowerCase();
    if (!state().topics[topicKey]) return refuse(link, `The messaging entity '${address}' could not be found.`);
    mirror(link, 1024 * 1024);
  });
  container.on('sender_open', (context) => {
    const link = context.sender;
    const address = entityPath(link.remote.attach.source);
    if (isNode(address)) return mirror(link);
    const parts = address.toLowerCase().split('/');
    const queue = `${parts[0]}/${parts[2]}`;
    if (parts.length !== 3 || parts[1] !== 'subscriptions' || !subscription(queue)) {
      return refuse(link, `The messaging entity '${address}' could not be found.`);
    }
    mirror(link);
    link.queue = queue;
    if (!consumers.has(queue)) consumers.set(queue, new Set());
    consumers.get(queue).add(link);
  });
  container.on('message', (context) => {
    const address = entityPath(context.receiver.remote.attach.target);
    const request = context.message;
    if (address === '$cbs') return reply(context, request, 202, 'Accepted');
    if (isNode(address)) return management(context, address, request);
    accept(address.toLowerCase(), request.raw);
  });
  container.on('sendable', (context) => { if (context.sender.queue) pump(context.sender.queue); });
  for (const outcome of ['accepted', 'released', 'modified', 'rejected']) {
    container.on(outcome, (context) => {
      const d = context.delivery;
      if (!d.lockToken) return;
      // A lock that expired (and was given back) can no longer settle its message.
      const lost = !locks.has(d.lockToken) && rhea.message.rejected({ error: { condition: 'com.microsoft:message-lock-lost',
        description: 'The lock supplied is invalid. Either the lock expired, or the message has already been removed from the queue.' } });
      d.update(true, (lost || d.remote_state).described());
      settle(d.lockToken, outcome === 'accepted');
      d.lockToken = undefined;
    });
  }
  // A closed link or connection gives its locked messages back at once.
  function drop(link) {
    if (!link || !link.queue) return;
    consumers.get(link.queue)?.delete(link);
    for (const [token, lock] of locks) if (lock.delivery.link === link) settle(token, false);
  }
  container.on('sender_close', (context) => drop(context.sender));
  container.on('disconnected', (context) => {
    const conn = context.connection;
    for (const set of consumers.values()) for (const link of [...set]) if (link.connection === conn) drop(link);
  });
  container.on('error', (e) => log('service bus: amqp error', e && e.message));

  const server = container.listen({ port, host: '127.0.0.1', transport: 'tls', key, cert });
  server.on('listening', () => log(`service bus messaging (AMQP) listening on amqps://127.0.0.1:${port}`));
  return server;
}

module.exports = { start };
