// Stands in for the eBay APIs the project calls, on this machine only (HTTPS on EBAY_STUB_ADDR:443,
// routed by Host header; /etc/hosts and the certificate come from stubs/azure/start.sh):
//   - OAuth: the consent page (auth.ebay.com) and the token endpoint (code and refresh-token grants);
//   - the Trading API calls (XML POST to /ws/api.dll) listed in README.md, over real per-user state;
//   - the REST calls of the Account, Metadata and Taxonomy APIs the code makes;
//   - the Product Metadata compatibility calls (svcs.ebay.com) and Shopping FindProducts (open.api.ebay.com);
//   - a few buyer routes of its own (README.md), since buyers act on eBay and not in the program.
// State is kept per eBay user in EBAY_STUB_DATA/state.json; the site data in sitedata.json beside this file.
'use strict';
const https = require('https');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const { XMLParser, XMLBuilder } = require('fast-xml-parser');

const DIR = __dirname;
const ADDR = process.env.EBAY_STUB_ADDR || '127.0.0.2';
const PORT = Number(process.env.EBAY_STUB_PORT || 443);
const CERT_DIR = process.env.EBAY_STUB_CERT_DIR || path.join(DIR, '..', 'azure', 'run');
const DATA = process.env.EBAY_STUB_DATA || path.join(DIR, 'data');
const SECRETS_FILE = process.env.STUB_SECRETS_FILE || path.join(DIR, '..', 'azure', 'secrets.json');
// Where eBay sends the browser after consent: the accept URL registered for the RuName. 003's window
// (and UiHost in its place) watches for "OAuthAcceptedCallbackUrl" in it.
const ACCEPT_URL = process.env.EBAY_STUB_ACCEPT_URL || 'http://127.0.0.1:5080/OAuthAcceptedCallbackUrl';
const ACCESS_TOKEN_SECONDS = Number(process.env.EBAY_STUB_ACCESS_TOKEN_SECONDS || 7200);
const REFRESH_TOKEN_SECONDS = 47304000;
const NS = 'urn:ebay:apis:eBLBaseComponents';
const SITE = JSON.parse(fs.readFileSync(path.join(DIR, 'sitedata.json'), 'utf8'));

function log(...a) { console.log(new Date().toISOString(), ...a); }

// ---------------------------------------------------------------- state
fs.mkdirSync(DATA, { recursive: true });
const STATE_FILE = path.join(DATA, 'state.json');
const state = fs.existsSync(STATE_FILE) ? JSON.parse(fs.readFileSync(STATE_FILE, 'utf8')) : {};
for (const k of ['codes', 'accessTokens', 'refreshTokens', 'users', 'items', 'orders', 'offers', 'messages', 'feedback']) state[k] = state[k] || {};
state.nextId = state.nextId || 110000000001;
function save() {
  fs.writeFileSync(STATE_FILE + '.tmp', JSON.stringify(state));
  fs.renameSync(STATE_FILE + '.tmp', STATE_FILE);
}
function nextId() { return String(state.nextId++); }
function randomToken(prefix) { return prefix + crypto.randomBytes(24).toString('base64url'); }
const now = () => new Date().toISOString();

// The application keys: every eBay*AppId/CertId/RuName of every vault in the Key Vault stand-in's file.
function apps() {
  const list = [];
  const secrets = JSON.parse(fs.readFileSync(SECRETS_FILE, 'utf8'));
  for (const vault of Object.values(secrets)) {
    if (typeof vault !== 'object') continue;
    for (const env of ['Prod', 'Sbox']) {
      const appId = vault[`eBay${env}AppId`];
      if (appId) list.push({ appId, certId: vault[`eBay${env}CertId`], ruName: vault[`eBay${env}RuName`] });
    }
  }
  return list;
}

function user(userId) {
  let u = state.users[userId];
  if (!u) {
    u = state.users[userId] = {
      userId, site: 'US', email: `${userId}@users.ebay-stand-in.example`, registrationDate: now(),
      optIns: [], policies: { payment_policy: {}, fulfillment_policy: {}, return_policy: {} }, account: [],
    };
  }
  return u;
}

