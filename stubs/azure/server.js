// Stands in for three Azure services that 002/003 reach over HTTPS while starting, on this
// machine only (127.0.0.1:443, routed by Host header; /etc/hosts and the certificate come from
// start.sh):
//   - Microsoft Entra ID sign-in (what ClientSecretCredential / MSAL calls): instance discovery,
//     OpenID configuration and the client-credentials token endpoint. Any client is given an
//     unsigned token; nothing is checked.
//   - Azure Key Vault secrets (list with nextLink paging, get by name/version), read from
//     secrets.json, behind the vault's bearer-token challenge.
//   - Azure Service Bus administration REST (ATOM XML) for topics, subscriptions and rules, kept
//     in a JSON state file. Its AMQP messaging (amqp.js, port 5671) runs in this process on the
//     same state. All the Service Bus host names are one namespace.
// Node.js built-in modules, and rhea (through amqp.js).
'use strict';
const https = require('https');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const DIR = __dirname;
const RUN = process.env.STUB_RUN_DIR || path.join(DIR, 'run');
const LOGIN_HOST = process.env.STUB_LOGIN_HOST || 'login.azure.example';
const SERVICEBUS_HOSTS = (process.env.STUB_SERVICEBUS_HOSTS || 'sample-bus.example').split(/\s+/).filter(Boolean);
// The tenant the vault's challenge names. Azure.Identity refuses a challenge for a tenant other
// than the credential's own, so this is the tenant of SharedNonUIConstants.GetTenantId() in this copy.
const TENANT = process.env.STUB_TENANT_ID || '00000000-0000-0000-0000-000000000000';
const SECRETS_FILE = process.env.STUB_SECRETS_FILE || path.join(DIR, 'secrets.json');
const SB_STATE_FILE = path.join(RUN, 'servicebus-state.json');
const PORT = Number(process.env.STUB_PORT || 443);
const AMQP_PORT = Number(process.env.STUB_AMQP_PORT || 5671);

function log(...a) { console.log(new Date().toISOString(), ...a); }

function send(res, status, body, headers = {}) {
  const buf = Buffer.from(body === undefined ? '' : body);
  res.writeHead(status, { 'Content-Length': buf.length, ...headers });
  res.end(buf);
}
function sendJson(res, status, obj, headers = {}) {
  send(res, status, JSON.stringify(obj), { 'Content-Type': 'application/json; charset=utf-8', ...headers });
}

// ---------------------------------------------------------------- sign-in
function b64url(obj) { return Buffer.from(JSON.stringify(obj)).toString('base64url'); }

function signIn(req, res, url, body) {
  const base = `https://${LOGIN_HOST}`;
  const parts = url.pathname.split('/').filter(Boolean);
  if (req.method === 'GET' && url.pathname === '/common/discovery/instance') {
    return sendJson(res, 200, {
      tenant_discovery_endpoint: `${base}/${TENANT}/v2.0/.well-known/openid-configuration`,
      'api-version': '1.1',
      metadata: [{ preferred_network: LOGIN_HOST, preferred_cache: LOGIN_HOST, aliases: [LOGIN_HOST] }],
    });
  }
  if (req.method === 'GET' && parts.length >= 3 && parts.slice(-2).join('/') === '.well-known/openid-configuration') {
    const t = parts[0];
    return sendJson(res, 200, {
      issuer: `${base}/${t}/v2.0`,
      authorization_endpoint: `${base}/${t}/oauth2/v2.0/authorize`,
      token_endpoint: `${base}/${t}/oauth2/v2.0/token`,
      jwks_uri: `${base}/${t}/discovery/v2.0/keys`,
      response_types_supported: ['code', 'id_token', 'token'],
      subject_types_supported: ['pairwise'],
      id_token_signing_alg_values_supported: ['RS256'],
      token_endpoint_auth_methods_supported: ['client_secret_post', 'private_key_jwt', 'client_secret_basic'],
      tenant_region_scope: 'NA',
      cloud_instance_name: LOGIN_HOST,
    });
  }
  if (req.method === 'GET' && parts.length === 4 && parts.slice(1).join('/') === 'discovery/v2.0/keys') {
    return sendJson(res, 200, { keys: [] });
  }
  if (req.method === 'POST' && parts.length === 4 && parts.slice(1).join('/') === 'oauth2/v2.0/token') {
    const form = new URLSearchParams(body.toString('utf8'));
    const clientId = form.get('client_id') || 'unknown-client';
    const scope = form.get('scope') || '';
    const resource = scope.split(' ').find(s => s.endsWith('/.default')) || scope.split(' ')[0] || '';
    const now = Math.floor(Date.now() / 1000);
    const token = b64url({ alg: 'none', typ: 'JWT' }) + '.' + b64url({
      aud: resource.replace(/\/\.default$/, ''), iss: `${base}/${parts[0]}/v2.0`, tid: parts[0],
      appid: clientId, azp: clientId, sub: clientId, oid: clientId, iat: now, nbf: now, exp: now + 3600,
      stand_in: true,
    }) + '.';
    log(`sign-in: token for client ${clientId}, tenant ${parts[0]}, scope ${scope}`);
    return sendJson(res, 200, {
      token_type: 'Bearer', expires_in: 3599, ext_expires_in: 3599, access_token: token,
    }, { 'Cache-Control': 'no-store' });
  }
  return sendJson(res, 404, { error: 'not_found', error_description: `stand-in sign-in does not serve ${req.method} ${url.pathname}` });
}

