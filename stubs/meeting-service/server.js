// Stand-in for the meeting service: a small in-memory replacement of the service's REST API (/api/v2/) and its Socket.IO meeting server, for runs and tests on this machine.
'use strict';
const http = require('http'), fs = require('fs'), path = require('path'), crypto = require('crypto');
const PORT = +process.argv[2] || 8080, MIN = process.argv[3] || '0.0.0', PING = +(process.argv[4] || 5);
const entities = require('./salesforce.json'), groups = require('./groups.json');
const users = [], meetings = new Map(), hosts = new Map(), rooms = new Map(), events = [];
let meetingSeq = 0;
const hex = (n = 16) => crypto.randomBytes(n).toString('hex');
const log = (...a) => console.log(a.join(' '));
const cmpVer = (a, b) => {
  const x = String(a).split('.').map(Number), y = String(b).split('.').map(Number);
  for (let i = 0; i < Math.max(x.length, y.length); i++) { const d = (x[i] || 0) - (y[i] || 0); if (d) return d < 0 ? -1 : 1; }
  return 0;
};
const invalid = (field, rule, value, message) => [400, { error: 'E_VALIDATION', status: 400, summary: '1 attribute is invalid', invalidAttributes: { [field]: [{ rule, value, message }] } }];
const roomTaken = (r, u) => users.some(o => o !== u && o.room.room_id === r);
const pub = (u, token) => ({ id: u.id, name: u.name, email: u.email, bearer: token || u.bearer });
const login = (u, token) => ({ user: pub(u, token), room: { id: u.room.id, room_id: u.room.room_id }, group: { id: 1, name: 'Default' }, plan: { id: 1, name: 'Trial' }, subscription: { expires_on: new Date(u.created + 14 * 864e5).toISOString() } });
const issue = u => { u.bearer = hex(); u.tokens.push(u.bearer); return u.bearer; };
const UNAUTH = [403, { message: 'Unauthorized', error: 'unauthorized' }], NOT_FOUND = [404, { message: 'Not found', error: 'not_found' }];
const AUTHED = /^(meeting\/initiate|user\/(getinvitetext|getuseraudio|updateaudio|update|setroomname)|salesforce\/(getsalesforceentities|updatehistoryentry|getoauthurl|linkaccount|getuserinfo|revoveoauthtoken))$/;

function register(b) {
  const email = String(b.email || '').trim(), name = String(b.name || ''), pw = String(b.password || '');
  if (!email.includes('@')) return invalid('email', 'email', email, 'Incorrect email address');
  if (users.some(u => u.email.toLowerCase() === email.toLowerCase())) return invalid('email', 'unique', email, `A record with that \`email\` already exists (${email}).`);
  if (name.length < 3) return invalid('name', 'minLength', name, 'The name must have at least 3 characters');
  if (pw.length < 6) return invalid('password', 'minLength', pw, 'The password must have at least 6 characters');
  if (pw !== String(b.confirmPassword || '')) return invalid('confirmPassword', 'match', b.confirmPassword || '', "Password confirmation doesn't match Password");
  const id = users.length + 1, base = email.split('@')[0].toLowerCase().replace(/[^a-z0-9]/g, '-') || 'room';
  let room = base;
  for (let i = 2; roomTaken(room); i++) room = base + '-' + i;
  const u = { id, name, email, password: pw, tokens: [], created: Date.now(), room: { id: id + 1000, room_id: room }, sfLinked: null, history: [],
    audio: { id, uses_default: true, can_customize: true, phone_number_free: '', phone_number: '', conf_number: '', mod_code: '', default_phone_number: '18005550100',
      default_conf_number: String(100000 + id).slice(-6), default_mod_code: String(1000 + (id * 37) % 9000), default_phone_number_free: '18885550100',
      default_provider: 'standin', default_sip_uri: `sip:${room}@127.0.0.1` } };
  users.push(u);
  return [200, login(u, issue(u))];
}

