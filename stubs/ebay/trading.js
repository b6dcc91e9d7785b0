// eBay stand-in: the Trading API calls the project makes (XML POST to /ws/api.dll, call named in
// X-EBAY-API-CALL-NAME, user named by the OAuth token in X-EBAY-API-IAF-TOKEN). Part of stubs/ebay.
'use strict';
const s = require('./server');
const { state, arr, SITE, now } = s;

function envelope(body, errors = []) {
  const failed = errors.some(e => e.SeverityCode === 'Error');
  return { Timestamp: now(), Ack: failed ? 'Failure' : errors.length ? 'Warning' : 'Success', ...(errors.length ? { Errors: errors } : {}),
    Version: '1225', Build: 'stand-in', ...(failed ? {} : body) };
}
const error = (code, message, classification = 'RequestError') =>
  ({ ShortMessage: message.slice(0, 50), LongMessage: message, ErrorCode: String(code), SeverityCode: 'Error', ErrorClassification: classification });
class CallError extends Error { constructor(code, message) { super(message); this.code = code; } }
const fail = (code, message) => { throw new CallError(code, message); };

const siteOf = req => Object.keys(SITE.siteIds).find(k => String(SITE.siteIds[k]) === String(req.headers['x-ebay-api-siteid'])) || 'US';
const amount = (value, currency = 'USD') => ({ '@_currencyID': currency, '#text': Number(value).toFixed(2) });
const text = v => (v && typeof v === 'object' ? v['#text'] : v);
const inWindow = (t, from, to) => (!from || t >= new Date(from).toISOString()) && (!to || t <= new Date(to).toISOString());
function page(list, pagination, per = 200) {
  const size = Number(pagination?.EntriesPerPage) || per, number = Number(pagination?.PageNumber) || 1;
  const pages = Math.max(1, Math.ceil(list.length / size));
  return { items: list.slice((number - 1) * size, number * size), more: number < pages,
    result: { TotalNumberOfPages: pages, TotalNumberOfEntries: list.length } };
}

