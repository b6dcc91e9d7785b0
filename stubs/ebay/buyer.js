// eBay stand-in: the buyer's side, which happens on eBay and not in the program. Routes of the
// stand-in's own (JSON POST on the API host, see README.md): buy, make a best offer, ask a question,
// leave feedback. Part of stubs/ebay.
'use strict';
const s = require('./server');
const { state } = s;

class BuyerError extends Error {}
const fail = m => { throw new BuyerError(m); };

function activeItem(itemId) {
  const rec = state.items[String(itemId || '')];
  if (!rec || rec.status !== 'Active') fail(`item ${itemId} is not an active listing`);
  return rec;
}

// Buys quantity of an item: one order with one line, the item's quantity lowered (ended when none
// is left) and the final value fee (13 % of the total) charged to the seller.
function buy(buyerId, itemId, quantity, price, bestOfferSale = false) {
  const t = require('./trading');
  const rec = activeItem(itemId);
  const item = rec.item;
  if (buyerId === rec.seller) fail('a seller cannot buy their own item');
  const available = Number(item.Quantity || 1) - rec.quantitySold;
  if (!(quantity >= 1) || quantity > available) fail(`quantity must be between 1 and ${available}`);
  const unit = price ?? Number(t.text(item.StartPrice));
  const currency = item.Currency || 'USD';
  const total = unit * quantity;
  const transactionId = s.nextId();
  const orderId = `${item.ItemID}-${transactionId}`;
  const created = s.now();
  rec.quantitySold += quantity;
  if (rec.quantitySold >= Number(item.Quantity || 1)) { rec.status = 'Completed'; rec.end = created; }
  rec.modTime = created;
  const address = { Name: `${buyerId} Buyer`, Street1: '1 Main Street', CityName: 'San Jose', StateOrProvince: 'CA', Country: 'US', CountryName: 'United States', PostalCode: '95125' };
  const order = {
    OrderID: orderId, OrderStatus: 'Completed', AmountPaid: t.amount(total, currency), AmountSaved: t.amount(0, currency),
    CheckoutStatus: { eBayPaymentStatus: 'NoPaymentFailure', LastModifiedTime: created, PaymentMethod: 'CreditCard', Status: 'Complete' },
    CreatingUserRole: 'Buyer', CreatedTime: created, PaidTime: created, PaymentMethods: 'CreditCard', ShippingAddress: address,
    ShippingServiceSelected: { ShippingService: 'USPSPriority', ShippingServiceCost: t.amount(0, currency) },
    Subtotal: t.amount(total, currency), Total: t.amount(total, currency),
    TransactionArray: { Transaction: [{ AmountPaid: t.amount(total, currency), Buyer: { Email: `${buyerId}@users.ebay-stand-in.example`, UserID: buyerId },
      CreatedDate: created, PaidTime: created, Item: { ItemID: item.ItemID, Site: item.Site, Title: item.Title, SKU: item.SKU },
      QuantityPurchased: String(quantity), TransactionID: transactionId, TransactionPrice: t.amount(unit, currency), BestOfferSale: String(bestOfferSale),
      OrderLineItemID: orderId, TotalPrice: t.amount(total, currency) }] },
    BuyerUserID: buyerId, SellerUserID: rec.seller,
  };
  state.orders[orderId] = { seller: rec.seller, order, modTime: created };
  t.charge(s.user(rec.seller), 'FeeFinalValue', 'Final Value Fee', (total * 0.13).toFixed(2), item.ItemID,
    { Title: item.Title, OrderLineItemID: orderId, TransactionID: transactionId, OrderId: orderId });
  return order;
}

function handle(req, res, url, body) {
  if (req.method !== 'POST') return s.send(res, 405, 'POST only');
  let q;
  try { q = JSON.parse(body.toString('utf8') || '{}'); } catch { return s.sendJson(res, 400, { error: 'body is not JSON' }); }
  try {
    if (!q.buyer) fail('buyer (an eBay user id) is required');
    s.user(q.buyer);
    let out;
    switch (url.pathname) {
      case '/buyer/purchase':
        out = buy(q.buyer, q.itemId, Number(q.quantity || 1));
        break;
      case '/buyer/best_offer': {
        const rec = activeItem(q.itemId);
        if (!(Number(q.price) > 0)) fail('price must be above 0');
        const id = s.nextId();
        state.offers[id] = { seller: rec.seller, itemId: rec.item.ItemID, offer: { BestOfferID: id, ExpirationTime: new Date(Date.now() + 48 * 3600000).toISOString(),
          Buyer: { Email: `${q.buyer}@users.ebay-stand-in.example`, UserID: q.buyer }, Price: require('./trading').amount(q.price, rec.item.Currency || 'USD'),
          Status: 'Pending', Quantity: String(q.quantity || 1), BuyerMessage: q.message || '', BestOfferCodeType: 'BuyerBestOffer' } };
        out = state.offers[id].offer;
        break;
      }
      case '/buyer/question': {
        const rec = activeItem(q.itemId);
        if (!q.body) fail('body (the question) is required');
        const id = s.nextId(), created = s.now();
        state.messages[id] = { seller: rec.seller, itemId: rec.item.ItemID, exchange: {
          Question: { MessageType: 'AskSellerQuestion', Subject: q.subject || `Question about ${rec.item.Title}`, Body: q.body,
            RecipientID: rec.seller, SenderID: q.buyer, SenderEmail: `${q.buyer}@users.ebay-stand-in.example`, MessageID: id },
          MessageStatus: 'Unanswered', CreationDate: created, LastModifiedDate: created } };
        out = state.messages[id].exchange;
        break;
      }
      case '/buyer/feedback': {
        const o = Object.values(state.orders).find(x => x.order.BuyerUserID === q.buyer && x.order.OrderID === q.orderId);
        if (!o) fail(`no order ${q.orderId} of buyer ${q.buyer}`);
        if (!['Positive', 'Neutral', 'Negative'].includes(q.commentType)) fail('commentType is Positive, Neutral or Negative');
        const tr = o.order.TransactionArray.Transaction[0], id = s.nextId();
        state.feedback[id] = { from: q.buyer, to: o.seller, detail: { CommentingUser: q.buyer, CommentingUserScore: '0', CommentText: q.commentText || '',
          CommentTime: s.now(), CommentType: q.commentType, ItemID: tr.Item.ItemID, Role: 'Seller', FeedbackID: id,
          TransactionID: tr.TransactionID, OrderLineItemID: o.order.OrderID, ItemTitle: tr.Item.Title, ItemPrice: tr.TransactionPrice } };
        out = state.feedback[id].detail;
        break;
      }
      default:
        return s.sendJson(res, 404, { error: `no buyer route ${url.pathname}` });
    }
    s.save();
    s.sendJson(res, 200, out);
  } catch (e) {
    if (!(e instanceof BuyerError)) throw e;
    s.sendJson(res, 400, { error: e.message });
  }
}

module.exports = { handle, buy };