function route(req, p, q, b, u, token) {
  const host = req.headers.host || `127.0.0.1:${PORT}`;
  if (p === 'user/betasignup') return register(b);
  if (p === 'user/me') {
    const m = /^Basic\s+(.+)$/i.exec(req.headers.authorization || '');
    if (m) {
      const s = Buffer.from(m[1], 'base64').toString(), i = s.indexOf(':');
      const v = users.find(x => x.email.toLowerCase() === s.slice(0, i).toLowerCase() && x.password === s.slice(i + 1));
      return v ? [200, login(v, issue(v))] : [403, null];
    }
    return u ? [200, login(u, token)] : [403, null];
  }
  if (p === 'auth/thirdparty') {
    const v = users.find(x => x.email.toLowerCase() === String(b.code || '').toLowerCase());
    return v ? [200, login(v, issue(v))] : [401, { message: 'Unknown third-party code', error: 'unauthorized' }];
  }
  if (p === 'event') {
    const list = Array.isArray(b) ? b : [b];
    events.push(list);
    log('event-batch', JSON.stringify(list));
    return [200, { success: true, count: list.length }];
  }
  if (p === 'group/validatekey') {
    const g = groups.find(x => x.key === b.key);
    return g ? [200, { valid: true, group_id: g.id, group_name: g.name, organization_id: g.organization_id }] : [404, { valid: false, message: 'Unknown group key' }];
  }
  if (!AUTHED.test(p)) return NOT_FOUND;
  if (!u) return UNAUTH;
  switch (p) {
    case 'meeting/initiate': {
      const ver = ((req.headers['client-app'] || '').split(',')[0].split(';')[2] || '0.0.0').trim();
      if (cmpVer(ver, MIN) < 0) return [400, { message: `Please upgrade RendaTor to ${MIN} or later`, error: 'upgrade_required' }];
      const m = { id: ++meetingSeq, host_id: u.id, room_name: u.room.room_id, server_id: 1, socket_url: 'http://' + host, attendees: 0, is_active: true,
        host_auth_token: hex(), host_client_id: b.applicationId };
      meetings.set(u.id, Object.defineProperty(m, 's', { value: { tiles: new Map(), streaming: false, joinCounter: 0 } }));
      return [200, m];
    }
    case 'user/getinvitetext': {
      const a = u.audio, pwd = b.joinRoomPassword || '';
      const url = `http://${host}/${u.room.room_id}` + (b.requirePassword && b.addPasswordToInviteUrl ? '?pwd=' + encodeURIComponent(pwd) : '');
      let text = `${u.name} invites you to a RendaTor meeting.\nJoin: ${url}`;
      if (b.requirePassword && !b.addPasswordToInviteUrl) text += '\nPassword: ' + pwd;
      if (b.includeDialInInfo) text += a.uses_default ? `\nDial in: ${a.default_phone_number} Conference: ${a.default_conf_number}` : `\nDial in: ${a.phone_number} Conference: ${a.conf_number}`;
      return [200, { url, text }];
    }
    case 'user/getuseraudio': return [200, u.audio];
    case 'user/updateaudio': return [200, Object.assign(u.audio, b, { id: u.id })];
    case 'user/update':
      if ((b.password || '') !== (b.confirmPassword || '')) return [400, { message: "Password confirmation doesn't match Password", error: 'E_VALIDATION' }];
      if (b.name) u.name = b.name;
      if (b.password) u.password = b.password;
      return [200, pub(u, token)];
    case 'user/setroomname': {
      const r = String(b.room_id || '').trim();
      if (!r) return [400, { message: 'Room name is required', ...invalid('room_id', 'required', r, 'Room name is required')[1] }];
      if (roomTaken(r, u)) return [400, { message: 'Room name is already taken', ...invalid('room_id', 'unique', r, `Room name \`${r}\` is already taken`)[1] }];
      u.room.room_id = r;
      return [200, { room_id: r }];
    }
    case 'salesforce/getsalesforceentities':
      return [200, entities.filter(e => e.type.toLowerCase() === String(q.get('type') || '').toLowerCase()).map(e => ({ Id: e.Id, smLabel: e.smLabel }))];
    case 'salesforce/updatehistoryentry':
      u.history.push(b);
      log('history-entry', JSON.stringify({ user_id: u.id, ...b }));
      return [200, { success: true }];
    case 'salesforce/getoauthurl':
      u.sfState = hex(8);
      return [200, { url: `http://${host}/salesforce/oauth?state=${u.sfState}` }];
    case 'salesforce/linkaccount':
      if (!b.code) return [400, { message: 'Missing code', error: 'E_VALIDATION' }];
      u.sfLinked = { name: u.name, email: u.email, organization_id: '00D' + b.code };
      return [200, { success: true }];
    case 'salesforce/getuserinfo': return [200, u.sfLinked || {}];
    case 'salesforce/revoveoauthtoken': u.sfLinked = null; return [200, { success: true }];
  }
}

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://x'), chunks = [];
  const send = (status, body, type = 'application/json') => {
    const data = body == null ? '' : typeof body === 'string' ? body : JSON.stringify(body);
    res.writeHead(status, data ? { 'Content-Type': type, 'Content-Length': Buffer.byteLength(data) } : { 'Content-Length': 0 });
    res.end(data);
    log(req.method, url.pathname, status);
  };
  req.on('data', c => chunks.push(c));
  req.on('end', () => {
    const up = /^\/updates\/([\w.-]+)$/.exec(url.pathname);
    if (up) {
      let xml = null;
      try { xml = fs.readFileSync(path.join(__dirname, 'updates', up[1]), 'utf8'); } catch (e) { }
      return xml == null ? send(...NOT_FOUND) : send(200, xml, 'application/xml');
    }
    const m = /^\/api\/v2\/(.*?)\/?$/i.exec(url.pathname);
    if (!m) return send(...NOT_FOUND);
    let b = {};
    try { if (chunks.length) b = JSON.parse(Buffer.concat(chunks).toString()) || {}; } catch (e) { b = {}; }
    const t = /^Bearer\s+(\S+)/i.exec(req.headers.authorization || ''), token = t && t[1];
    const u = token ? users.find(x => x.tokens.includes(token)) : null;
    try { send(...route(req, m[1].toLowerCase(), url.searchParams, b, u, token)); } catch (e) { console.error(e); send(500, { message: String(e), error: 'server_error' }); }
  });
});