// ------------------------------------------------------------ items
// The fee rule (README.md): an insertion fee of 0.35 per listing, plus 0.50 for a subtitle; the
// final value fee of a sale is 13 % of its total.
function fees(item) {
  const currency = item.Currency || 'USD';
  const list = [{ Name: 'InsertionFee', Fee: amount(0.35, currency) }, { Name: 'SubtitleFee', Fee: amount(item.SubTitle ? 0.5 : 0, currency) }];
  list.push({ Name: 'ListingFee', Fee: amount(item.SubTitle ? 0.85 : 0.35, currency) });
  return list;
}
function charge(u, type, description, value, itemId, extra = {}) {
  u.account.push({ AccountDetailsEntryType: type, Description: description, Date: now(), GrossDetailAmount: amount(value),
    NetDetailAmount: amount(value), ItemID: itemId, RefNumber: s.nextId(), Title: extra.Title, OrderLineItemID: extra.OrderLineItemID,
    TransactionID: extra.TransactionID, OrderId: extra.OrderId, Netted: false });
}
function checkItem(item) {
  if (!item || typeof item !== 'object') fail(37, 'Input data for tag <Item> is invalid or missing.');
  if (!item.Title) fail(37, 'Input data for tag <Item.Title> is invalid or missing. Please check API documentation.');
  if (!item.Description) fail(106, 'A description is required.');
  if (!item.PrimaryCategory?.CategoryID) fail(37, 'Input data for tag <Item.PrimaryCategory.CategoryID> is invalid or missing. Please check API documentation.');
  const hasVariations = arr(item.Variations?.Variation).length > 0;
  if (!hasVariations && !(Number(item.Quantity) >= 1)) fail(515, 'The quantity must be a valid number greater than 0.');
  if (!hasVariations && !(Number(text(item.StartPrice)) > 0)) fail(37, 'Input data for tag <Item.StartPrice> is invalid or missing. Please check API documentation.');
  if (!(SITE.categories.some(c => c.CategoryID === String(item.PrimaryCategory.CategoryID) && c.LeafCategory === 'true'))) {
    fail(87, `The category selected is not a leaf category (${item.PrimaryCategory.CategoryID}).`);
  }
}
function quantity(item) {
  const variations = arr(item.Variations?.Variation);
  return variations.length ? variations.reduce((n, v) => n + Number(v.Quantity || 0), 0) : Number(item.Quantity || 1);
}
function listed(u, item, site) {
  const id = s.nextId(), start = new Date(), days = Number(String(item.ListingDuration || 'GTC').replace(/\D/g, '')) || 30;
  const end = new Date(start.getTime() + days * 86400000);
  const stored = { ...item, ItemID: id, Site: item.Site || site };
  delete stored.SellingStatus; delete stored.ListingDetails; delete stored.Seller;
  state.items[id] = { seller: u.userId, item: stored, status: 'Active', quantitySold: 0, start: start.toISOString(), end: end.toISOString(), modTime: start.toISOString() };
  for (const f of fees(item)) if (f.Name !== 'ListingFee' && Number(f.Fee['#text']) > 0) charge(u, `Fee${f.Name.replace(/Fee$/, '')}`, f.Name, f.Fee['#text'], id, { Title: item.Title });
  return state.items[id];
}
function own(u, itemId) {
  const rec = state.items[String(itemId || '')];
  if (!rec || rec.seller !== u.userId) fail(17, `This item cannot be accessed because the listing has been deleted or you are not the seller (${itemId}).`);
  return rec;
}
function itemOut(rec) {
  const item = rec.item;
  const price = text(item.StartPrice) ?? text(arr(item.Variations?.Variation)[0]?.StartPrice) ?? 0;
  const out = { ...item };
  // GetItem names compatibilities only when there are some (a request's empty list with ReplaceAll is not kept).
  if (out.ItemCompatibilityList && !out.ItemCompatibilityList.Compatibility) delete out.ItemCompatibilityList;
  // BestOfferDetails carries the count of the item's active (Pending: awaiting the seller) offers, which ImportBestOffersForUser selects on.
  if (out.BestOfferDetails) out.BestOfferDetails = { ...out.BestOfferDetails, BestOfferCount: String(Object.values(state.offers).filter(o => o.itemId === item.ItemID && o.offer.Status === 'Pending').length) };
  return { ...out, Quantity: String(quantity(item)),
    ListingDetails: { StartTime: rec.start, EndTime: rec.end, ViewItemURL: `https://www.ebay.com/itm/${item.ItemID}`,
      HasUnansweredQuestions: String(Object.values(state.messages).some(m => m.itemId === item.ItemID && m.exchange.MessageStatus === 'Unanswered')), ...(rec.relistedAs ? { RelistedItemID: rec.relistedAs } : {}) },
    Seller: { UserID: rec.seller }, WatchCount: String(rec.watchCount || 0),
    SellingStatus: { CurrentPrice: amount(price, item.Currency || 'USD'), QuantitySold: String(rec.quantitySold), ListingStatus: rec.status } };
}
function applyDeleted(item, deleted) {
  for (const f of arr(deleted)) {
    const parts = String(f).split('.').slice(1);
    let o = item;
    for (const p of parts.slice(0, -1)) o = o?.[p];
    if (o && parts.length) delete o[parts[parts.length - 1]];
  }
}