// ---------------------------------------------------------------- key vault
function loadVault(host) {
  const all = JSON.parse(fs.readFileSync(SECRETS_FILE, 'utf8'));
  const v = all[host];
  return v && typeof v === 'object' ? v : null;
}
function version(name, value) { return crypto.createHash('sha256').update(name + '\0' + value).digest('hex').slice(0, 32); }
const CREATED = Math.floor(Date.UTC(2024, 0, 1) / 1000);
function attributes() { return { enabled: true, created: CREATED, updated: CREATED, recoveryLevel: 'Recoverable+Purgeable', recoverableDays: 90 }; }

function keyVault(req, res, url, host) {
  const vault = loadVault(host);
  const base = `https://${host}`;
  const auth = req.headers['authorization'] || '';
  if (!/^Bearer \S+/.test(auth)) {
    // The SDK first sends without a token and learns the authority and resource from this
    // challenge. It accepts only a resource whose host the vault host ends with after a dot (as
    // x.vault.azure.net has https://vault.azure.net), so the resource is the vault host less its
    // first label: https://example for app-secrets-vault.example.
    const resource = `https://${host.split('.').slice(1).join('.')}`;
    return sendJson(res, 401, { error: { code: 'Unauthorized', message: 'AKV10000: Request is missing a Bearer or PoP token.' } }, {
      'WWW-Authenticate': `Bearer authorization="https://${LOGIN_HOST}/${TENANT}", resource="${resource}"`,
    });
  }
  const apiVersion = url.searchParams.get('api-version') || '7.5';
  const parts = url.pathname.split('/').filter(Boolean);
  if (req.method !== 'GET' || parts[0] !== 'secrets') {
    return sendJson(res, 405, { error: { code: 'BadParameter', message: `stand-in vault serves only GET /secrets, not ${req.method} ${url.pathname}` } });
  }
  const names = Object.keys(vault).filter(n => !n.startsWith('_')).sort();
  if (parts.length === 1) {
    const top = Math.max(1, Math.min(25, Number(url.searchParams.get('maxresults')) || 25));
    const skip = Number(url.searchParams.get('$skiptoken')) || 0;
    const page = names.slice(skip, skip + top).map(n => ({ id: `${base}/secrets/${n}`, attributes: attributes(), tags: {} }));
    const next = skip + top < names.length
      ? `${base}/secrets?api-version=${encodeURIComponent(apiVersion)}&$skiptoken=${skip + top}&maxresults=${top}` : null;
    return sendJson(res, 200, { value: page, nextLink: next });
  }
  const name = names.find(n => n.toLowerCase() === decodeURIComponent(parts[1]).toLowerCase());
  if (name === undefined || parts.length > 3) {
    return sendJson(res, 404, { error: { code: 'SecretNotFound', message: `A secret with (name/id) ${parts.slice(1).join('/')} was not found in this key vault.` } });
  }
  const value = String(vault[name]);
  const ver = version(name, value);
  if (parts.length === 3 && parts[2] !== 'versions' && parts[2] !== ver) {
    return sendJson(res, 404, { error: { code: 'SecretNotFound', message: `A secret with (name/id) ${name}/${parts[2]} was not found in this key vault.` } });
  }
  if (parts[2] === 'versions') {
    return sendJson(res, 200, { value: [{ id: `${base}/secrets/${name}/${ver}`, attributes: attributes(), tags: {} }], nextLink: null });
  }
  return sendJson(res, 200, { value, id: `${base}/secrets/${name}/${ver}`, attributes: attributes(), tags: {} });
}