const io = require('socket.io')(server);
const ackOf = (...a) => a.find(x => typeof x === 'function');
const roomOf = r => rooms.get(r) || (rooms.set(r, new Map()), rooms.get(r));
const meetingOfRoom = r => [...meetings.values()].find(m => m.is_active && m.room_name === r);
const att = v => ({ id: v.id, name: v.name });
const announce = (h, v) => { if (!h.announced.has(v.id)) { h.announced.add(v.id); h.emit('attendee_join', att(v)); } };

io.on('connection', socket => {
  const q = socket.handshake.query;
  if (q.role === 'viewer') {
    const v = { id: hex(8), name: q.name || 'Guest', room: q.room || '' }, r = roomOf(v.room);
    r.set(v.id, v);
    socket.join('r:' + v.room);
    log('socket viewer-join', v.room, v.id, JSON.stringify(v.name));
    const m = meetingOfRoom(v.room), h = m && hosts.get(m.host_id);
    if (m) { m.s.joinCounter++; m.attendees = r.size; }
    if (h) announce(h, v);
    if (m && m.s.streaming) {
      socket.emit('resize_stream', { dimensions: m.s.dims, tiles: [...m.s.tiles.values()], ts: m.s.lastTs });
      if (m.s.overlay) socket.emit('overlay_set', m.s.overlay);
      if (m.s.cursor) socket.emit('overlay_update', m.s.cursor);
    }
    socket.on('disconnect', () => {
      r.delete(v.id);
      log('socket viewer-leave', v.room, v.id);
      const m = meetingOfRoom(v.room), h = m && hosts.get(m.host_id);
      if (m) m.attendees = r.size;
      if (h && h.announced.delete(v.id)) h.emit('attendee_leave', att(v));
    });
    return;
  }
  const uid = +q.id;
  if (!uid) { log('socket reject: no id'); return socket.disconnect(true); }
  hosts.set(uid, socket);
  socket.announced = new Set();
  log('socket host-connect', uid, socket.id);
  socket.emit('ready');
  const cur = () => meetings.get(uid);
  const viewers = m => io.to('r:' + m.room_name);
  const on = (name, fn) => socket.on(name, (...a) => {
    const ack = ackOf(...a), msg = typeof a[0] === 'function' ? {} : a[0] || {}, m = cur();
    log('socket', name, 'host=' + uid + (msg.tiles ? ' tiles=' + msg.tiles.length : ''));
    if (!m) return ack && ack({ success: false, message: 'No meeting for this user' });
    const out = fn(msg, m);
    if (ack && out !== undefined) ack(out);
  });
  on('init', (msg, m) => String(msg.meeting_id) === String(m.id) && msg.host_auth_token === m.host_auth_token
    ? { success: true } : { success: false, message: 'Unknown meeting or wrong host token' });
  on('start_stream', (msg, m) => {
    Object.assign(m.s, { dims: msg.dimensions, config: msg.configuration, streaming: true, lastTs: msg.ts });
    m.is_active = true;
    viewers(m).emit('start_stream', { dimensions: msg.dimensions, ts: msg.ts });
    setImmediate(() => roomOf(m.room_name).forEach(v => announce(socket, v)));
    return { host: { socket_id: socket.id, status: 'connected', id: String(uid) }, stream: { dimensions: msg.dimensions, configuration: msg.configuration },
      meeting_id: String(m.id), attendees: {}, clients: {}, replicas: {}, replicasAttendees: {}, awaitingForAccept: {}, joinCounter: m.s.joinCounter, clockDiff: 0, last_ts: msg.ts };
  });
  on('overlay_set', (msg, m) => { m.s.overlay = msg; viewers(m).emit('overlay_set', msg); return { success: true }; });
  on('resize_stream', (msg, m) => {
    m.s.dims = msg.dimensions; m.s.tiles = new Map((msg.tiles || []).map(t => [t.id, t])); m.s.lastTs = msg.ts;
    viewers(m).emit('resize_stream', msg);
    return { success: true };
  });
  on('meeting_frame', (msg, m) => {
    (msg.tiles || []).forEach(t => m.s.tiles.set(t.id, t)); m.s.lastTs = msg.ts;
    viewers(m).emit('meeting_frame', msg);
    return { success: true };
  });
  on('overlay_update', (msg, m) => { m.s.cursor = msg; viewers(m).emit('overlay_update', msg); return { success: true }; });
  on('get_attendees', (msg, m) => [...roomOf(m.room_name).values()].map(att));
  on('stop_stream', (msg, m) => {
    m.is_active = false; m.s.streaming = false;
    viewers(m).emit('stop_stream', { meeting_id: m.id });
    log('meeting-ended', m.id, m.room_name);
    return { success: true };
  });
  const timer = setInterval(() => socket.emit('ping', { ts: Date.now() }, answer => {
    socket.lastPing = answer;
    log('socket ping-answer host=' + uid, JSON.stringify(answer));
  }), PING * 1000);
  socket.on('disconnect', reason => {
    clearInterval(timer);
    if (hosts.get(uid) === socket) hosts.delete(uid);
    log('socket host-disconnect', uid, reason);
  });
});

server.listen(PORT, '127.0.0.1', () => log(`meeting-service stand-in on http://127.0.0.1:${PORT} min=${MIN} ping=${PING}s`));
