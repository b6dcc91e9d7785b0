// Stands in, on this machine only, for a Shopify shop admin's OAuth consent page
// (https://<shop>.myshopify.com/admin/oauth/authorize), which /ManageShopifyAccounts sends the browser to.
// HTTPS on SHOPIFY_STUB_ADDR:443; /etc/hosts and the certificate come from stubs/azure/start.sh. The page shows
// the shop and an Accept link, which goes to redirect_uri with code, shop, timestamp (and state if sent), as
// Shopify does; the ShopifySharp stand-in (stubs/ShopifySharp) then exchanges any code for a token. Node.js 20.
'use strict';
const https = require('https');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const ADDR = process.env.SHOPIFY_STUB_ADDR || '127.0.0.3';
const PORT = Number(process.env.SHOPIFY_STUB_PORT || 443);
const CERT_DIR = process.env.SHOPIFY_STUB_CERT_DIR || path.join(__dirname, '..', 'azure', 'run');
const escapeHtml = s => String(s ?? '').replace(/[&<>"']/g, c => `&#${c.charCodeAt(0)};`);

function send(res, status, body, headers = {}) {
  res.writeHead(status, { 'Content-Length': Buffer.byteLength(body), 'Content-Type': 'text/html; charset=utf-8', ...headers });
  res.end(body);
}

https.createServer({
  key: fs.readFileSync(path.join(CERT_DIR, 'server.key')),
  cert: fs.readFileSync(path.join(CERT_DIR, 'server.crt')),
}, (req, res) => {
  const shop = (req.headers.host || '').split(':')[0].toLowerCase();
  const url = new URL(req.url, `https://${shop}`);
  console.log(new Date().toISOString(), req.method, shop, url.pathname);
  const q = url.searchParams;
  if (url.pathname !== '/admin/oauth/authorize') return send(res, 404, 'not served by the Shopify consent stand-in');
  let back;
  try { back = new URL(q.get('redirect_uri')); } catch { return send(res, 400, 'redirect_uri is missing or not a URL'); }
  back.searchParams.set('code', crypto.randomBytes(16).toString('hex'));
  back.searchParams.set('shop', shop);
  back.searchParams.set('timestamp', String(Math.floor(Date.now() / 1000)));
  if (q.get('state')) back.searchParams.set('state', q.get('state'));
  send(res, 200, `<!doctype html><html><head><title>Shopify stand-in: install app</title></head><body>
<h1>Shopify stand-in</h1><p>Install the app <b>${escapeHtml(q.get('client_id'))}</b> on the shop <b>${escapeHtml(shop)}</b>,
with the access: ${escapeHtml(q.get('scope'))}.</p>
<p><a id="accept" href="${escapeHtml(back.toString())}">Accept and install</a></p></body></html>`);
}).listen(PORT, ADDR, () => console.log(`shopify consent stand-in listening on https://${ADDR}:${PORT}`));
