// eBay stand-in: the REST calls the project makes (Account API business policies, rate tables and
// program opt-in; Metadata API item condition policies; Taxonomy API item aspects), the Product
// Metadata compatibility calls and Shopping FindProducts. Part of stubs/ebay.
'use strict';
const s = require('./server');
const { SITE, arr } = s;

const KINDS = { payment_policy: 'paymentPolicies', fulfillment_policy: 'fulfillmentPolicies', return_policy: 'returnPolicies' };
// The policy fields eBay keeps (others in a request are ignored, as eBay does).
const FIELDS = {
  payment_policy: ['categoryTypes', 'deposit', 'description', 'fullPaymentDueIn', 'immediatePay', 'marketplaceId', 'name', 'paymentInstructions', 'paymentMethods'],
  fulfillment_policy: ['categoryTypes', 'description', 'freightShipping', 'globalShipping', 'handlingTime', 'localPickup', 'marketplaceId', 'name', 'pickupDropOff', 'shippingOptions', 'shipToLocations'],
  return_policy: ['categoryTypes', 'description', 'internationalOverride', 'marketplaceId', 'name', 'refundMethod', 'returnMethod', 'returnPeriod', 'returnsAccepted', 'returnShippingCostPayer'],
};
const idField = kind => `${kind.replace('_policy', '')}PolicyId`;
const restError = (res, status, errorId, message) =>
  s.sendJson(res, status, { errors: [{ errorId, domain: 'API_ACCOUNT', category: 'REQUEST', message }] });

function bearerUser(req) {
  const m = /^Bearer (.+)$/.exec(req.headers.authorization || '');
  return m ? s.tokenUser(m[1]) : null;
}

function handle(req, res, url, body) {
  const u = bearerUser(req);
  if (!u) return s.sendJson(res, 401, { errors: [{ errorId: 1001, domain: 'OAuth', category: 'REQUEST', message: 'Invalid access token' }] });
  const parts = url.pathname.split('/').filter(Boolean);
  const json = () => { try { return JSON.parse(body.toString('utf8') || '{}'); } catch { return null; } };

  // /sell/account/v1/{kind}[/{id}]
  if (parts[0] === 'sell' && parts[1] === 'account' && KINDS[parts[3]]) {
    const kind = parts[3], map = u.policies[kind], id = parts[4];
    if (req.method === 'GET' && !id) {
      const marketplace = url.searchParams.get('marketplace_id');
      if (!marketplace) return restError(res, 400, 20401, 'Missing field marketplaceId.');
      const list = Object.values(map).filter(p => p.marketplaceId === marketplace);
      return s.sendJson(res, 200, { [KINDS[kind]]: list, total: list.length });
    }
    if (id && !map[id]) return restError(res, 404, 20404, `No policy found for id ${id}.`);
    if (req.method === 'GET') return s.sendJson(res, 200, map[id]);
    if (req.method === 'DELETE') { delete map[id]; s.save(); return s.send(res, 204); }
    const body = json();
    const policy = body && Object.fromEntries(FIELDS[kind].filter(f => body[f] !== undefined).map(f => [f, body[f]]));
    if (!policy || !policy.name) return restError(res, 400, 20403, 'Invalid name: the policy name is missing.');
    if (!policy.marketplaceId) return restError(res, 400, 20401, 'Missing field marketplaceId.');
    if (!u.optIns.includes('SELLING_POLICY_MANAGEMENT')) return restError(res, 400, 20411, 'User is not eligible for Business Policy.');
    if (Object.values(map).some(p => p.name === policy.name && p.marketplaceId === policy.marketplaceId && p[idField(kind)] !== id)) {
      return restError(res, 400, 20400, `A policy named ${policy.name} already exists for this marketplace.`);
    }
    if (req.method === 'POST' && !id) {
      policy[idField(kind)] = s.nextId();
      map[policy[idField(kind)]] = policy;
      s.save();
      return s.sendJson(res, 201, policy);
    }
    if (req.method === 'PUT') {
      policy[idField(kind)] = id;
      map[id] = policy;
      s.save();
      return s.sendJson(res, 200, policy);
    }
  }
  if (req.method === 'GET' && url.pathname === '/sell/account/v1/rate_table') {
    return s.sendJson(res, 200, { rateTables: SITE.rateTables });
  }
  if (req.method === 'POST' && url.pathname === '/sell/account/v1/program/opt_in') {
    const programType = json()?.programType;
    if (!['SELLING_POLICY_MANAGEMENT', 'OUT_OF_STOCK_CONTROL'].includes(programType)) return restError(res, 400, 20200, 'Invalid programType.');
    if (!u.optIns.includes(programType)) u.optIns.push(programType);
    s.save();
    return s.sendJson(res, 200, {});
  }
  // /sell/metadata/v1/marketplace/{id}/get_item_condition_policies
  if (req.method === 'GET' && parts[0] === 'sell' && parts[1] === 'metadata' && parts[5] === 'get_item_condition_policies') {
    return s.sendJson(res, 200, { itemConditionPolicies: SITE.itemConditionPolicies });
  }
  // /commerce/taxonomy/v1/category_tree/{treeId}/get_item_aspects_for_category?category_id=
  if (req.method === 'GET' && parts[0] === 'commerce' && parts[1] === 'taxonomy' && parts[5] === 'get_item_aspects_for_category') {
    const categoryId = url.searchParams.get('category_id');
    if (!SITE.categories.some(c => c.CategoryID === categoryId && c.LeafCategory === 'true')) {
      return s.sendJson(res, 400, { errors: [{ errorId: 62004, domain: 'API_TAXONOMY', category: 'REQUEST', message: `The category ${categoryId} is not a leaf category.` }] });
    }
    return s.sendJson(res, 200, { aspects: SITE.itemAspects[categoryId] || SITE.itemAspects.default });
  }
  s.send(res, 404, JSON.stringify({ errors: [{ errorId: 2002, message: `Resource not found: ${req.method} ${url.pathname}` }] }), { 'Content-Type': 'application/json' });
}