// ---------------------------------------------------------------- service bus administration
const ATOM = 'http://www.w3.org/2005/Atom';
const SBNS = 'http://schemas.microsoft.com/netservices/2010/10/servicebus/connect';
const XSI = 'http://www.w3.org/2001/XMLSchema-instance';
const MAXSPAN = 'P10675199DT2H48M5.4775807S';

let sbState = { namespaces: {} };
try { sbState = JSON.parse(fs.readFileSync(SB_STATE_FILE, 'utf8')); } catch { /* first start */ }
function saveSb() {
  fs.mkdirSync(RUN, { recursive: true });
  fs.writeFileSync(SB_STATE_FILE + '.tmp', JSON.stringify(sbState, null, 1));
  fs.renameSync(SB_STATE_FILE + '.tmp', SB_STATE_FILE);
}

// The one namespace that every Service Bus host name serves, kept under the first name.
function sbNamespace() { return (sbState.namespaces[SERVICEBUS_HOSTS[0]] ||= { topics: {} }); }

function esc(s) { return String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;'); }
// Namespace declarations of the whole request body, so that prefixes used inside the kept
// description (e.g. the xsi prefix of a rule filter's type) stay declared.
function nsDecls(xml) {
  const m = {};
  for (const d of xml.matchAll(/\sxmlns:([\w.-]+)="([^"]*)"/g)) m[d[1]] = d[2];
  return m;
}
function extractElement(xml, local) {
  const re = new RegExp(`<((?:[\\w.-]+:)?${local})\\b[^>]*?(/>|>([\\s\\S]*?)</\\1\\s*>)`);
  const m = xml.match(re);
  return m ? (m[3] || '') : null;
}
function hasElement(inner, local) { return new RegExp(`<(?:[\\w.-]+:)?${local}[\\s>/]`).test(inner); }
function removeElement(inner, local) {
  const re = new RegExp(`<((?:[\\w.-]+:)?${local})\\b[^>]*?(/>|>[\\s\\S]*?</\\1\\s*>)`, 'g');
  return inner.replace(re, '');
}
function withDefaults(inner, defaults) {
  for (const l of ['CreatedAt', 'UpdatedAt', 'AccessedAt', 'CountDetails', 'MessageCount', 'SizeInBytes', 'SubscriptionCount', 'EntityAvailabilityStatus']) {
    inner = removeElement(inner, l);
  }
  for (const [k, v] of Object.entries(defaults)) if (!hasElement(inner, k)) inner += `<${k}>${v}</${k}>`;
  return inner;
}
const TOPIC_DEFAULTS = {
  DefaultMessageTimeToLive: MAXSPAN, MaxSizeInMegabytes: '1024', RequiresDuplicateDetection: 'false',
  DuplicateDetectionHistoryTimeWindow: 'PT10M', EnableBatchedOperations: 'true', Status: 'Active',
  SupportOrdering: 'true', AutoDeleteOnIdle: MAXSPAN, EnablePartitioning: 'false', EnableExpress: 'false',
};
const SUB_DEFAULTS = {
  LockDuration: 'PT1M', RequiresSession: 'false', DefaultMessageTimeToLive: MAXSPAN,
  DeadLetteringOnMessageExpiration: 'false', DeadLetteringOnFilterEvaluationExceptions: 'true',
  MaxDeliveryCount: '10', EnableBatchedOperations: 'true', Status: 'Active', AutoDeleteOnIdle: MAXSPAN,
};
const DEFAULT_RULE = '<Filter i:type="SqlFilter"><SqlExpression>1=1</SqlExpression><CompatibilityLevel>20</CompatibilityLevel></Filter>' +
  '<Action i:type="EmptyRuleAction"/><Name>$Default</Name>';

function description(kind, ent) {
  const decls = { i: XSI, ...ent.ns };
  delete decls[''];
  const attrs = Object.entries(decls).map(([p, u]) => ` xmlns:${p}="${esc(u)}"`).join('');
  let extra = `<CreatedAt>${ent.created}</CreatedAt><UpdatedAt>${ent.updated}</UpdatedAt><AccessedAt>${ent.updated}</AccessedAt>`;
  if (kind === 'RuleDescription') extra = `<CreatedAt>${ent.created}</CreatedAt>`;
  if (kind !== 'RuleDescription') {
    extra += `<SizeInBytes>0</SizeInBytes><CountDetails xmlns:d2p1="http://schemas.microsoft.com/netservices/2011/06/servicebus">` +
      '<d2p1:ActiveMessageCount>0</d2p1:ActiveMessageCount><d2p1:DeadLetterMessageCount>0</d2p1:DeadLetterMessageCount>' +
      '<d2p1:ScheduledMessageCount>0</d2p1:ScheduledMessageCount><d2p1:TransferMessageCount>0</d2p1:TransferMessageCount>' +
      '<d2p1:TransferDeadLetterMessageCount>0</d2p1:TransferDeadLetterMessageCount></CountDetails>';
  }
  if (kind === 'SubscriptionDescription') extra += '<MessageCount>0</MessageCount>';
  return `<${kind} xmlns="${SBNS}"${attrs}>${ent.inner}${extra}</${kind}>`;
}
function entry(host, selfPath, kind, ent) {
  const href = `https://${host}/${selfPath}?api-version=2021-05`;
  return `<entry xmlns="${ATOM}"><id>${esc(href)}</id><title type="text">${esc(ent.name)}</title>` +
    `<published>${ent.created}</published><updated>${ent.updated}</updated><author><name>${esc(host.split('.')[0])}</name></author>` +
    `<link rel="self" href="${esc(href)}"/><content type="application/xml">${description(kind, ent)}</content></entry>`;
}
function feed(host, selfPath, title, entries) {
  const href = `https://${host}/${selfPath}?api-version=2021-05`;
  return `<feed xmlns="${ATOM}"><title type="text">${esc(title)}</title><id>${esc(href)}</id>` +
    `<updated>${new Date().toISOString()}</updated><link rel="self" href="${esc(href)}"/>${entries.join('')}</feed>`;
}
function sbError(res, status, code, detail) {
  send(res, status, `<Error><Code>${status}</Code><Detail>${esc(detail)}</Detail></Error>`,
    { 'Content-Type': 'application/xml; charset=utf-8', 'x-ms-stand-in-code': code });
}
function sendAtom(res, status, xml) { send(res, status, xml, { 'Content-Type': 'application/atom+xml;type=entry;charset=utf-8' }); }

function serviceBus(req, res, url, host, body) {
  const auth = req.headers['authorization'] || '';
  // The admin client signs each request with the connection string's SAS key (or a bearer
  // token); any signature is accepted here.
  if (!/^(SharedAccessSignature|Bearer)\s+\S+/.test(auth)) {
    return sbError(res, 401, 'Unauthorized', 'MissingToken: The request has no authorization header.');
  }
  const segs = url.pathname.split('/').filter(Boolean).map(decodeURIComponent);
  const ns = sbNamespace();
  const now = new Date().toISOString();
  // Shapes: [topic] | [topic, Subscriptions] | [topic, Subscriptions, sub] | [.., Rules] | [.., Rules, rule]
  const lower = segs.map(s => s.toLowerCase());
  if (segs.length === 0 || segs[0].startsWith('$') || (segs.length > 1 && lower[1] !== 'subscriptions') ||
      (segs.length > 3 && lower[3] !== 'rules') || segs.length > 5) {
    return sbError(res, 404, 'NotFound', `stand-in Service Bus does not serve ${req.method} ${url.pathname}`);
  }
  const topicKey = lower[0];
  const topic = ns.topics[topicKey];
  const level = segs.length === 1 ? 'topic' : segs.length <= 3 ? 'sub' : 'rule';
  const isList = segs.length === 2 || segs.length === 4;
  const kind = { topic: 'TopicDescription', sub: 'SubscriptionDescription', rule: 'RuleDescription' }[level];

  // Walk to the collection that holds the addressed entity.
  let parent = null;
  let collection = null;
  if (level === 'topic') collection = ns.topics;
  else if (topic) {
    if (level === 'sub') collection = topic.subs;
    else {
      parent = topic.subs[lower[2]];
      collection = parent ? parent.rules : null;
    }
  }
  if (collection === null) {
    return sbError(res, 404, 'MessagingEntityNotFound', `Entity '${segs.slice(0, level === 'sub' ? 1 : 3).join('/')}' was not found.`);
  }
  const pathOf = (name) => level === 'topic' ? name : level === 'sub'
    ? `${topic.name}/Subscriptions/${name}` : `${topic.name}/Subscriptions/${parent.name}/Rules/${name}`;

  if (isList) {
    if (req.method !== 'GET') return sbError(res, 405, 'MethodNotAllowed', 'Only GET lists entities.');
    const skip = Number(url.searchParams.get('$skip')) || 0;
    const top = Number(url.searchParams.get('$top')) || 100;
    const items = Object.values(collection).slice(skip, skip + top).map(e => entry(host, pathOf(e.name), kind, e));
    return sendAtom(res, 200, feed(host, url.pathname.slice(1), level === 'sub' ? 'Subscriptions' : 'Rules', items));
  }

  const name = segs[segs.length - 1];
  const key = name.toLowerCase();
  const existing = collection[key];
  if (req.method === 'GET') {
    if (!existing) return sbError(res, 404, 'MessagingEntityNotFound', `Entity '${url.pathname.slice(1)}' was not found.`);
    return sendAtom(res, 200, entry(host, pathOf(existing.name), kind, existing));
  }
  if (req.method === 'DELETE') {
    if (!existing) return sbError(res, 404, 'MessagingEntityNotFound', `Entity '${url.pathname.slice(1)}' was not found.`);
    delete collection[key];
    saveSb();
    return send(res, 200, '');
  }
  if (req.method === 'PUT') {
    const xml = body.toString('utf8');
    let inner = extractElement(xml, kind);
    if (inner === null) return sbError(res, 400, 'BadRequest', `The request body has no ${kind}.`);
    const isUpdate = req.headers['if-match'] !== undefined;
    if (isUpdate && !existing) return sbError(res, 404, 'MessagingEntityNotFound', `Entity '${url.pathname.slice(1)}' was not found.`);
    if (!isUpdate && existing) return sbError(res, 409, 'MessagingEntityAlreadyExists', `Entity '${url.pathname.slice(1)}' already exists.`);
    const ent = {
      name: existing ? existing.name : name, created: existing ? existing.created : now, updated: now,
      ns: { ...(existing ? existing.ns : {}), ...nsDecls(xml) },
    };
    if (level === 'topic') {
      ent.inner = withDefaults(inner, TOPIC_DEFAULTS);
      ent.subs = existing ? existing.subs : {};
    } else if (level === 'sub') {
      const ruleInner = extractElement(inner, 'DefaultRuleDescription');
      inner = removeElement(inner, 'DefaultRuleDescription');
      ent.inner = withDefaults(inner, SUB_DEFAULTS);
      ent.rules = existing ? existing.rules : {};
      if (!existing) {
        // A new subscription gets its first rule: the one sent with it, or the match-all $Default.
        const rInner = ruleInner || DEFAULT_RULE;
        const rName = (extractElement(rInner, 'Name') || '$Default').trim();
        ent.rules[rName.toLowerCase()] = { name: rName, created: now, updated: now, ns: ent.ns, inner: rInner };
      }
    } else {
      ent.inner = removeElement(inner, 'CreatedAt');
    }
    collection[key] = ent;
    saveSb();
    log(`service bus: ${isUpdate ? 'updated' : 'created'} ${host}/${pathOf(ent.name)}`);
    return sendAtom(res, isUpdate ? 200 : 201, entry(host, pathOf(ent.name), kind, ent));
  }
  return sbError(res, 405, 'MethodNotAllowed', `${req.method} is not served.`);
}

// ---------------------------------------------------------------- server
const server = https.createServer({
  key: fs.readFileSync(path.join(RUN, 'server.key')),
  cert: fs.readFileSync(path.join(RUN, 'server.crt')),
}, (req, res) => {
  const chunks = [];
  req.on('data', c => chunks.push(c));
  req.on('end', () => {
    const body = Buffer.concat(chunks);
    const host = String(req.headers.host || '').replace(/:\d+$/, '').toLowerCase();
    const url = new URL(req.url, `https://${host || 'localhost'}`);
    try {
      res.on('finish', () => log(`${host} ${req.method} ${req.url} -> ${res.statusCode}`));
      if (host === LOGIN_HOST) return signIn(req, res, url, body);
      if (SERVICEBUS_HOSTS.includes(host)) return serviceBus(req, res, url, host, body);
      if (loadVault(host)) return keyVault(req, res, url, host);
      return send(res, 421, `no stand-in for host ${host}\n`, { 'Content-Type': 'text/plain' });
    } catch (e) {
      log('error', e.stack);
      if (!res.headersSent) send(res, 500, String(e.message));
    }
  });
});
server.listen(PORT, '127.0.0.1', () => log(`azure stand-ins listening on https://127.0.0.1:${PORT}`));
require('./amqp').start({
  namespace: sbNamespace, save: saveSb, extractElement, log, port: AMQP_PORT,
  key: fs.readFileSync(path.join(RUN, 'server.key')), cert: fs.readFileSync(path.join(RUN, 'server.crt')),
});
