// A small viewer for the meeting-service stand-in: joins a room as an attendee and writes the shared screen it receives to an image file.
'use strict';
const io = require('socket.io-client'), Jimp = require('jimp');
const [url, room, out, secs = '60'] = process.argv.slice(2);
if (!url || !room || !out) { console.error('usage: node viewer.js <service URL> <room_id> <out.png> [seconds=60]'); process.exit(2); }
let canvas = null, cursor = null, chain = Promise.resolve(), lastWrite = 0, timer = null, done = false;
const RED = Jimp.rgbaToInt(255, 0, 0, 255);

const fresh = d => { canvas = new Jimp(Math.max(1, +(d && d.width) || 1), Math.max(1, +(d && d.height) || 1), 0x000000ff); };
async function place(tiles) {
  for (const t of tiles || []) {
    try {
      const img = await Jimp.read(Buffer.from(String(t.img || '').replace(/^data:[^,]*,/, ''), 'base64'));
      if (t.w && t.h && (img.bitmap.width !== +t.w || img.bitmap.height !== +t.h)) img.resize(+t.w, +t.h);
      if (!canvas) fresh({ width: (+t.x || 0) + img.bitmap.width, height: (+t.y || 0) + img.bitmap.height });
      canvas.composite(img, +t.x || 0, +t.y || 0);
    } catch (e) { console.log(`tile ${t.id}: cannot decode (${e.message})`); }
  }
}
async function write() {
  if (!canvas) return;
  lastWrite = Date.now();
  const img = canvas.clone();
  if (cursor) {
    const { width: w, height: h } = img.bitmap, cx = Math.round(+cursor.x), cy = Math.round(+cursor.y);
    for (let i = -5; i <= 5; i++) for (let j = -1; j <= 1; j++) {
      if (cx + i >= 0 && cx + i < w && cy + j >= 0 && cy + j < h) img.setPixelColor(RED, cx + i, cy + j);
      if (cx + j >= 0 && cx + j < w && cy + i >= 0 && cy + i < h) img.setPixelColor(RED, cx + j, cy + i);
    }
  }
  await img.writeAsync(out);
}
const queue = fn => (chain = chain.then(fn).catch(e => console.log('error:', e.message)));
const schedule = () => {
  if (timer || done) return;
  timer = setTimeout(() => { timer = null; queue(write); }, Math.max(0, 1000 - (Date.now() - lastWrite)));
};
function finish(why) {
  if (done) return;
  done = true;
  clearTimeout(timer);
  console.log('finishing:', why);
  socket.close();
  queue(write).then(() => { console.log(canvas ? out : 'no frames received, nothing written to ' + out); process.exit(0); });
}

const socket = io(url, { query: { role: 'viewer', room, name: process.env.VIEWER_NAME || 'Viewer' }, reconnection: true });
const on = (name, fn) => socket.on(name, (msg = {}) => {
  console.log(`${name}${msg && msg.tiles ? ' tiles=' + msg.tiles.length : ''}${msg && msg.dimensions ? ` ${msg.dimensions.width}x${msg.dimensions.height}` : ''}`);
  if (fn) fn(msg);
});
on('connect'); on('disconnect'); on('connect_error'); on('overlay_set');
on('start_stream', m => queue(() => { if (!canvas && m.dimensions) fresh(m.dimensions); }));
on('resize_stream', m => { queue(async () => { fresh(m.dimensions); await place(m.tiles); }); schedule(); });
on('meeting_frame', m => { queue(() => place(m.tiles)); schedule(); });
on('overlay_update', m => { if (m.x != null && m.y != null) cursor = m; schedule(); });
on('stop_stream', () => finish('stop_stream'));
setTimeout(() => finish('time is up'), (+secs || 60) * 1000);