// ---------------------------------------------------------------- Product Metadata (compatibility)
const PM_NS = 'http://www.ebay.com/marketplace/marketplacecatalog/v1/services';
function productMetadata(req, res, url, body) {
  const op = req.headers['x-ebay-soa-operation-name'] || '';
  const base = { ack: 'Success', version: '1.5.0', timestamp: s.now() };
  if (!s.tokenUser(req.headers['x-ebay-soa-security-iaftoken'])) {
    return s.sendXml(res, `${op}Response`, { ...base, ack: 'Failure', errorMessage: { error: { errorId: 1, domain: 'Security', severity: 'Error', category: 'Request', message: 'Invalid IAF token.' } } }, PM_NS);
  }
  const q = s.parser.parse(body.toString('utf8'))[`${op}Request`] || {};
  const compat = SITE.compatibility[String(q.categoryId)];
  if (!compat) {
    return s.sendXml(res, `${op}Response`, { ...base, ack: 'Failure', errorMessage: { error: { errorId: 2, domain: 'Marketplace', severity: 'Error', category: 'Request', message: `Category ${q.categoryId} is not enabled for compatibility.` } } }, PM_NS);
  }
  if (op === 'getCompatibilitySearchDataVersion') return s.sendXml(res, `${op}Response`, { ...base, namesDetails: { version: compat.namesVersion }, valueDetails: { version: compat.valuesVersion } }, PM_NS);
  if (op === 'getCompatibilitySearchNames') {
    return s.sendXml(res, `${op}Response`, { ...base, properties: { categoryId: String(q.categoryId),
      propertyName: compat.names.map((n, i) => ({ propertyName: n, propertyDisplayName: n, propertyNameMetadata: { displaySequence: i + 1 } })) } }, PM_NS);
  }
  if (op === 'getCompatibilitySearchValuesBulk') {
    // The value rows as a tree, level by level in the order of the names asked for.
    const names = arr(q.propertyName).map(String);
    const tree = (rows, level) => {
      if (level >= names.length) return undefined;
      const groups = new Map();
      for (const row of rows) {
        const v = row[compat.names.indexOf(names[level])];
        if (!groups.has(v)) groups.set(v, []);
        groups.get(v).push(row);
      }
      return [...groups].map(([v, sub]) => ({ propertyName: names[level], value: { text: { value: v } }, childPropertyNameValue: tree(sub, level + 1) }));
    };
    return s.sendXml(res, `${op}Response`, { ...base, propertyValuesTree: { childPropertyNameValue: tree(compat.values, 0) } }, PM_NS);
  }
  s.sendXml(res, `${op}Response`, { ...base, ack: 'Failure', errorMessage: { error: { errorId: 3, domain: 'Marketplace', severity: 'Error', category: 'Request', message: `Operation ${op} is not served by the stand-in.` } } }, PM_NS);
}

// ---------------------------------------------------------------- Shopping FindProducts
function findProducts(req, res, url, body) {
  const head = { Timestamp: s.now() };
  if (req.headers['x-ebay-api-call-name'] !== 'FindProducts' || !s.tokenUser(req.headers['x-ebay-api-iaf-token'])) {
    return s.sendXml(res, 'FindProductsResponse', { ...head, Ack: 'Failure', Errors: { ShortMessage: 'Invalid request.', LongMessage: 'Unsupported call or invalid IAF token.', ErrorCode: '1.23', SeverityCode: 'Error', ErrorClassification: 'RequestError' }, Build: 'stand-in', Version: '1157' });
  }
  const q = s.parser.parse(body.toString('utf8')).FindProductsRequest || {};
  const pageNumber = Number(q.PageNumber) || 1, perPage = 20;
  const words = String(q.QueryKeywords || '').toLowerCase().split(/\s+/).filter(Boolean);
  const found = SITE.catalogue.filter(p => q.ProductID
    ? p.ProductID.some(id => id['#text'] === String(q.ProductID['#text'] ?? q.ProductID))
    : words.every(w => `${p.Title} ${p.DomainName}`.toLowerCase().includes(w)));
  const pageItems = found.slice((pageNumber - 1) * perPage, pageNumber * perPage);
  const pages = Math.max(1, Math.ceil(found.length / perPage));
  s.sendXml(res, 'FindProductsResponse', { ...head, Ack: 'Success', Build: 'stand-in', Version: '1157',
    ApproximatePages: String(pages), MoreResults: String(pageNumber < pages), PageNumber: String(pageNumber),
    Product: pageItems.map(p => ({ DomainName: p.DomainName, DetailsURL: p.DetailsURL, DisplayStockPhotos: 'true', ProductID: p.ProductID,
      ItemCount: '0', ItemSpecifics: { NameValueList: p.ItemSpecifics }, ReviewCount: '0', StockPhotoURL: p.StockPhotoURL, Title: p.Title })),
    TotalProducts: String(found.length) });
}

module.exports = { handle, productMetadata, findProducts };