// ---------------------------------------------------------------- HTTP helpers
function send(res, status, body, headers = {}) {
  const buf = Buffer.from(body === undefined ? '' : body);
  res.writeHead(status, { 'Content-Length': buf.length, ...headers });
  res.end(buf);
}
const sendJson = (res, status, obj) => send(res, status, obj === undefined ? '' : JSON.stringify(obj), { 'Content-Type': 'application/json' });
const escapeHtml = s => String(s ?? '').replace(/[&<>"']/g, c => `&#${c.charCodeAt(0)};`);

const parser = new XMLParser({ ignoreAttributes: false, attributeNamePrefix: '@_', removeNSPrefix: true, parseTagValue: false, trimValues: true });
const builder = new XMLBuilder({ ignoreAttributes: false, attributeNamePrefix: '@_', suppressEmptyNode: false });
const arr = v => (v === undefined || v === null || v === '' ? [] : Array.isArray(v) ? v : [v]);
const xmlBool = v => v === true || v === 'true';

// Drops undefined members, which the builder would otherwise write out.
const clean = v => (Array.isArray(v) ? v.map(clean) : v && typeof v === 'object'
  ? Object.fromEntries(Object.entries(v).filter(([, x]) => x !== undefined).map(([k, x]) => [k, clean(x)])) : v);
function sendXml(res, root, body, ns = NS) {
  const xml = '<?xml version="1.0" encoding="UTF-8"?>' + builder.build({ [root]: { '@_xmlns': ns, ...clean(body) } });
  send(res, 200, xml, { 'Content-Type': 'text/xml; charset=utf-8' });
}

// ---------------------------------------------------------------- OAuth
function consentPage(res, q, message) {
  const hidden = ['client_id', 'redirect_uri', 'response_type', 'scope', 'state']
    .map(n => `<input type="hidden" name="${n}" value="${escapeHtml(q.get(n))}">`).join('');
  send(res, 200, `<!doctype html><html><head><title>eBay stand-in: sign in</title></head><body>
<h1>eBay stand-in</h1><p>Sign in to grant access to the application <b>${escapeHtml(q.get('client_id'))}</b>.</p>
${message ? `<p style="color:red">${escapeHtml(message)}</p>` : ''}
<form method="post" action="/oauth2/authorize">${hidden}
<label>eBay user id <input id="userid" name="userid" autofocus></label>
<button id="agree" type="submit">Agree and sign in</button></form></body></html>`, { 'Content-Type': 'text/html; charset=utf-8' });
}

function authorize(req, res, url, body) {
  const q = req.method === 'POST' ? new URLSearchParams(body.toString('utf8')) : url.searchParams;
  const app = apps().find(a => a.appId === q.get('client_id'));
  if (!app || app.ruName !== q.get('redirect_uri') || q.get('response_type') !== 'code') {
    return send(res, 400, 'unauthorized_client: unknown client_id, or redirect_uri is not its RuName', { 'Content-Type': 'text/plain' });
  }
  if (req.method === 'GET') return consentPage(res, q);
  const userId = (q.get('userid') || '').trim();
  if (!/^[A-Za-z0-9._-]{2,64}$/.test(userId)) return consentPage(res, q, 'Type an eBay user id (letters, digits, . _ -).');
  user(userId);
  const code = randomToken('v^1.1#i^1#p^3#r^1#stand-in-code#');
  state.codes[code] = { userId, appId: app.appId, ruName: app.ruName, scope: q.get('scope'), expires: Date.now() + 299000 };
  save();
  const accept = new URL(ACCEPT_URL);
  accept.searchParams.set('state', q.get('state') || '');
  accept.searchParams.set('code', code);
  accept.searchParams.set('expires_in', '299');
  send(res, 302, '', { Location: accept.toString() });
}

function issueAccess(userId, appId, scope) {
  const token = randomToken('v^1.1#i^1#f^0#r^0#stand-in-access#');
  state.accessTokens[token] = { userId, appId, scope, expires: Date.now() + ACCESS_TOKEN_SECONDS * 1000 };
  return token;
}

function token(req, res, body) {
  const auth = /^Basic (.+)$/.exec(req.headers.authorization || '');
  const [appId, certId] = auth ? Buffer.from(auth[1], 'base64').toString('utf8').split(':') : [];
  const app = apps().find(a => a.appId === appId && a.certId === certId);
  if (!app) return sendJson(res, 401, { error: 'invalid_client', error_description: 'client authentication failed' });
  const form = new URLSearchParams(body.toString('utf8'));
  if (form.get('grant_type') === 'authorization_code') {
    const c = state.codes[form.get('code')];
    if (!c || c.expires < Date.now() || c.appId !== appId) {
      return sendJson(res, 400, { error: 'invalid_grant', error_description: 'the provided authorization grant code is invalid or was issued to another client' });
    }
    if (form.get('redirect_uri') !== c.ruName) return sendJson(res, 400, { error: 'invalid_request', error_description: 'redirect_uri does not match' });
    delete state.codes[form.get('code')];
    const refresh = randomToken('v^1.1#i^1#r^1#stand-in-refresh#');
    state.refreshTokens[refresh] = { userId: c.userId, appId, scope: c.scope, expires: Date.now() + REFRESH_TOKEN_SECONDS * 1000 };
    const access = issueAccess(c.userId, appId, c.scope);
    save();
    return sendJson(res, 200, { access_token: access, expires_in: ACCESS_TOKEN_SECONDS, refresh_token: refresh,
      refresh_token_expires_in: REFRESH_TOKEN_SECONDS, token_type: 'User Access Token' });
  }
  if (form.get('grant_type') === 'refresh_token') {
    const r = state.refreshTokens[form.get('refresh_token')];
    if (!r || r.expires < Date.now() || r.appId !== appId) {
      return sendJson(res, 400, { error: 'invalid_grant', error_description: 'the provided authorization refresh token is invalid or was issued to another client' });
    }
    const access = issueAccess(r.userId, appId, form.get('scope') || r.scope);
    save();
    return sendJson(res, 200, { access_token: access, expires_in: ACCESS_TOKEN_SECONDS, token_type: 'User Access Token' });
  }
  sendJson(res, 400, { error: 'unsupported_grant_type', error_description: 'grant_type is not supported' });
}

// The user a request's access token names, or null (expired or unknown).
function tokenUser(token) {
  const t = state.accessTokens[token || ''];
  return t && t.expires > Date.now() ? user(t.userId) : null;
}

module.exports = { state, save, user, nextId, arr, xmlBool, sendXml, sendJson, send, parser, SITE, NS, now, tokenUser, log, apps };

// ---------------------------------------------------------------- server
const trading = require('./trading');
const rest = require('./rest');
const buyer = require('./buyer');

const server = https.createServer({
  key: fs.readFileSync(path.join(CERT_DIR, 'server.key')),
  cert: fs.readFileSync(path.join(CERT_DIR, 'server.crt')),
}, (req, res) => {
  const chunks = [];
  req.on('data', c => chunks.push(c));
  req.on('end', () => {
    const body = Buffer.concat(chunks);
    const host = (req.headers.host || '').split(':')[0].toLowerCase();
    const url = new URL(req.url, `https://${host}`);
    log(req.method, host, url.pathname, req.headers['x-ebay-api-call-name'] || req.headers['x-ebay-soa-operation-name'] || '');
    try {
      if (host.startsWith('auth.') && url.pathname === '/oauth2/authorize') return authorize(req, res, url, body);
      if (host.startsWith('api.') && url.pathname === '/identity/v1/oauth2/token' && req.method === 'POST') return token(req, res, body);
      if (host.startsWith('api.') && url.pathname === '/ws/api.dll' && req.method === 'POST') return trading.handle(req, res, body);
      if (host.startsWith('api.') && url.pathname.startsWith('/buyer/')) return buyer.handle(req, res, url, body);
      if (host.startsWith('api.')) return rest.handle(req, res, url, body);
      if (host.startsWith('svcs.')) return rest.productMetadata(req, res, url, body);
      if (host.startsWith('open.api.')) return rest.findProducts(req, res, url, body);
      send(res, 404, 'not served by the eBay stand-in');
    } catch (e) {
      log('error', e.stack);
      send(res, 500, String(e.message));
    }
  });
});
server.listen(PORT, ADDR, () => log(`ebay stand-in listening on https://${ADDR}:${PORT}, data in ${DATA}`));