const calls = {
  GetUser(u) {
    return { User: { Email: u.email, UserID: u.userId, FeedbackScore: String(feedbackFor(u.userId).filter(f => f.CommentType === 'Positive').length),
      RegistrationDate: u.registrationDate, Site: u.site, Status: 'Confirmed', eBayGoodStanding: 'true',
      SellerInfo: { StoreOwner: 'true', StoreURL: `https://www.ebay.com/str/${u.userId}`, StoreSite: u.site, TopRatedSeller: 'false' },
      BillingEmail: u.email, UserIDChanged: 'false' } };
  },
  GetUserPreferences(u) {
    const opted = u.optIns.includes('SELLING_POLICY_MANAGEMENT');
    const profiles = Object.entries(u.policies).flatMap(([kind, map]) => Object.values(map).map(p => ({
      ProfileID: p[`${kind.replace('_policy', '')}PolicyId`], ProfileType: { payment_policy: 'PAYMENT', fulfillment_policy: 'SHIPPING', return_policy: 'RETURN_POLICY' }[kind], ProfileName: p.name })));
    return { SellerProfilePreferences: { SellerProfileOptedIn: String(opted), ...(profiles.length ? { SupportedSellerProfiles: { SupportedSellerProfile: profiles } } : {}) },
      OutOfStockControlPreference: 'true', OfferGlobalShippingProgramPreference: 'false' };
  },
  GetStore(u) { return { Store: { ...SITE.store, URL: `https://www.ebay.com/str/${u.userId}`, URLPath: u.userId } }; },
  GetCategories(u, q, site) {
    const version = SITE.versions.categories;
    if (!q.DetailLevel) return { CategoryCount: String(SITE.categories.length), CategoryVersion: version };
    let cats = SITE.categories;
    if (q.LevelLimit) cats = cats.filter(c => Number(c.CategoryLevel) <= Number(q.LevelLimit));
    if (q.ViewAllNodes === 'false') cats = cats.filter(c => c.LeafCategory === 'true');
    return { CategoryArray: { Category: cats }, CategoryCount: String(cats.length), CategoryVersion: version };
  },
  GetCategoryFeatures(u, q) {
    const version = SITE.versions.features;
    if (!q.DetailLevel) return { CategoryVersion: version };
    return { CategoryVersion: version, Category: SITE.categoryFeatures, SiteDefaults: SITE.siteDefaults, FeatureDefinitions: SITE.featureDefinitions };
  },
  GetCategoryMappings(u, q) {
    if (!q.DetailLevel) return { CategoryVersion: SITE.versions.mappings };
    return { CategoryMapping: SITE.categoryMappings.map(m => ({ '@_oldID': m.oldID, '@_id': m.id })), CategoryVersion: SITE.versions.mappings };
  },
  GeteBayDetails() { return SITE.eBayDetails; },
  GetDescriptionTemplates(u, q) {
    const t = SITE.descriptionTemplates;
    return { DescriptionTemplate: t.DescriptionTemplate, ThemeGroup: t.ThemeGroup };
  },
  SetNotificationPreferences() { return {}; },

  AddItem(u, q, site) { checkItem(q.Item); const rec = listed(u, q.Item, site); return { ItemID: rec.item.ItemID, StartTime: rec.start, EndTime: rec.end, Fees: { Fee: fees(q.Item) } }; },
  VerifyAddItem(u, q) { checkItem(q.Item); return { Fees: { Fee: fees(q.Item) } }; },
  ReviseItem(u, q) {
    const rec = own(u, q.Item?.ItemID);
    if (rec.status !== 'Active') fail(291, 'You are not allowed to revise ended listings.');
    const merged = { ...rec.item, ...q.Item, ItemID: rec.item.ItemID };
    applyDeleted(merged, q.DeletedField);
    checkItem(merged);
    rec.item = merged; rec.modTime = now();
    return { ItemID: merged.ItemID, StartTime: rec.start, EndTime: rec.end, Fees: { Fee: fees(merged).map(f => ({ ...f, Fee: amount(0) })) } };
  },
  RelistItem(u, q, site) {
    const old = own(u, q.Item?.ItemID);
    if (old.status === 'Active') fail(21916750, 'This item cannot be relisted: it is still active.');
    const merged = { ...old.item, ...q.Item };
    delete merged.ItemID;
    applyDeleted(merged, q.DeletedField);
    checkItem(merged);
    const rec = listed(u, merged, site);
    rec.item.RelistParentID = old.item.ItemID;
    old.relistedAs = rec.item.ItemID; old.modTime = now();
    return { ItemID: rec.item.ItemID, StartTime: rec.start, EndTime: rec.end, Fees: { Fee: fees(merged) } };
  },
  EndItem(u, q) {
    const rec = own(u, q.ItemID);
    if (rec.status !== 'Active') fail(1047, 'The auction has already been closed.');
    rec.status = 'Completed'; rec.end = rec.modTime = now();
    return { EndTime: rec.end };
  },
  GetItem(u, q) {
    const rec = state.items[String(q.ItemID || '')];
    if (!rec) fail(17, `This item cannot be accessed because the listing has been deleted or is a Half.com listing (${q.ItemID}).`);
    return { Item: itemOut(rec) };
  },
  GetSellerList(u, q) {
    const list = Object.values(state.items).filter(r => r.seller === u.userId
      && inWindow(r.start, q.StartTimeFrom, q.StartTimeTo) && inWindow(r.end, q.EndTimeFrom, q.EndTimeTo));
    const p = page(list, q.Pagination);
    return { PaginationResult: p.result, HasMoreItems: String(p.more), ItemArray: { Item: p.items.map(itemOut) },
      ItemsPerPage: undefined, ReturnedItemCountActual: String(p.items.length) };
  },
  GetSellerEvents(u, q) {
    const list = Object.values(state.items).filter(r => r.seller === u.userId && inWindow(r.start, q.StartTimeFrom, q.StartTimeTo)
      && inWindow(r.end, q.EndTimeFrom, q.EndTimeTo) && inWindow(r.modTime, q.ModTimeFrom, q.ModTimeTo));
    return { TimeTo: now(), ItemArray: { Item: list.map(itemOut) } };
  },

  GetOrders(u, q) {
    const ids = arr(q.OrderIDArray?.OrderID);
    let list = Object.values(state.orders).filter(o => o.seller === u.userId);
    if (ids.length) list = list.filter(o => ids.includes(o.order.OrderID));
    else list = list.filter(o => inWindow(o.order.CreatedTime, q.CreateTimeFrom, q.CreateTimeTo) && inWindow(o.modTime, q.ModTimeFrom, q.ModTimeTo));
    const p = page(list, q.Pagination, 100);
    return { PaginationResult: p.result, HasMoreOrders: String(p.more), OrderArray: { Order: p.items.map(o => o.order) } };
  },
  CompleteSale(u, q) {
    const o = Object.values(state.orders).find(x => x.seller === u.userId && (x.order.OrderID === q.OrderID
      || arr(x.order.TransactionArray.Transaction).some(t => `${t.Item.ItemID}-${t.TransactionID}` === q.OrderLineItemID)));
    if (!o) fail(21916681, `Order or line item not found (${q.OrderID || q.OrderLineItemID}).`);
    const order = o.order, t = now();
    if (q.Paid === 'true') { order.CheckoutStatus.eBayPaymentStatus = 'NoPaymentFailure'; order.CheckoutStatus.Status = 'Complete'; order.PaidTime = t; order.OrderStatus = 'Completed'; }
    if (q.Shipped === 'true' || q.Shipment) order.ShippedTime = text(q.Shipment?.ShippedTime) || q.ShippedTime || t;
    for (const tr of arr(order.TransactionArray.Transaction)) {
      if (q.Paid === 'true') tr.PaidTime = order.PaidTime;
      if (order.ShippedTime) tr.ShippedTime = order.ShippedTime;
      if (q.Shipment && (!q.OrderLineItemID || q.OrderLineItemID === `${tr.Item.ItemID}-${tr.TransactionID}`)) {
        tr.ShippingDetails = { ShipmentTrackingDetails: arr(q.Shipment.ShipmentTrackingDetails) };
      }
    }
    order.CheckoutStatus.LastModifiedTime = o.modTime = t;
    return {};
  },
  GetBestOffers(u, q) {
    let list = Object.values(state.offers).filter(o => o.seller === u.userId);
    if (q.BestOfferID) list = list.filter(o => o.offer.BestOfferID === q.BestOfferID);
    else if (q.ItemID) list = list.filter(o => o.itemId === q.ItemID);
    if (q.BestOfferStatus && q.BestOfferStatus !== 'All') list = list.filter(o => o.offer.Status === (q.BestOfferStatus === 'Active' ? 'Pending' : q.BestOfferStatus));
    const p = page(list, q.Pagination, 200);
    return { BestOfferArray: { BestOffer: p.items.map(o => o.offer) }, Item: p.items.length ? itemOut(state.items[p.items[0].itemId]) : undefined, PaginationResult: p.result };
  },
  RespondToBestOffer(u, q) {
    const done = [];
    for (const id of arr(q.BestOfferID)) {
      const o = state.offers[id];
      if (!o || o.seller !== u.userId || o.itemId !== q.ItemID) fail(21919195, `Best offer ${id} was not found for item ${q.ItemID}.`);
      if (o.offer.Status !== 'Pending') fail(21919197, `Best offer ${id} has already been answered.`);
      o.offer.Status = { Accept: 'Accepted', Decline: 'Declined', Counter: 'Countered' }[q.Action];
      if (q.SellerResponse) o.offer.SellerMessage = q.SellerResponse;
      if (q.Action === 'Counter') o.counter = { price: text(q.CounterOfferPrice), quantity: q.CounterOfferQuantity };
      if (q.Action === 'Accept') require('./buyer').buy(o.offer.Buyer.UserID, o.itemId, Number(o.offer.Quantity), Number(text(o.offer.Price)), true);
      done.push({ ...o.offer, CallStatus: 'Success' });
    }
    return { RespondToBestOffer: { BestOffer: done } };
  },
  GetMemberMessages(u, q) {
    let list = Object.values(state.messages).filter(m => m.seller === u.userId && inWindow(m.exchange.CreationDate, q.StartCreationTime, q.EndCreationTime));
    if (q.ItemID) list = list.filter(m => m.itemId === q.ItemID);
    if (q.MessageStatus) list = list.filter(m => m.exchange.MessageStatus === q.MessageStatus);
    const p = page(list, q.Pagination, 200);
    return { MemberMessage: { MemberMessageExchange: p.items.map(m => ({ ...m.exchange, Item: { ItemID: m.itemId, Title: state.items[m.itemId]?.item.Title } })) },
      PaginationResult: p.result };
  },
  AddMemberMessageRTQ(u, q) {
    const m = state.messages[q.MemberMessage?.ParentMessageID || ''];
    if (!m || m.seller !== u.userId) fail(21917093, `The parent message ${q.MemberMessage?.ParentMessageID} was not found.`);
    if (!q.MemberMessage.Body) fail(37, 'Input data for tag <MemberMessage.Body> is invalid or missing.');
    m.exchange.Response = [...arr(m.exchange.Response), q.MemberMessage.Body];
    m.exchange.MessageStatus = 'Answered';
    m.exchange.LastModifiedDate = now();
    return {};
  },
  GetFeedback(u, q) {
    let list = feedbackFor(u.userId, q.FeedbackType);
    if (q.OrderLineItemID) list = list.filter(f => f.OrderLineItemID === q.OrderLineItemID);
    const p = page(list, q.Pagination, 25);
    return { FeedbackDetailArray: { FeedbackDetail: p.items }, FeedbackDetailItemTotal: String(p.items.length), FeedbackScore: String(list.length), PaginationResult: p.result };
  },
  LeaveFeedback(u, q) {
    const order = Object.values(state.orders).find(o => o.seller === u.userId && arr(o.order.TransactionArray.Transaction)
      .some(t => t.Item.ItemID === q.ItemID && t.TransactionID === q.TransactionID && t.Buyer.UserID === q.TargetUser));
    if (!order) fail(55, `No transaction ${q.TransactionID} of item ${q.ItemID} with buyer ${q.TargetUser}.`);
    if (!q.CommentText || !q.CommentType) fail(37, 'Input data for tag <CommentText> or <CommentType> is invalid or missing.');
    const id = s.nextId();
    state.feedback[id] = { from: u.userId, to: q.TargetUser, detail: { CommentingUser: u.userId, CommentText: q.CommentText, CommentTime: now(),
      CommentType: q.CommentType, ItemID: q.ItemID, Role: 'Buyer', FeedbackID: id, TransactionID: q.TransactionID,
      OrderLineItemID: `${q.ItemID}-${q.TransactionID}`, ItemTitle: state.items[q.ItemID]?.item.Title } };
    return { FeedbackID: id };
  },
  GetAccount(u, q) {
    const list = u.account.filter(e => inWindow(e.Date, q.BeginDate, q.EndDate));
    const p = page(list, q.Pagination, 2000);
    return { AccountID: `E${u.userId}`, AccountEntries: { AccountEntry: p.items }, PaginationResult: p.result, HasMoreEntries: String(p.more) };
  },
};
calls.AddFixedPriceItem = calls.AddItem;
calls.VerifyAddFixedPriceItem = calls.VerifyAddItem;
calls.ReviseFixedPriceItem = calls.ReviseItem;
calls.RelistFixedPriceItem = calls.RelistItem;

// Feedback received by a user (FeedbackReceivedAsSeller / AsBuyer), or left by the user (FeedbackLeft).
function feedbackFor(userId, type = 'FeedbackReceived') {
  const all = Object.values(state.feedback);
  if (type === 'FeedbackLeft') return all.filter(f => f.from === userId).map(f => ({ ...f.detail, CommentingUser: f.to, Role: 'Buyer' }));
  return all.filter(f => f.to === userId && (type !== 'FeedbackReceivedAsBuyer' || f.detail.Role === 'Buyer')
    && (type !== 'FeedbackReceivedAsSeller' || f.detail.Role === 'Seller')).map(f => f.detail);
}

function handle(req, res, body) {
  const call = req.headers['x-ebay-api-call-name'] || '';
  const root = `${call}Response`;
  const fn = calls[call];
  if (!fn) return s.sendXml(res, root, envelope({}, [error(2, `Unsupported API call: "${call}" is not served by the stand-in.`)]));
  const u = s.tokenUser(req.headers['x-ebay-api-iaf-token']);
  if (!u) return s.sendXml(res, root, envelope({}, [error(21916984, 'Invalid IAF token.')]));
  let q;
  try { q = s.parser.parse(body.toString('utf8'))[`${call}Request`] || {}; } catch { q = {}; }
  try {
    const out = fn(u, q, siteOf(req));
    s.save();
    s.sendXml(res, root, envelope(out));
  } catch (e) {
    if (!(e instanceof CallError)) throw e;
    s.sendXml(res, root, envelope({}, [error(e.code, e.message)]));
  }
}

module.exports = { handle, itemOut, charge, amount, text, fees };
